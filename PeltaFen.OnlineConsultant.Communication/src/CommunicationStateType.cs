using System.Runtime.Serialization;
namespace PeltaFen.OnlineConsultant.Communication {
	/// <summary>
	/// Represents a communication state type.
	/// </summary>
	[DataContract]
	public enum CommunicationStateType {
		/// <summary>
		/// Disconnected state.
		/// </summary>
		[EnumMember]
		Disconnected = -1,
		/// <summary>
		/// Connecting state.
		/// </summary>
		[EnumMember]
		Connecting = 0,
		/// <summary>
		/// Connected state.
		/// </summary>
		[EnumMember]
		Connected = 1,
		/// <summary>
		/// Authorizing state.
		/// </summary>
		[EnumMember]
		Authorizing = 2,
		/// <summary>
		/// Authorized state.
		/// </summary>
		[EnumMember]
		Authorized = 3
	}
}
