namespace PeltaFen.OnlineConsultant.Communication
{
	using System;
	using PeltaFen.OnlineConsultant.Communication.Events;

	/// <summary>
	/// Проверчный класс, предоставляющий коммуникацию на стороне клиента.
	/// </summary>
	public interface ICommunicationClient : ICommunicationReceiver
	{
		/// <summary>
		/// Добавляется обработчик события при возникновении ошибки подключения.
		/// </summary>
		event EventHandler<ErrorEventArgs> ConnectionError;

		/// <summary>
		/// Добавляется обработчик события при изменении состояния.
		/// </summary>
		event EventHandler StateChanged;

		/// <summary>
		/// Добавляется обработчик события при возникновении попытки авторизации.
		/// </summary>
		event EventHandler<LoginEventArgs> Login;

		/// <summary>
		/// Получает состояние.
		/// </summary>
		CommunicationStateType State { get; }

		/// <summary>
		/// Устанавливает имя пользователя.
		/// </summary>
		string UserName { get; set; }

		/// <summary>
		/// Устанавливает пароль пользователя.
		/// </summary>
		string Password { get; set; }		

		/// <summary>
		/// Устанавливает адрес сервера.
		/// </summary>
		string Host { get; set; }

		/// <summary>
		/// Устанавливает порт на котором сервер прослушивает входящие подключения.
		/// </summary>
		int Port { get; set; }

		/// <summary>
		/// Значение, определяющее время ожидания между двумя последовательными
		/// попытками подключения перед выполнением вызова.
		/// </summary>
		TimeSpan ConnectionTimeout { get; set; }

		/// <summary>
		/// Установка подключения.
		/// </summary>
		void Connect();

		/// <summary>
		/// Прекращение подключения к серверу.
		/// </summary>
		void Disconnect();
	}
}
