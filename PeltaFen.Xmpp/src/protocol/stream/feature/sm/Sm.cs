/*
 * The sm feature element in the unversioned namespace; versioned subclasses replace the namespace.
 */
using System;
using agsXMPP.Xml.Dom;

namespace PeltaFen.Xmpp.protocol.stream.feature.sm
{
    public class SM : Element
    {
        public SM ()
        {
            TagName = "sm";
            Namespace = Uri.SM;
        }
    }
}
