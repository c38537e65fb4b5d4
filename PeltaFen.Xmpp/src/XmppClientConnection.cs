/*
 * Extends the agsXMPP client connection with the client side of stream management version 3. Each
 * new stream clears the state, and a stream features element records which sm versions the server
 * offers. Once resource binding completes and version 3 is offered, an enable command is sent and
 * the handled-stanza counter restarts at zero. After that, each non-sm element counts as handled,
 * and each server request element is answered with that count. Every parsed element still goes on
 * to the base class.
 */
using System;
using System.Collections.Generic;
using PeltaFen.Xmpp.protocol.stream.feature.sm;
using v_3 = PeltaFen.Xmpp.protocol.stream.feature.sm.v_3;

namespace PeltaFen.Xmpp
{
    public class XmppClientConnection : agsXMPP.XmppClientConnection
    {
        /// <summary>
        /// Runs once before the first instance is used, so parsed elements already map to this
        /// library's types.
        /// </summary>
        static XmppClientConnection ()
        {
            // Unforunately, we still need to extend the ElementFactory.
            Factory.ElementFactory.ExtendAgsXmppElementFactory ();
        }

        /// <summary>
        /// Count of inbound stanzas handled since enable, sent as h in answers; it wraps to zero
        /// after uint.MaxValue.
        /// </summary>
        private uint _StanzasHandled = 0;
        private bool _StreamManagementEnabled = false;
        private bool _StreamManagementSupported = false;
        /// <summary>
        /// Versions advertised in the latest features element: 0 for the unversioned namespace, 1
        /// to 3 otherwise.
        /// </summary>
        private HashSet<int> _StreamManagementVersions = new HashSet<int> ();

        public XmppClientConnection ()
            : base ()
        {
            // Both constructors subscribe, so enable is attempted after each bind.
            OnBinded += XmppClientConnection_OnBinded;
        }

        public XmppClientConnection (agsXMPP.Net.SocketConnectionType type)
            : base (type)
        {
            OnBinded += XmppClientConnection_OnBinded;
        }

        void XmppClientConnection_OnBinded (object sender)
        {
            // Enable stream management when supported.
            if (_StreamManagementSupported)
            {
                // Only version 3 is acted on; versions 0 to 2 are recorded but never enabled.
                if (_StreamManagementVersions.Contains (3))
                {
                    this.Send (new PeltaFen.Xmpp.protocol.stream.feature.sm.v_3.Enable ());
                    // Marked enabled as soon as the request is sent, before the server's enabled
                    // reply arrives; counting starts from here.
                    _StreamManagementEnabled = true;
                    _StanzasHandled = 0;
                }
            }
        }

        /// <summary>
        ///   True when stream management is enabled.
        /// </summary>
        public bool StreamManadgementEnabled
        {
            get { return _StreamManagementEnabled; }
        }

        #region Events
        public event SmElementHandler OnStreamManagementEnabled;
        protected void RaiseOnStreamManagementEnabled (SmElement e)
        {
            if (OnStreamManagementEnabled != null)
                OnStreamManagementEnabled (this, e);
        }

        public event SmErrorHandler OnStreamManagementError;
        protected void RaiseOnStreamManagementError (SmError e)
        {
            if (OnStreamManagementError != null)
                OnStreamManagementError (this, e);
        }

        public event SmElementHandler OnStreamManagementElement;
        protected void RaiseOnStreamManagementElement (SmElement e)
        {
            if (OnStreamManagementElement != null)
                OnStreamManagementElement (this, e);
        }
        #endregion

        #region XmppConnection Overrides
        public override void StreamParserOnStreamStart (object sender, agsXMPP.Xml.Dom.Node e)
        {
            // The base runs first, and the reset follows so that no state from a previous stream
            // survives.
            base.StreamParserOnStreamStart (this, e);

            // Init. vars for new stream.
            _StreamManagementEnabled = false;
            _StreamManagementSupported = false;
            _StreamManagementVersions.Clear ();
            _StanzasHandled = 0;
        }

        // We handle SM-elements here and all other stanzas in the base-class.
        public override void StreamParserOnStreamElement (object sender, agsXMPP.Xml.Dom.Node e)
        {
            // Stream management for v1-3 when supported
            if (e is protocol.stream.Features)
            {
                var features = (PeltaFen.Xmpp.protocol.stream.Features) e;
                // Versions are added to the set that stream start cleared; for example, a features
                // element with v2 and v3 children gives {2, 3}.
                _StreamManagementSupported = features.SupportsStreamManagement;

                if (features.StreamManagement_v3 != null)
                    _StreamManagementVersions.Add (3);

                if (features.StreamManagement_v2 != null)
                    _StreamManagementVersions.Add (2);

                if (features.StreamManagement_v1 != null)
                    _StreamManagementVersions.Add (1);

                if (features.StreamManagement != null)
                    _StreamManagementVersions.Add (0);
            }
            else if (e is protocol.stream.feature.sm.SmElement)
            {
                var sme = (protocol.stream.feature.sm.SmElement) e;

                // Raised for every sm element of any version, before the version-specific
                // handling.
                RaiseOnStreamManagementElement (sme);

                if (_StreamManagementVersions.Contains (3))
                {
                    if (sme is v_3.Request)
                    {
                        // Replies to r with the current count; for example, after 5 counted
                        // stanzas this sends h=5.
                        this.Send (new v_3.Answer
                        {
                            Handled = _StanzasHandled
                        });
                    }
                    else if (sme is v_3.Enabled)
                        RaiseOnStreamManagementEnabled (sme);

                    else if (sme is v_3.Failed)
                        RaiseOnStreamManagementError ((v_3.Failed) sme);
                }
            }
            // We are not interested in ACKs. ;-)
            else if (_StreamManagementEnabled && Binded)
                IncHandledStanzas ();

            // Reached from every branch, so features and sm elements also get the base processing.
            base.StreamParserOnStreamElement (sender, e);
        }
        #endregion

        /// <summary>
        ///   Increment the number of handled stanzas.
        /// </summary>
        private void IncHandledStanzas ()
        {
            // Wrap around when overflow.
            if (_StanzasHandled == uint.MaxValue)
                _StanzasHandled = 0;
            else
                ++_StanzasHandled;
        }
    }
}
