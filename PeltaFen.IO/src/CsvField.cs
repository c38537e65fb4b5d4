/*
 * Stores one comma-separated field as a read-only header and value pair, and compares two fields
 * by both parts.
 */
namespace PeltaFen.IO {
	public struct CsvField {
		#region Private fields
		private string _Header;
		private string _Value;
		#endregion

		#region Constructors
		public CsvField(string header, string value) {
			_Header = header;
			_Value = value;
		}

		public CsvField(string value)
			: this(null, value) {
		}
		#endregion // Constructors

		#region Public properties
		public string Header {
			get {
				return _Header;
			}
		}

		public string Value {
			get {
				return _Value;
			}
		}
		#endregion // Public properties

		#region Operators
		/// <summary>
		/// Comparison is case-sensitive and ordinal, and null equals only null, so a field built
		/// without a header never equals one with an empty header.
		/// </summary>
		public static bool operator ==(CsvField first, CsvField second) {
			return first._Header == second._Header
				&& first._Value == second._Value;
		}

		public static bool operator !=(CsvField first, CsvField second) {
			return ! (first == second);
		}
		#endregion // Operators
	}
}
