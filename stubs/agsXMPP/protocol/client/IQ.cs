/*
 * Stands in for the agsXMPP library: the iq stanza.
 */
using System.Linq;
using agsXMPP.Xml.Dom;

namespace agsXMPP.protocol.client
{
    public class IQ : Stanza
    {
        public IQ()
            : base("iq")
        {
        }

        /// <summary>
        /// The payload: the first child that isn't the error.
        /// </summary>
        public Element Query
        {
            get { return ChildElements.FirstOrDefault(c => !(c is Error)); }
        }
    }
}
