/*
 * Stands in for the agsXMPP library: the namespaces the connection speaks.
 */
namespace agsXMPP
{
    internal class Uri
    {
        public const string STREAM = "http://etherx.jabber.org/streams";
        public const string CLIENT = "jabber:client";
        public const string SASL = "urn:ietf:params:xml:ns:xmpp-sasl";
        public const string BIND = "urn:ietf:params:xml:ns:xmpp-bind";
        public const string SESSION = "urn:ietf:params:xml:ns:xmpp-session";
        public const string STANZAS = "urn:ietf:params:xml:ns:xmpp-stanzas";
    }
}
