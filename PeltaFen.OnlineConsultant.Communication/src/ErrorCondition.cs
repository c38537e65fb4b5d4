using System.Runtime.Serialization;
namespace PeltaFen.OnlineConsultant.Communication {
	/// <summary>
	/// Represents the possible exception condition.
	/// </summary>
	[DataContract]
	public enum ErrorCondition {
		/// <summary>
		/// The recipient's server has had an internal server error which ought to be corrected by the server administrator; retrying the same request might not work, and the recipient's client cannot do anything to fix the problem.
		/// </summary>
		[EnumMember]
		InternalServerError = 0,
		/// <summary>
		/// The addressed JID or item requested cannot be found.
		/// </summary>
		[EnumMember]
		ItemNotFound = 1,
		/// <summary>
		/// The request does not meet the criteria defined by the recipient's server (or relevant service).
		/// </summary>
		[EnumMember]
		NotAcceptable = 2,
		/// <summary>
		/// Entity is prohibited from performing a request.
		/// </summary>
		[EnumMember]
		NotAllowed = 3,
		/// <summary>
		/// The intended recipient is temporarily unavailable.
		/// </summary>
		[EnumMember]
		RecipientUnavailable = 4,
		/// <summary>
		/// The recipient's server or service does not currently provide the requested service.
		/// </summary>
		[EnumMember]
		ServiceUnavailable = 5,
		/// <summary>
		/// The undefined condition for an error.
		/// </summary>
		[EnumMember]
		UndefinedCondition	= 6
	}
}
