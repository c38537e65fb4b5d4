namespace PeltaFen.OnlineConsultant.Communication
{
	/// <summary>
	/// Интерфейс создателя клиента и оператора.
	/// </summary>
	public interface ICommunicationFactory
	{
		/// <summary>
		/// Создает экземпляр класса.
		/// </summary>
		ICommunicationClient CreateClient();
	}
}
