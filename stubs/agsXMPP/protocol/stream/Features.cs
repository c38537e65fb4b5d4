/*
 * Stands in for the agsXMPP library: the &lt;stream:features/&gt; element, which lists what the
 * server offers (SASL mechanisms, resource bind, session).
 */
using agsXMPP.Xml.Dom;

namespace agsXMPP.protocol.stream
{
    public class Features : Element
    {
        public Features()
        {
            TagName = "features";
            Namespace = Uri.STREAM;
        }
    }
}
