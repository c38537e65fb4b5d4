using System;
using System.Collections.Generic;
using System.Linq;

namespace PeltaFen.IO
{
	/// <summary>
	/// Структура, предоставления строки в формате CSV
	/// </summary>
	[Serializable]
	public class CsvRow : List<string>, IEquatable<CsvRow>
	{
		/// <summary>
		/// Инициализирует новый экземпляр структуры CsvRow пустым значением.
		/// </summary>
		public CsvRow() 
			: base()
		{}

		/// <summary>
		/// Инициализирует новый экземпляр структуры CsvRow со значениями из указанной коллекции.
		/// </summary>
		/// <param name="values">Коллекция, экземпляры которой копируются в новый список.</param>
		/// <exception cref="System.ArgumentNullException">value — пустая ссылка (Nothing в Visual Basic).</exception>
		public CsvRow(IEnumerable<string> values)
			: base(values)
		{}

		/// <summary>
		///  Инициализирует новый экземпляр структуры CsvRow пустым значением, имеющим указанную емкость.
		/// </summary>
		/// <param name="capacity">Число элементов, которые могут содержаться в новом списке сначала.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">Аргумент capacity меньше нуля.</exception>
		public CsvRow(int capacity)
			: base(capacity)
		{}

		/// <summary>
		/// Получает значение, показывающее, является ли текущая строка пустой
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return this.Count == 0;
			}
		}

		/// <summary>
		/// Указывает, равен ли данный экземпляр заданному объекту.
		/// </summary>
		/// <param name="other">Объект, сравниваемый с данным экземпляром.</param>
		/// <returns><value>true</value> — если другой параметр равен этому экземпляру; в противоположном случае — <value>false</value></returns>
		public bool Equals(CsvRow other)
		{
			// Compares strings by value and position. Null entries are equal only to null entries.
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
