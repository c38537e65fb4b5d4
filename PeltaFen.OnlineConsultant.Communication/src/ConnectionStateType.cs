using System.Runtime.Serialization;
namespace PeltaFen.OnlineConsultant.Communication {
	/// <summary>
	/// Represents a connection state type.
	/// </summary>
	[DataContract]
	public enum ConnectionStateType {
		/// <summary>
		/// Disconnected state.
		/// </summary>
		[EnumMember]
		Disconnected = -1,
		/// <summary>
		/// Connected state.
		/// </summary>
		[EnumMember]
		Connected = 0,
		/// <summary>
		/// Connecting state.
		/// </summary>
		[EnumMember]
		Connecting = 1,
		/// <summary>
		/// Disconnecting state.
		/// </summary>
		[EnumMember]
		Disconnecting = 2
	}
}
