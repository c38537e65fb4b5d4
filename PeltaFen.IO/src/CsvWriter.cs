using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;

namespace PeltaFen.IO
{
	/// <summary>
	/// Реализация писателя данных, провайдер которого формата csv
	/// </summary>
	/// <remarks>
	/// <para>https://tools.ietf.org/html/rfc4180</para>
	/// </remarks>
	public class CsvWriter : StreamWriter
	{
		#region .ctors
		/// <summary>
		/// Инициализирует новый экземпляр класса CsvWriter с помощью заданного потока
		/// </summary>
		public CsvWriter(Stream stream)
			: base(stream)
		{
			// Uses the same culture-based separator with a "," fallback as the reader, so a
			// matching reader and writer on one machine agree.
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса CsvWriter для заданного файла с помощью заданного пути
		/// </summary>
		public CsvWriter(string path)
			: base(path)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса CsvWriter для указанного потока с помощью заданной кодировки
		/// </summary>
		public CsvWriter(Stream stream, Encoding encoding)
			: base(stream, encoding)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса CsvWriter для заданного файла с помощью указанного пути.
		/// </summary>
		public CsvWriter(string path, bool append)
			: base(path, append)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса CsvWriter для указанного потока с помощью заданной кодировки и размера буфера
		/// </summary>
		public CsvWriter(Stream stream, Encoding encoding, int bufferSize)
			: base(stream, encoding, bufferSize)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса CsvWriter для указанного файла с помощью заданного пути, используя заданное значение, определяющее возможность добавления и кодировки.
		/// </summary>
		public CsvWriter(string path, bool append, Encoding encoding)
			: base(path, append, encoding)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса CsvWriter для заданного файла с помощью заданного пути, значения, определяющего возможность добавления, кодировки и размера буфера
		/// </summary>
		public CsvWriter(string path, bool append, Encoding encoding, int bufferSize)
			: base(path, append, encoding, bufferSize)
		{
			SetSeparator(CultureInfo.InstalledUICulture.TextInfo.ListSeparator);
		}
		#endregion

		#region Параметры
		private string _Separator;

		private void SetSeparator(string value)
		{
			_Separator = string.IsNullOrEmpty(value) ? "," : value;
		}

		/// <summary>
		/// Возвращает или задает разделитель полей записи или null (Nothing в Visual Basic), если не используется разделитель (По умолчанию имеет значение CultureInfo.InstalledUICulture.TextInfo.ListSeparator).
		/// </summary>
		/// <exception cref="System.ArgumentException">В процессе присваивания параметру ListSeparator содержится пустая строка ("")</exception>
		public virtual string Seperator
		{
			get { return _Separator; }
			set
			{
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

		/// <summary>
		/// Возвращает заголовок данного csv файла. В данной реализации заголовок не является обязательным и все поля с одинаковыми именами будут записаны в указанной последовательности.
		/// </summary>
		public IList<string> Header
		{
			get { return _Header; }
		}
		/// <summary>
		/// Starts as an empty, changeable list. Callers add column names through Header before the
		/// first row is written; after that it is replaced by a read-only wrapper.
		/// </summary>
		private IList<string> _Header = new List<string>();
		#endregion

		#region Запись

		/// <summary>
		/// Записывает в поток содержимое в указанного списка. Все новые данные записываются, начиная с текущей позиции в потоке данного объекта.
		/// </summary>
		public virtual void WriteRow(IEnumerable<string> values)
		{
			if (values == null)
				throw new ArgumentNullException();

			StringBuilder resultRow = new StringBuilder();
			bool first_comma = true;
			foreach (string field in values)
			{
				if (!first_comma)
					resultRow.Append(this.Seperator);

				// A field is quoted when it contains a quote, the separator, a line feed or a
				// carriage return, and inner quotes are doubled. For example, a"b is written as "a""b".
				if (field.Contains('\"') || field.Contains(this.Seperator) || field.Contains('\n') || field.Contains('\r'))
					resultRow.AppendFormat("\"{0}\"", field.Replace("\"", "\"\""));
				else
					resultRow.Append(field);
				first_comma = false;
			}
			// The row terminator is the StreamWriter's NewLine. The reader's NewLine property is
			// independent of it.
			WriteLine(resultRow.ToString());

			// Фиксирует состояние для заголовка, т.к. он не может более изменятся
			// + исключает запись заголовка или строки с двух разных мест
			TryFixHeader();
		}

		/// <summary>
		/// Записывает заголовок
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Заголовок не указан или уже был записан</exception>
		public virtual void WriteHeader()
		{
			// The header can be written only once, only before any row, and only if at least one
			// column was added.
			if (_Header.IsReadOnly || _Header.Count == 0)
				throw new InvalidOperationException();

			WriteRow(_Header);
		}

		/// <summary>
		/// Записывает в поток содержимое указанной записи. Все новые данные записываются, начиная с текущей позиции в потоке данного объекта.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">value — пустая ссылка (Nothing в Visual Basic).</exception>
		public virtual void WriteRecord(CsvRecord record)
		{
			if (record == null)
				throw new ArgumentNullException();

			// A record that does not match the header's rules is rejected as a whole before
			// anything is written.
			if (!CheckRecord(record))
				throw new InvalidOperationException();

			// ToArray runs the projection now, before WriteRow enumerates the values.
			var values = PrepareRecord(record).Select(field => field.Value);
			WriteRow(values.ToArray());
		}

		/// <summary>
		/// Пытается зафиксировать содержимое заголовка, если это еще не сделано
		/// </summary>
		/// <returns><value>true</value> - если состояние заголовка было изменено; иначе <value>false</value>.</returns>
		protected virtual bool TryFixHeader()
		{
			bool changed = false;
			if (!_Header.IsReadOnly)
			{
				_Header = ((List<string>)_Header).AsReadOnly();
				changed = true;
			}
			return changed;
		}

		/// <summary>
		/// Подготавливает коллекцию полей записи к записи. 
		/// </summary>
		/// <returns>Только необходимые поля, с начением по умолчанию. Порядок следования соответствует указанному заголовку</returns>
		protected virtual CsvRecord PrepareRecord(CsvRecord record)
		{
			if (record == null)
				throw new ArgumentNullException();

			CsvRecord result;
			// Without a header, fields are written in the record's own order.
			if (_Header.Count == 0)
			{
				result = new CsvRecord(record);
			}
			else
			{
				result = new CsvRecord(record.Capacity);
				var remaining = new List<CsvField>(record);
				// Упорядочиваем и удаляем лишние отсутствующие столбцы
				foreach (string column in _Header)
				{
					CsvField match = remaining.Find(field => field.Header == column);
					remaining.Remove(match);
					result.Add(match);
				}
			}
			return result;
		}

		/// <summary>
		/// Проверяет запись дланных на правильность заполнения полей 
		/// </summary>
		protected virtual bool CheckRecord(CsvRecord record)
		{
			if (record == null)
				return false;

			if (_Header.Count == 0)
			{ // Если заголовок отсутствует, то поля не должны иметь названий
				// Without a header, any named field is rejected, because its name could not be
				// written anywhere.
				var invalid_fields = from field in record
									 where !string.IsNullOrEmpty(field.Header)
									 select field;
				return invalid_fields.Count() == 0;
			}
			else if (_Header.Count != record.Count)
			{ // Если присутсвует заголовок, то количество столбцов не должно отличаться
				return false;
			}
			else
			{ // Если присутсвует заголовок, то все названия полей должны быть определены
				// With equal counts, every field name must match its own header column.
				var unmatched = new List<string>(_Header);
				foreach (CsvField field in record)
				{
					if (!unmatched.Remove(field.Header))
						return false;
				}

				return true;
			}
		}
		#endregion
	}
}
