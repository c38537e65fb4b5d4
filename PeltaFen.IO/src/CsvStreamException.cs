using System;
using System.IO;

namespace PeltaFen.IO
{
	/// <summary>
	/// Исключения сведения о некорректном формате csv
	/// </summary>
	[Serializable]
	public class CsvStreamException : IOException
	{
		/// <summary>
		/// Инициализирует новый экземпляр исключения CsvStreamException.
		/// </summary>
		public CsvStreamException()
			: this(null, null, null)
		{}

		/// <summary>
		/// Инициализирует новый экземпляр исключения CsvStreamException с заданным сообщением об ошибке.
		/// </summary>
		public CsvStreamException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		/// <summary>
		/// Инициализирует новый экземпляр исключения CsvStreamException с заданным сообщением об ошибке.
		/// </summary>
		public CsvStreamException(string message, string row, string field)
			: base(message)
		{
			// Row holds the whole logical row, which may span several physical lines. Field is the
			// offending value, or null when the problem concerns the whole row.
			this.Row = row;
			this.Field = field;
		}

		/// <summary>
		/// Инициализирует новый экземпляр исключения CsvStreamException с заданным сообщением об ошибке.
		/// </summary>
		public CsvStreamException(string row, string field = null)
		{
			// No message is passed, so the base IOException supplies its default text.
			this.Row = row;
			this.Field = field;
		}

		/// <summary>
		/// Строка с некорректным форматом
		/// </summary>
		public string Row { get; protected internal set; }

		/// <summary>
		/// Поле с некорректным форматом
		/// </summary>
		public string Field { get; protected internal set; }
	}
}
