/*
 * Stands in for the agsXMPP library: the presence stanza.
 */
namespace agsXMPP.protocol.client
{
    public class Presence : Stanza
    {
        public Presence()
            : base("presence")
        {
        }
    }
}
