using System;
using System.Runtime.Serialization;
namespace PeltaFen.OnlineConsultant.Communication {
	/// <summary>
	/// Represents a contact presence type.
	/// </summary>
	[DataContract]
	public enum ContactPresenceType {
		/// <summary>
		/// Unknown contact presence type.
		/// </summary>
		[EnumMember]
		Unknown = Int32.MinValue,
		/// <summary>
		/// Unavailable (offline) presence type.
		/// </summary>
		[EnumMember]
		Unavailable = -1,
		/// <summary>
		/// Away presence type.
		/// </summary>
		[EnumMember]
		Away = 0,
		/// <summary>
		/// Available (online) presence type.
		/// </summary>
		[EnumMember]
		Available = 1
	}
}
