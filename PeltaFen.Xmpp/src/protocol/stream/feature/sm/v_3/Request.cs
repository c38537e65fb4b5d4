using agsXMPP.Xml;
using agsXMPP.Xml.Dom;

namespace PeltaFen.Xmpp.protocol.stream.feature.sm.v_3
{
    /// <summary>
    ///   Stream Management request for ACK ("r").
    /// </summary>
    public class Request : SmCommand
    {
        /// <summary>
        ///   Create a new request element.
        /// </summary>
        public Request ()
        {
            // Sent by the server to ask for the handled count; the connection replies with an
            // Answer.
            TagName = "r";
            Namespace = Uri.SM_V3;
        }
    }
}
