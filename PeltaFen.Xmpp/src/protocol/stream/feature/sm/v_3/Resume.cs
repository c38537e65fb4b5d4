using System;
using agsXMPP.Xml;
using agsXMPP.Xml.Dom;

namespace PeltaFen.Xmpp.protocol.stream.feature.sm.v_3
{
    /// <summary>
    ///   Stream management resume-command ("resume")
    /// </summary>
    public class Resume : SmCommand
    {
        /// <summary>
        ///   Creates a new resume-element.
        /// </summary>
        public Resume ()
        {
            TagName = "resume";
            Namespace = Uri.SM_V3;
        }

        /// <summary>
        ///   ID of the session to resume.
        /// </summary>
        public string SmId
        {
            // The id travels in the "previd" attribute.
            get { return GetAttribute ("previd"); }
            set { SetAttribute ("previd", value); }
        }

        /// <summary>
        ///   Nr of received stanzas.
        /// </summary>
        public long Handled
        {
            // Count of stanzas received, from the "h" attribute.
            get { return GetAttributeLong ("h"); }
            set { SetAttribute ("h", value); }
        }
    }
}
