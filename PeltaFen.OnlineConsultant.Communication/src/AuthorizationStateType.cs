using System.Runtime.Serialization;
namespace PeltaFen.OnlineConsultant.Communication {
	/// <summary>
	/// Represents authorization state type.
	/// </summary>
	[DataContract]
	public enum AuthorizationStateType {
		/// <summary>
		/// Unauthorized user.
		/// </summary>
		[EnumMember]
		Unauthorized = -1,
		/// <summary>
		/// Authorized user.
		/// </summary>
		[EnumMember]
		Authorized = 0,
		/// <summary>
		/// Authorizing user state.
		/// </summary>
		[EnumMember]
		Authorizing = 1,
		/// <summary>
		/// Unauthorizing user state.
		/// </summary>
		[EnumMember]
		Unauthorizing = 2
	}
}
