/*
 * Event data carrying a connection rejection code. The code is set once in the constructor and
 * serialized as a data member.
 */
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common.Events;

namespace PeltaFen.OnlineConsultant.Events
{
	/// <summary>
	/// Specifies the reason of server rejection.
	/// </summary>
	[DataContract]
	public class ServerRejectionEventArgs : SerializableEventArgs
	{
		public ServerRejectionEventArgs(ConnectionRejectionType code)
		{
			Code = code;
		}

		[DataMember]
		public ConnectionRejectionType Code { get; private set; }
	}
}
