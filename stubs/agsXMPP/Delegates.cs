/*
 * Stands in for the agsXMPP library: the handler types and connection states that
 * XmppClientConnection raises.
 */
using System;
using agsXMPP.Xml.Dom;

namespace agsXMPP
{
    public delegate void ObjectHandler(object sender);

    public delegate void ErrorHandler(object sender, Exception ex);

    public delegate void XmppElementHandler(object sender, Element e);

    public delegate void XmlHandler(object sender, string xml);

    public delegate void XmppConnectionStateHandler(object sender, XmppConnectionState state);

    /// <summary>
    /// Steps of a client connection, in the order they are reached.
    /// </summary>
    public enum XmppConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Authenticating,
        Authenticated,
        Binding,
        SessionStarted
    }
}
