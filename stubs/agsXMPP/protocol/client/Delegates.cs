/*
 * Stands in for the agsXMPP library: the handlers of incoming stanzas.
 */
namespace agsXMPP.protocol.client
{
    public delegate void MessageHandler(object sender, Message msg);

    public delegate void PresenceHandler(object sender, Presence pres);

    public delegate void IqHandler(object sender, IQ iq);
}
