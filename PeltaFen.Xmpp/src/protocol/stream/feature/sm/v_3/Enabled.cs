using System;
using agsXMPP.Xml;
using agsXMPP.Xml.Dom;

namespace PeltaFen.Xmpp.protocol.stream.feature.sm.v_3
{
    /// <summary>
    ///   Stream management "enabled" response.
    /// </summary>
    public class Enabled : Enable
    {
        /// <summary>
        ///   Creates a new enabled element.
        /// </summary>
        public Enabled ()
        {
            // Derives from Enable, so the "max" and "resume" attributes can also be read from the
            // server's reply.
            TagName = "enabled";
            Namespace = Uri.SM_V3;
        }

        /// <summary>
        ///   ID of the sm-session.
        /// </summary>
        public string SmId
        {
            // Session id from the "id" attribute.
            get { return GetAttribute ("id"); }
            set { SetAttribute ("id", value); }
        }

        /// <summary>
        ///   Location for resumption.
        /// </summary>
        public string Location
        {
            // Read from the "location" attribute.
            get { return GetAttribute ("location"); }
            set { SetAttribute ("location", value); }
        }
    }
}
