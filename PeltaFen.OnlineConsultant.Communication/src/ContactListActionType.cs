using System.Runtime.Serialization;
namespace PeltaFen.OnlineConsultant.Communication {
	/// <summary>
	/// Represents a type of actions with the items of a contact list.
	/// </summary>
	[DataContract]
	public enum ContactListActionType {
		/// <summary>
		/// Action to adding items to the contact list.
		/// </summary>
		[EnumMember]
		AddItems = 0,
		/// <summary>
		/// Action to updating items in the contact list.
		/// </summary>
		[EnumMember]
		UpdateItems = 1,
		/// <summary>
		/// Action to deleting items from the contact list.
		/// </summary>
		[EnumMember]
		DeleteItems = 2
	}
}
