using System;
using System.Runtime.Serialization;
namespace PeltaFen.OnlineConsultant.Communication {
	/// <summary>
	/// Represents a result type of processing a command.
	/// </summary>
	[DataContract]
	public enum CommandResultType {
		/// <summary>
		/// Unknown command processing result.
		/// </summary>
		[EnumMember]
		Unknown = Int32.MinValue,
		/// <summary>
		/// The command has been completed unsuccessfully.
		/// </summary>
		[EnumMember]
		Error = -1,
		/// <summary>
		/// The command has been completed successfully.
		/// </summary>
		[EnumMember]
		Ok = 0,
		/// <summary>
		/// The command has not been completed yet; a final result follows.
		/// </summary>
		[EnumMember]
		NotFinished = 1,
		/// <summary>
		/// The command is not supported by the recipient.
		/// </summary>
		[EnumMember]
		NotSupported = 2
	}
}
