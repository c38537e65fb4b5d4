using System;
using agsXMPP.Xml;
using agsXMPP.Xml.Dom;

namespace PeltaFen.Xmpp.protocol.stream.feature.sm.v_3
{
    /// <summary>
    ///   Stream Management ACK ("a").
    /// </summary>
    public class Answer : SmCommand
    {
        /// <summary>
        ///   Creates a new ack-answer element.
        /// </summary>
        public Answer ()
        {
            TagName = "a";
            Namespace = Uri.SM_V3;
        }

        /// <summary>
        ///   Nr. of handled stanzas.
        /// </summary>
        public long Handled
        {
            // The handled count is written to and read from the "h" attribute.
            get { return GetAttributeLong ("h"); }
            set { SetAttribute ("h", value); }
        }
    }
}
