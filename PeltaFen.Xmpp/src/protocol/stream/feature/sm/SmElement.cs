/*
 * Empty abstract bases that group stream management elements, so the connection can route them by
 * type.
 */
using agsXMPP.Xml.Dom;

namespace PeltaFen.Xmpp.protocol.stream.feature.sm
{
    public abstract class SmElement : Element
    {
    }

    public abstract class SmCommand : SmElement
    {}

    public abstract class SmError : SmElement
    {}
}
