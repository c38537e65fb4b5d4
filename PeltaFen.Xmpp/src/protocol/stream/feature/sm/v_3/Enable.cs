using agsXMPP.Xml.Dom;

namespace PeltaFen.Xmpp.protocol.stream.feature.sm.v_3
{
    /// <summary>
    ///  Stream Management enable-request ("enable")
    /// </summary>
    public class Enable : SmCommand
    {
        /// <summary>
        /// The request carries no attributes unless the properties below are set.
        /// </summary>
        public Enable ()
        {
            TagName = "enable";
            Namespace = Uri.SM_V3;
        }

        /// <summary>
        ///   Max. resumption time in seconds.
        /// </summary>
        public int MaximumResumptionTime
        {
            // Read from the "max" attribute.
            get { return GetAttributeInt ("max"); }
            set { SetAttribute ("max", value); }
        }

        /// <summary>
        ///   Client wants to enable stream resumption.
        /// </summary>
        public bool Resumption
        {
            // Read from the "resume" attribute.
            get { return GetAttributeBool ("resume"); }
            set { SetAttribute ("resume", value); }
        }
    }
}
