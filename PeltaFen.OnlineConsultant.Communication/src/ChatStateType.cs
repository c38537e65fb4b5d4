using System.Runtime.Serialization;
namespace PeltaFen.OnlineConsultant.Communication {
	/// <summary>
	/// Represents a chat state type.
	/// </summary>
	[DataContract]
	public enum ChatStateType {
		/// <summary>
		/// Active state.
		/// </summary>
		[EnumMember]
		Active = 1,
		/// <summary>
		/// Inactive state.
		/// </summary>
		[EnumMember]
		Inactive = 0,
		/// <summary>
		/// Gone state.
		/// </summary>
		[EnumMember]
		Gone = -1,
		/// <summary>
		/// Composing (send a message) state.
		/// </summary>
		[EnumMember]
		Composing = 2,
		/// <summary>
		/// Paused state.
		/// </summary>
		[EnumMember]
		Paused = 3,
		/// <summary>
		/// No state is known yet. Below Gone, so ChatStateManager steps it up to Active.
		/// </summary>
		[EnumMember]
		Undefined = -2
	}
}
