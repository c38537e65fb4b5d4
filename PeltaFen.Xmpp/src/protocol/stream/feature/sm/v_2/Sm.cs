/*
 * Version-2 sm feature element: the base sm tag moved into the version-2 namespace.
 */
using System;
using PeltaFen.Xmpp.protocol.stream.feature.sm;

namespace PeltaFen.Xmpp.protocol.stream.feature.sm.v_2
{
    public class SM : protocol.stream.feature.sm.SM
    {
        public SM ()
        {
            Namespace = Uri.SM_V2;
        }
    }
}
