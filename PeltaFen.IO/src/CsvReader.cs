using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;

namespace PeltaFen.IO
{
	/// <summary>
	/// Читает построчно данные из источника данных .csv формата
	/// </summary>
	/// <remarks>
	/// <para>https://tools.ietf.org/html/rfc4180</para>
	/// </remarks>
	public class CsvReader : StreamReader
	{
		#region .ctors
		/// <summary>
		/// Инициализирует новый экземпляр класса CsvReader, используя заданный поток
		/// </summary>
		public CsvReader(Stream stream)
			: base(stream)
		{
			// The separator comes from the installed UI culture's list separator, so files read on
			// machines with different regional settings may split differently. SetSeparator falls
			// back to "," when the culture gives none. The line terminator starts as the
			// environment's newline.
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
			_NewLine = System.Environment.NewLine;
		}
		/// <summary>
		/// Инициализирует новый экземпляр класса CsvReader, используя файл с заданным путем
		/// </summary>
		public CsvReader(string path)
			: base(path)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
			_NewLine = System.Environment.NewLine;
		}
		/// <summary>
		/// Инициализирует новый экземпляр класса CsvReader, используя заданный поток и кодировку, правильно определяя кодировку из метки порядка байтов.
		/// </summary>
		public CsvReader(Stream stream, bool detectEncodingFromByteOrderMarks)
			: base(stream, detectEncodingFromByteOrderMarks)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
			_NewLine = System.Environment.NewLine;
		}
		/// <summary>
		/// Инициализирует новый экземпляр класса CsvReader, используя заданный поток и кодировку
		/// </summary>
		public CsvReader(Stream stream, Encoding encoding)
			: base(stream, encoding)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
			_NewLine = System.Environment.NewLine;
		}
		/// <summary>
		/// Инициализирует новый экземпляр класса CsvReader для указанного файла с заданным путем, используя значение, определяющее возможность определения кодировки
		/// </summary>
		public CsvReader(string path, bool detectEncodingFromByteOrderMarks)
			: base(path, detectEncodingFromByteOrderMarks)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
			_NewLine = System.Environment.NewLine;
		}
		/// <summary>
		/// Инициализирует новый экземпляр класса CsvReader, используя файл с заданным путем и кодировку
		/// </summary>
		public CsvReader(string path, Encoding encoding)
			: base(path, encoding)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
			_NewLine = System.Environment.NewLine;
		}
		/// <summary>
		/// Инициализирует новый экземпляр класса CsvReader, используя заданный поток, кодировку и значение, определяющее возможность определения кодировки
		/// </summary>
		public CsvReader(Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks)
			: base(stream, encoding, detectEncodingFromByteOrderMarks)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
			_NewLine = System.Environment.NewLine;
		}
		/// <summary>
		/// Инициализирует новый экземпляр класса CsvReader, используя файл с заданным путем, кодировку и значение, определяющее возможность определения кодировки
		/// </summary>
		public CsvReader(string path, Encoding encoding, bool detectEncodingFromByteOrderMarks)
			: base(path, encoding, detectEncodingFromByteOrderMarks)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
			_NewLine = System.Environment.NewLine;
		}
		/// <summary>
		/// Инициализирует новый экземпляр класса CsvReader, используя заданный поток, кодировку и значение, определяющее возможность определения кодировки и размер буфера
		/// </summary>
		public CsvReader(Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks, int bufferSize)
			: base(stream, encoding, detectEncodingFromByteOrderMarks, bufferSize)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
			_NewLine = System.Environment.NewLine;
		}
		/// <summary>
		/// Инициализирует новый экземпляр класса CsvReader, используя файл с заданным путем, кодировку и значение, определяющее возможность определения кодировки и размер буфера
		/// </summary>
		public CsvReader(string path, Encoding encoding, bool detectEncodingFromByteOrderMarks, int bufferSize)
			: base(path, encoding, detectEncodingFromByteOrderMarks, bufferSize)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
			_NewLine = System.Environment.NewLine;
		}
		#endregion

		#region Параметры
		private string _Separator;

		private void SetSeparator(string value)
		{
			// Falls back to a comma when the culture's list separator is null or empty. A
			// zero-length separator would never match in EqualSeparator.
			_Separator = string.IsNullOrEmpty(value) ? "," : value;
		}

		/// <summary>
		/// Возвращает или задает разделитель полей записи или null (Nothing в Visual Basic), если не используется разделитель (По умолчанию имеет значение CultureInfo.InstalledUICulture.TextInfo.ListSeparator).
		/// </summary>
		/// <exception cref="System.ArgumentException">В процессе присваивания параметру ListSeparatorсодержится пустая строка ("")</exception>
		public virtual string Separator
		{
			get { return _Separator; }
			set
			{
				// The setter has no fallback: null gives ArgumentNullException and "" gives
				// ArgumentException. Either would break field splitting.
				if (string.IsNullOrEmpty(value))
				{
					if (value == null)
						throw new ArgumentNullException();
					else
						throw new ArgumentException();
				}

				_Separator = value;
			}
		}

		private string _NewLine;

		/// <summary>
		/// Получает или задает строку, которая, используется как терминатор строки.
		/// </summary>
		/// <exception cref="System.ArgumentException">В процессе присваивания параметру NewLine содержится пустая строка ("").</exception>
		public virtual string NewLine
		{
			get { return _NewLine; }
			set
			{
				// An empty terminator is rejected because ReadNextRow removes exactly
				// NewLine.Length characters after joining lines.
				if (string.IsNullOrEmpty(value))
				{
					if (value == null)
						throw new ArgumentNullException();
					else
						throw new ArgumentException();
				}

				_NewLine = value;
			}
		}
		#endregion

		#region Чтение

		/// <summary>
		/// Читает строку до конца. В случае некорректных данных будет выброшено исключение CsvStreamException
		/// </summary>
		/// <returns>Список полей, разделенных значением свойства Separator.</returns>
		/// <exception cref="CsvStreamException">Данные записи имеют неверный формат. Следует проверить значения свойств «Row» и «Значение поля» исключения, что бы обнаружить не корректное значение.</exception>
		public virtual CsvRow ReadRow()
		{
			// ReadNextRow may join several physical lines into one logical row when a quoted field
			// contains line breaks.
			string lineText = ReadNextRow();
			// Any read fixes the header. After this, _Header is non-null, so a later ReadHeader
			// call throws InvalidOperationException.
			TryFixHeader();
			return ReadRow(lineText);
		}

		/// <summary>
		/// Читает строку из текста до конца. В случае некорректных данных будет выброшено исключение CsvStreamException
		/// </summary>
		/// <returns>Список полей, разделенных значением свойства Separator.</returns>
		/// <exception cref="CsvStreamException">Данные записи имеют неверный формат. Следует проверить значения свойств «Row» и «Значение поля» исключения, что бы обнаружить не корректное значение.</exception>
		protected CsvRow ReadRow(string lineText)
		{
			CsvRow outRow = new CsvRow();
			// Null means the stream is exhausted and is passed on so ReadRowsToEnd can stop. An
			// empty line is not the end: it gives a row with zero fields.
			if (lineText == null)
				return null;
			else if (lineText == string.Empty)
				return outRow;

			for (int i = 0; i < lineText.Length;)
			{
				string field;
				// In a quoted field, a quote ends the field only when it is followed by the
				// separator or the end of the text. Any other quote is kept as content, for
				// example the first half of an escaped "" pair.
				if (lineText[i] == '"')
				{
					i++;
					bool stopQuote = false;
					int fieldPrevIndex = i;
					while (i < lineText.Length)
					{
						// stopQuote stays true only when the loop leaves through the break.
						// Running off the end leaves it false, which marks the field as
						// unterminated.
						if (lineText[i] == '"') // Всегда сдвигаем счетчик, если обнаружили кавычки
						{
							stopQuote = true;
							i++;
							if (i >= lineText.Length || EqualSeparator(lineText, i))
							{
								// Stepping back leaves i on the closing quote, so the Substring
								// below excludes that quote.
								i--;
								break;
							}
						}
						i++;
						stopQuote = false;
					}

					// An unterminated field, or an odd number of quotes inside it, is rejected.
					// The exception carries the whole logical row and the raw field text.
					if (!stopQuote || !CheckQuotes(lineText, fieldPrevIndex, i - fieldPrevIndex))
						throw new CsvStreamException(lineText, lineText.Substring(fieldPrevIndex, i - fieldPrevIndex));

					field = lineText.Substring(fieldPrevIndex, i - fieldPrevIndex);
					// Escaped quotes are collapsed after the quote check. For example, the raw
					// field a""b becomes a"b.
					field = field.Replace("\"\"", "\"");
					// Steps past the closing quote, so the separator step below lands after the separator.
					i++;
				}
				else
				{
					int fieldPrevIndex = i;
					// Scans to the next occurrence of the full separator string, so separators
					// longer than one character are supported.
					for (; i < lineText.Length && !EqualSeparator(lineText, i); i++)
					{ }
					field = lineText.Substring(fieldPrevIndex, i - fieldPrevIndex);
					// A quote inside an unquoted field is treated as malformed, not as literal
					// text.
					if (field.Contains('"'))
						throw new CsvStreamException(lineText, field);
				}

				outRow.Add(field);
				i += _Separator.Length;
			}
			// A separator at the very end leaves one more, empty field.
			if (lineText.EndsWith(_Separator, StringComparison.Ordinal))
				outRow.Add(string.Empty);
			return outRow;
		}

		/// <summary>
		/// Читает до конца. В случае некорректных данных будет выброшено исключение CsvStreamException
		/// </summary>
		/// <exception cref="CsvStreamException">Данные записи имеют неверный формат. Следует проверить значения свойств «Row» и «Значение поля» исключения, что бы обнаружить не корректное значение.</exception>
		public virtual IList<CsvRow> ReadRowsToEnd()
		{
			List<CsvRow> result = new List<CsvRow>();

			CsvRow row;
			// Stops at the first null, which ReadRow returns only when no physical line remains.
			while ((row = ReadRow()) != null)
				result.Add(row);

			return result;
		}

		/// <summary>
		/// Проверяет является ли указанная часть текста разделителем 
		/// </summary>
		/// <param name="text">Текст</param>
		/// <param name="start_index">Начальный символ</param>
		protected bool EqualSeparator(string text, int start_index)
		{
			// Out-of-range positions return false instead of throwing, so callers can check at the
			// end of the text.
			if (start_index < 0 || start_index >= text.Length || text.Length - start_index < _Separator.Length)
				return false;

			for (int i = 0; i < _Separator.Length; i++)
			{
				if (text[start_index + i] != _Separator[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// Читает строку из потока
		/// </summary>
		protected string ReadNextRow()
		{
			string row_string;
			StringBuilder result = new StringBuilder();
			bool is_empty = true; // Файл может состоять из сотни пустых сток, то-есть без единого символа
			bool need_replace_nl = false; // переносы следует заменить, только если в поле двойные кавычки - признак того что это один столбец
			// Physical lines are appended until the quote count is even. This keeps a quoted field
			// that spans lines in one row. The break inside the field is rebuilt from the NewLine
			// property, not taken from the file.
			while ((row_string = this.ReadLine()) != null)
			{
				is_empty = false;
				result.Append(row_string);
				need_replace_nl = false;
				// Counts quotes over everything gathered so far. For example, the line a,"x has 1
				// quote, so the next line y" is appended, giving a,"x<NewLine>y" with 2 quotes.
				if (CheckQuotes(result))
					break;
				result.Append(this.NewLine);
				need_replace_nl = true;
			}
			// This is true only if the stream ended while quotes were still unbalanced. The
			// separator added after the last line is then removed, and ReadRow will reject the
			// unterminated field.
			if (need_replace_nl)
			{ // Удаляем последний добавленый перенос
				int newLength = this.NewLine.Length;
				result.Remove(result.Length - newLength, newLength);
			}

			// Null is returned only when ReadLine produced nothing. A blank line returns "" so it
			// is not mistaken for the end of the stream.
			if (!is_empty)
				return result.ToString();
			else
				return null;
		}

		/// <summary>
		/// Проверяет является ли кавычки валидными. Если количество двойных кавычек не парно или же счётчики не равны, выдаем строку не по формату
		/// </summary>
		private bool CheckQuotes(StringBuilder row)
		{
			int quotesCount = 0;
			for (int i = 0; i < row.Length; i++)
			{
				if (row[i] == '\"')
				{
					quotesCount++;
				}
			}
			return ((quotesCount % 2 == 0) ? true : false);
		}

		/// <summary>
		/// Проверяет является ли кавычки валидными. Если количество двойных кавычек не парно или же счётчики не равны, выдаем строку не по формату
		/// </summary>
		protected bool CheckQuotes(string row, int start_index, int count)
		{
			int quotesCount = 0;
			// A zero or negative count counts no quotes and is reported as balanced.
			if (count > 0)
			{
				try
				{
					for (int i = start_index; i < start_index + count; i++)
					{
						if (row[i] == '\"')
						{
							quotesCount++;
						}
					}
				}
				catch (NullReferenceException)
				{
					throw new ArgumentNullException("row");
				}
				catch (IndexOutOfRangeException)
				{
					throw new ArgumentOutOfRangeException();
				}
			}
			return (quotesCount % 2 == 0);
		}

		/// <summary>
		/// Заголовок таблицы
		/// </summary>
		public IList<string> Header
		{
			get
			{
				return _Header;
			}
			protected set
			{
				_Header = value;
			}
		}
		private IList<string> _Header = null;

		/// <summary>
		/// Читает заголовок
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Заголовок уже был прочитан.</exception>
		/// <exception cref="PeltaFen.IO.CsvStreamException">Заголовок содержит столбцы без названий или с повторяющимся названием</exception>
		public virtual void ReadHeader()
		{
			// Fails both after a successful header read and after any earlier row read, because
			// both leave _Header non-null.
			if (_Header != null)
				throw new InvalidOperationException();

			string row = ReadNextRow();
			try
			{
				// At end of stream, no header is stored. The finally block still fixes an empty
				// read-only header.
				if (row == null)
					return;

				CsvRow header = ReadRow(row);

				// Every column must have a non-empty name so that records can be addressed by
				// name.
				if (header.Contains(null) || header.Contains(string.Empty))
					throw new CsvStreamException("Заголовок содержит столбцы без названий", row, null);

				foreach (string item in header)
				{
					// Counting each name over the whole header is quadratic, which is acceptable
					// for header-sized lists. Names are compared by exact, case-sensitive string
					// equality.
					int count = header.Count(i => i == item);
					if (count > 1)
						throw new CsvStreamException("Заголовок содержит повторяющиеся имена столбцов", row, item);
				}

				_Header = header;
			}
			finally
			{
				// Runs even when validation throws. A rejected header therefore still leaves an
				// empty fixed header, and ReadHeader cannot be retried.
				TryFixHeader();
			}
		}

		/// <summary>
		/// Пытается зафиксировать содержимое заголовка, если это еще не сделано
		/// </summary>
		/// <returns><value>true</value> - если состояние заголовка было изменено; иначе <value>false</value>.</returns>
		protected virtual bool TryFixHeader()
		{
			bool changed = false;
			if (_Header == null)
			{
				// An empty read-only list means "no header", and it blocks any later ReadHeader
				// call.
				_Header = (new List<string>()).AsReadOnly();
				changed = true;
			}
			else if (!_Header.IsReadOnly)
			{
				// Wraps the parsed header so callers cannot change the column names through the
				// Header property.
				_Header = ((List<string>)_Header).AsReadOnly();
				changed = true;
			}
			return changed;
		}

		/// <summary>
		/// Читает строку в виде записи
		/// </summary>
		/// <exception cref="PeltaFen.IO.CsvStreamException">Количество столбцов не совпадает с числом столбцов заголовка</exception>
		public virtual CsvRecord ReadRecord()
		{
			string row = ReadNextRow();
			try
			{
				if (row == null)
					return null;

				CsvRow values = ReadRow(row);
				CsvRecord record = new CsvRecord();

				if (_Header != null && _Header.Count > 0)
				{
					// With a header, each row must have exactly as many fields as there are
					// columns. Values are matched by position, and the exception reports both
					// counts.
					if (values.Count != _Header.Count)
					{
						string msg = String.Format("Число столбцов заголовка не совпадает с числом столбцов строки. Ожидается столбцов: {0} Фактически прочитано: {1}",
							_Header.Count, values.Count);
						throw new CsvStreamException(msg, row, null);
					}

					for (int i = 0; i < _Header.Count; i++)
						record[_Header[i]] = values[i];
				}
				else
				{
					for (int i = 0; i < values.Count; i++)
						record.Add(new CsvField(values[i]));
				}
				return record;
			}
			finally
			{
				// Fixes the header even when the row is rejected or the stream has ended.
				TryFixHeader();
			}
		}
		#endregion

	}
}
