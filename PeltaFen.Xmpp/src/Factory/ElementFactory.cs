/*
 * Registers this library's stream and stream management element types with the agsXMPP element
 * factory. The XML parser then builds these subclasses, instead of generic elements, when it meets
 * a matching tag and namespace. A static flag makes the registration run once per process. The
 * connection's static constructor calls it before any stream is parsed.
 */
using agsXMPP;

namespace PeltaFen.Xmpp.Factory
{
    public class ElementFactory
    {
        /// <summary>
        /// Static, so the flag is shared by every caller in the process.
        /// </summary>
        private static bool _extended;

        public static void ExtendAgsXmppElementFactory ()
        {
            // Repeated calls return here and do not register the types again.
            if (_extended) return;

            // Maps stream features to the subclass whose version properties the connection reads.
            agsXMPP.Factory.ElementFactory.AddElementType ("features", "http://etherx.jabber.org/streams", typeof (protocol.stream.Features));

            agsXMPP.Factory.ElementFactory.AddElementType ("sm", Uri.SM_V3, typeof (PeltaFen.Xmpp.protocol.stream.feature.sm.v_3.SM));
            agsXMPP.Factory.ElementFactory.AddElementType ("sm", Uri.SM_V2, typeof (PeltaFen.Xmpp.protocol.stream.feature.sm.v_2.SM));
            agsXMPP.Factory.ElementFactory.AddElementType ("sm", Uri.SM_V1, typeof (PeltaFen.Xmpp.protocol.stream.feature.sm.v_1.SM));
            agsXMPP.Factory.ElementFactory.AddElementType ("sm", Uri.SM, typeof (PeltaFen.Xmpp.protocol.stream.feature.sm.SM));

            // Only version-3 commands are registered; commands in the other sm namespaces get no
            // mapping here.
            agsXMPP.Factory.ElementFactory.AddElementType ("enable", Uri.SM_V3, typeof (PeltaFen.Xmpp.protocol.stream.feature.sm.v_3.Enable));
            agsXMPP.Factory.ElementFactory.AddElementType ("enabled", Uri.SM_V3, typeof (PeltaFen.Xmpp.protocol.stream.feature.sm.v_3.Enabled));
            agsXMPP.Factory.ElementFactory.AddElementType ("failed", Uri.SM_V3, typeof (PeltaFen.Xmpp.protocol.stream.feature.sm.v_3.Failed));
            agsXMPP.Factory.ElementFactory.AddElementType ("r", Uri.SM_V3, typeof (PeltaFen.Xmpp.protocol.stream.feature.sm.v_3.Request));
            agsXMPP.Factory.ElementFactory.AddElementType ("a", Uri.SM_V3, typeof (PeltaFen.Xmpp.protocol.stream.feature.sm.v_3.Answer));
            agsXMPP.Factory.ElementFactory.AddElementType ("resume", Uri.SM_V3, typeof (PeltaFen.Xmpp.protocol.stream.feature.sm.v_3.Resume));
            agsXMPP.Factory.ElementFactory.AddElementType ("resumed", Uri.SM_V3, typeof (PeltaFen.Xmpp.protocol.stream.feature.sm.v_3.Resumed));

            _extended = true;
        }
    }
}
