/*
 * Stands in for the agsXMPP library: the iq stanza.
 */
namespace agsXMPP.protocol.client
{
    public class IQ : Stanza
    {
        public IQ()
            : base("iq")
        {
        }
    }
}
