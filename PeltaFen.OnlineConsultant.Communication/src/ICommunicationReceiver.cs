namespace PeltaFen.OnlineConsultant.Communication
{
	using System;
	using PeltaFen.OnlineConsultant.Communication.Data;
	using PeltaFen.OnlineConsultant.Communication.Events;

	/// <summary>
	/// Проверчный класс, предоставляющий коммуникацию на любой из сторон оператор/клиент.
	/// </summary>
	public interface ICommunicationReceiver : IDisposable
	{
		/// <summary>
		/// Отправка на сервер.
		/// </summary>
		/// <param name="entity">Сущность данных для отправки.</param>
		void Send(EntityData entity);

		/// <summary>
		/// Добавляется обработчик события при получении сущности данных.
		/// </summary>
		event EventHandler<EntityEventArgs> Received;

		/// <summary>
		/// Добавляется обработчик события при отправке сущности данных.
		/// </summary>
		event EventHandler<EntityEventArgs> Sent;

		/// <summary>
		/// Добавляется обработчик события при отправке данных.
		/// </summary>
		event EventHandler<MessageEventArgs> SentData;

		/// <summary>
		/// Добавляется обработчик события при получении данных.
		/// </summary>
		event EventHandler<MessageEventArgs> ReceivedData;
	}
}
