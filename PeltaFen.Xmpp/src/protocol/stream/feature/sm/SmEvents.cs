/*
 * Callback signatures for the connection's stream management element and error events.
 */
namespace PeltaFen.Xmpp.protocol.stream.feature.sm
{
    public delegate void SmElementHandler (object sender, SmElement e);
    public delegate void SmErrorHandler (object sender, SmError e);
}
