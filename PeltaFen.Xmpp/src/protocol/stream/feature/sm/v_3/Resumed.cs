using agsXMPP.Xml;
using agsXMPP.Xml.Dom;

namespace PeltaFen.Xmpp.protocol.stream.feature.sm.v_3
{
    /// <summary>
    ///   Stream management resumed response. ("resumed")
    /// </summary>
    public class Resumed : SmCommand
    {
         /// <summary>
        ///   Creates a new resumed element.
        /// </summary>
        public Resumed ()
        {
            // Only the tag name is set here; the element takes its namespace from the parser.
            TagName = "resumed";
        }
    }
}
