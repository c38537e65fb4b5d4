/*
 * Supplies ICommunicationClient instances as XmppClient objects, each built with a new
 * XmlConverterV1 that has BareJid set.
 */
using PeltaFen.OnlineConsultant.Communication.Data.Converters;

namespace PeltaFen.OnlineConsultant.Communication {
	public class XmppCommunicationFactory : ICommunicationFactory {
		public ICommunicationClient CreateClient() {
			return new XmppClient(new XmlConverterV1 { BareJid = true });
		}
	}
}
