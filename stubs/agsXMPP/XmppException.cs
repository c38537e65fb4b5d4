/*
 * Stands in for the agsXMPP library: an error of the XMPP stream itself (a stream error, a
 * refused bind, a server that closes the socket), passed to OnError.
 */
using System;

namespace agsXMPP
{
    public class XmppException : Exception
    {
        public XmppException(string message)
            : base(message)
        {
        }
    }
}
