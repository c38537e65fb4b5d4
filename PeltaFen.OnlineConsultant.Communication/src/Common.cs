namespace PeltaFen.OnlineConsultant.Communication
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Известные пространства имен.
	/// </summary>
	internal static class Namespace
	{
		#region EvroLor

		/// <summary>
		/// Сайт.
		/// </summary>
		public const string Site = "evrolor";

		/// <summary>
		/// Общие данные.
		/// </summary>
		public const string CommonData = Site + ":data";

		/// <summary>
		/// Посетитель.
		/// </summary>
		public const string ClientData = CommonData + ":client";

		/// <summary>
		/// Переименованный посетитель.
		/// </summary>
		public const string RenameClientData = ClientData + ":rename";

		/// <summary>
		/// Общие данные переадресации диалога.
		/// </summary>
		public const string RedirectDialogData = CommonData + ":redirect";

		/// <summary>
		/// Сайты оператора.
		/// </summary>
		public const string SiteListData = CommonData + ":sites";

		/// <summary>
		/// Список посетителей.
		/// </summary>
		public const string VisitorListData = CommonData + ":visitors";

		/// <summary>
		/// Общие уведомления.
		/// </summary>
		public const string CommonNotification = Site + ":notification";

		/// <summary>
		/// Общие запросы.
		/// </summary>
		public const string CommonQuery = Site + ":iq";

		/// <summary>
		/// Общие запросы переадресации.
		/// </summary>
		public const string RedirectDialogQuery = CommonQuery + ":redirect";

		/// <summary>
		/// Пространство имён пропущенного диалога.
		/// </summary>
		public const string IgnoreDialogData = CommonData + ":ignore";

		/// <summary>
		/// Пространство имён истории сообщения.
		/// </summary>
		public const string MessageHystoryData = CommonData + ":history";

		/// <summary>
		/// Пространство имён информации об истории сообщения.
		/// </summary>
		public const string MessageHystoryInfoData = MessageHystoryData + ":info";

		#endregion

		#region Dialogs
		
		/// <summary>
		/// Диалоги.
		/// </summary>
		public const string DialogsData = CommonData + ":dialogs";

		/// <summary>
		/// Открытые диалоги.
		/// </summary>
		public const string OpenDialogsData = DialogsData + ":opened";

		/// <summary>
		/// Новые диалоги.
		/// </summary>
		public const string NewDialogsData = DialogsData + ":new";

		#endregion

		#region RFC-3921

		/// <summary>
		/// Пространство имен, определенное XMPP.
		/// </summary>
		public const string Jabber = "jabber";

		/// <summary>
		/// Пространство имён элемента обмена сообщениями.
		/// </summary>
		public const string X = Jabber + ":x";

		/// <summary>
		/// Пространство имён отложенной доставки.
		/// </summary>
		public const string DelayReceiving = X + ":delay";

		/// <summary>
		/// Пространство имен для клиентов.
		/// </summary>
		public const string JabberClient = Jabber + ":client";

		/// <summary>
		/// Описания ошибок.
		/// </summary>
		public const string JabberStanzas = "urn:ietf:params:xml:ns:xmpp-stanzas";

		#endregion

		#region XEP-0085

		/// <summary>
		/// Информация о состоянии собеседника.
		/// </summary>
		public const string ChatState = "http://jabber.org/protocol/chatstates";

		#endregion

	}

	/// <summary>
	/// Типы подписки.
	/// </summary>
	[DataContract]
	public enum PresenceSubscriptionActionType
	{
		/// <summary>
		/// Отписка.
		/// </summary>
		[EnumMember]
		Unsubscribe,

		/// <summary>
		/// Подписка.
		/// </summary>
		[EnumMember]
		Subscribe
	}

	/// <summary>
	/// Результат подписки.
	/// </summary>
	[DataContract]
	public enum PresenceSubscriptionResultType
	{
		/// <summary>
		/// Не известен.
		/// </summary>
		[EnumMember]
		Unknown = -1,

		/// <summary>
		/// Отписка выполнена.
		/// </summary>
		[EnumMember]
		Unsubscribed = 0,

		/// <summary>
		/// Подписка выполнена.
		/// </summary>
		[EnumMember]
		Subscribed = 1,
	}

	/// <summary>
	/// Тип поведения при отправке сущности данных.
	/// </summary>
	[DataContract]
	public enum SendingBehaviorType
	{
		/// <summary>
		/// Строгое равенство.
		/// </summary>
		[EnumMember]
		StrictEquality,

		/// <summary>
		/// Включить отправителей.
		/// </summary>
		[EnumMember]
		IncludeAncestors,

		/// <summary>
		/// Только отправители.
		/// </summary>
		[EnumMember]
		OnlyAncestors,

		/// <summary>
		/// Включить получателей.
		/// </summary>
		[EnumMember]
		IncludeDescendants,

		/// <summary>
		/// Только получатели.
		/// </summary>
		[EnumMember]
		OnlyDescendants
	}

	/// <summary>
	/// Типы ошибок.
	/// </summary>
	[DataContract]
	public enum ErrorType
	{
		/// <summary>
		/// Обработка не может быть продолжена с помощью информации, предоставленной приложением.
		/// </summary>
		[EnumMember]
		Cancel,
		/// <summary>
		/// Продолжить.
		/// </summary>
		[EnumMember]
		Continue,
		/// <summary>
		/// Изменить для адресата.
		/// </summary>
		[EnumMember]
		Modify,
		/// <summary>
		/// Ожидается.
		/// </summary>
		[EnumMember]
		Wait,
		/// <summary>
		/// Команда не выполнена; её можно повторить.
		/// </summary>
		[EnumMember]
		ExecutionFailed,
		/// <summary>
		/// Ошибка сессии диалога.
		/// </summary>
		[EnumMember]
		Session,
		/// <summary>
		/// Сессия диалога не найдена.
		/// </summary>
		[EnumMember]
		SessionNotFound
	}

	/// <summary>
	/// Состояние посетителя.
	/// </summary>
	[DataContract]
	public enum VisitorStatusType
	{
		/// <summary>
		/// Диалог отменен.
		/// </summary>
		[EnumMember]
		DialogueCancelled = -2,
		/// <summary>
		/// Просмотр.
		/// </summary>
		[EnumMember]
		View = 0,
		/// <summary>
		/// Запрошен диалог.
		/// </summary>
		[EnumMember]
		RequestedDialogue,
		/// <summary>
		/// Приглашен в диалог.
		/// </summary>
		[EnumMember]
		InvitedToDialogue,
		/// <summary>
		/// Диалог.
		/// </summary>
		[EnumMember]
		Dialogue
	}
}
