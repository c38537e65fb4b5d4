namespace PeltaFen.OnlineConsultant.Communication.Data.Converters
{
	using System.Xml.Linq;

	/// <summary>
	/// Преобразователь сущности данных в/из XML докомента.
	/// </summary>
	public interface IXmlDataConverter
	{
		/// <summary>
		/// Преобразование сущности данных в XML элемент.
		/// </summary>
		/// <param name="entity"> Сущность для преобразования.</param>
		/// <returns>XML элемент представляющий объект.</returns>
		XElement ToXml(EntityData entity);

		/// <summary>
		/// Конвертирует XML данные в EntityData объект.
		/// </summary>
		/// <param name="element">Данные для преобразования.</param>
		/// <returns>Сущность преобразованная из XML.</returns>
		EntityData FromXml(XElement element);
	}
}
