/*
 * Stands in for the agsXMPP library: the message stanza.
 */
namespace agsXMPP.protocol.client
{
    public class Message : Stanza
    {
        public Message()
            : base("message")
        {
        }

        public string Body
        {
            get { return GetTag("body"); }
            set { SetChildText("body", value); }
        }

        public string Thread
        {
            get { return GetTag("thread"); }
            set { SetChildText("thread", value); }
        }
    }
}
