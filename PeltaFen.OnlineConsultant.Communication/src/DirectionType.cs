using System.Runtime.Serialization;
namespace PeltaFen.OnlineConsultant.Communication {
	/// <summary>
	/// Represents a type of the communication direction.
	/// </summary>
	[DataContract]
	public enum DirectionType {
		/// <summary>
		/// Outgoing direction.
		/// </summary>
		[EnumMember]
		Outgoing = 0,
		/// <summary>
		/// Incoming direction.
		/// </summary>
		[EnumMember]
		Incoming = 1
	}
}
