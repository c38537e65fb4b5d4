/*
 * Version-3 sm feature element, the one version the connection actually enables.
 */
using System;
using PeltaFen.Xmpp.protocol.stream.feature.sm;

namespace PeltaFen.Xmpp.protocol.stream.feature.sm.v_3
{
    public class SM : protocol.stream.feature.sm.SM
    {
        public SM ()
        {
            Namespace = Uri.SM_V3;
        }
    }
}
