/*
 * Stream features element extended with typed access to the four stream management feature
 * children. Each getter finds its child by element type. Each setter removes an existing child of
 * that type and adds the new one, so the setter keeps at most one child per version, and null just
 * removes it. SupportsStreamManagement is true when any of the four is present.
 */
using agsXMPP.Xml.Dom;
using PeltaFen.Xmpp.protocol.stream.feature.sm;

namespace PeltaFen.Xmpp.protocol.stream
{
    public class Features : agsXMPP.protocol.stream.Features
    {
        public SM StreamManagement
        {
            // Null when the stream offers no unversioned sm feature.
            get { return SelectSingleElement(typeof(SM)) as SM; }
            set
            {
                if (HasTag(typeof(SM)))
                    RemoveTag(typeof(SM));

                if (value != null)
                    AddChild(value);
            }
        }

        public protocol.stream.feature.sm.v_1.SM StreamManagement_v1
        {
            get { return SelectSingleElement(typeof(feature.sm.v_1.SM)) as feature.sm.v_1.SM; }
            set
            {
                if (HasTag(typeof(feature.sm.v_1.SM)))
                    RemoveTag(typeof(feature.sm.v_1.SM));

                if (value != null)
                    AddChild(value);
            }
        }

        public protocol.stream.feature.sm.v_2.SM StreamManagement_v2
        {
            get { return SelectSingleElement(typeof(feature.sm.v_2.SM)) as feature.sm.v_2.SM; }
            set
            {
                if (HasTag(typeof(feature.sm.v_2.SM)))
                    RemoveTag(typeof(feature.sm.v_2.SM));

                if (value != null)
                    AddChild(value);
            }
        }

        public protocol.stream.feature.sm.v_3.SM StreamManagement_v3
        {
            get { return SelectSingleElement(typeof(feature.sm.v_3.SM)) as feature.sm.v_3.SM; }
            set
            {
                if (HasTag(typeof(feature.sm.v_3.SM)))
                    RemoveTag(typeof(feature.sm.v_3.SM));

                if (value != null)
                    AddChild(value);
            }
        }

        public bool SupportsStreamManagement
        {
            get
            {
                // Example: a features element with only a v2 sm child yields true here, and the
                // connection records version 2 but sends no enable.
                return (StreamManagement != null
                    || StreamManagement_v1 != null
                    || StreamManagement_v2 != null
                    || StreamManagement_v3 != null);
            }
        }
    }
}
