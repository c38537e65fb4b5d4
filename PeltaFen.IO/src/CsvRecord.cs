using System;
using System.Collections.Generic;
using System.Linq;

namespace PeltaFen.IO
{
	/// <summary>
	/// Структура, предоставления записи данных формата Csv 
	/// </summary>
	[Serializable]
	public class CsvRecord : List<CsvField>, IEquatable<CsvRecord>
	{
		/// <summary>
		/// Инициализирует новый экземпляр структуры CsvRecord пустым значением.
		/// </summary>
		public CsvRecord()
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр структуры CsvRecord со значениями из указанной коллекции.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">value — пустая ссылка (Nothing в Visual Basic).</exception>
		public CsvRecord(IEnumerable<CsvField> values)
			: base(values)
		{
		}

		/// <summary>
		///  Инициализирует новый экземпляр структуры CsvRecord пустым значением, имеющим указанную емкость.
		/// </summary>
		/// <exception cref="System.ArgumentOutOfRangeException">Аргумент capacity меньше нуля.</exception>
		public CsvRecord(int capacity)
			: base(capacity)
		{ }

		/// <summary>
		/// Получает значение, показывающее, является ли текущая запись пустой
		/// </summary>
		public bool IsEmpty 
		{ 
			get { return this.Count == 0; }
		}

		/// <summary>
		/// Возвращает все названия колонок
		/// </summary>
		public IEnumerable<string> Headers
		{
			// Lazy projection: enumerating it later reflects any changes made to the record since.
			get { return this.Select(field => field.Header); }
		}

		/// <summary>
		/// Возвращает все значения колонок
		/// </summary>
		public IEnumerable<string> Values
		{
			get { return this.Select(field => field.Value); }
		}

		/// <summary>
		/// Возвращает или задает значение поля, с определенным названием.
		/// </summary>
		/// <param name="header">Ключ свойства, которое требуется получить или задать.</param>
		/// <exception cref="System.ArgumentNullException">Указано двойное значение Null (Empty в Visual Basic).</exception>
		/// <exception cref="System.Collections.Generic.KeyNotFoundException">То же свойство наличиствует при присваивании значения.</exception>
		public string this[string header]
		{
			get
			{
				if (header == null)
					throw new ArgumentNullException();

				// Linear search that returns the first field with a matching header. Names are
				// case-sensitive.
				var field = this.Where(f => f.Header == header).FirstOrDefault();
				if (field == default(CsvField))
					throw new KeyNotFoundException();
				else
					return field.Value;
			}

			set
			{
				if (header == null)
					throw new ArgumentNullException();

				// Setting an existing name replaces that field in place, so column order is kept.
				// A new name is appended at the end.
				var field = this.Where(f => f.Header == header).FirstOrDefault();
				if (field == default(CsvField))
					this.Add(new CsvField(header, value));
				else
				{
					int index = this.IndexOf(field);
					this[index] = new CsvField(header, value);
				}
			}
		}

		/// <summary>
		/// Указывает, равен ли данный экземпляр заданному объекту.
		/// </summary>
		/// <param name="other">Объект, сравниваемый с данным экземпляром.</param>
		/// <returns><value>true</value> — если другой параметр равен этому экземпляру; в противоположном случае — <value>false</value></returns>
		public bool Equals(CsvRecord other)
		{
			// Comparison is positional, so records with the same fields in a different order are
			// not equal.
			if (other == null || this.Count != other.Count)
				return false;

			for (int i = 0; i < this.Count; i++)
			{
				if (this[i] != other[i])
					return false;
			}
			return true;
		}
	}
}
