/*
 * Declares the client contract that the rest of the program uses for messaging: connection
 * settings are properties, operations connect, log in, send typed or untyped payloads and shut
 * down, and results, incoming messages, timeouts and errors arrive through events rather than
 * return values.
 */
using System;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Communication
{
    public interface ICommunicationClient
    {
        /// <summary>
        /// Every event uses the generic EventHandler with its own argument type, so handlers
        /// receive typed payloads such as DataEventArgs of a specific data class.
        /// </summary>
        event EventHandler<ErrorEventArgs> OnError;
        event EventHandler<ConnectionErrorEventArgs> OnConnectError;
        event EventHandler<WaitingEventArgs> OnWaiting;
        event EventHandler<DataEventArgs<IncomingMessageData>> OnData;
        event EventHandler<DataEventArgs<InviteContactData>> OnInviteMessage;
        event EventHandler<DataEventArgs<LeaveChatData>> OnLeaveChatMessage;
        event EventHandler<DataEventArgs<IQBaseData>> OnIQMessage;
        event EventHandler<EventArgs> OnConnectComplete;
        event EventHandler<EventArgs> OnLoginComplete;
        event EventHandler<EventArgs> OnObjectSendComplete;
        event EventHandler<EventArgs> OfflineMessageRequested;
        event EventHandler<EventArgs> OnShutdown;
        event EventHandler<WaitingEventArgs> OnRosterReceived;
        event EventHandler<WaitingEventArgs> ClientTimedOut;
        event EventHandler<WaitingEventArgs> StatusTimedOut;
        event EventHandler<DataEventArgs<PingData>> PingReceived;
        event EventHandler<DataEventArgs<RenameContactData>> ContactNameChanged;

        void UseThreadForDataResolving(bool use);
        string Host
        {
            get;
            set;
        }
        int Port
        {
            get;
            set;
        }
        string UserID
        {
            get;
            set;
        }
        string Password
        {
            get;
            set;
        }
        string UserNickName
        {
            get;
            set;
        }
        string EmailAddress
        {
            get;
            set;
        }
        /// <summary>
        /// SendData is the only send method that takes a group chat ID alongside the recipient;
        /// SendObject addresses a user login instead.
        /// </summary>
        void SendData(object pack, string recepientID, string groupChatID);
        void SendObject(object pack, string userLogin);
        void AutoAcceptInvitations(string username);
        void Connect();
        void Login();
        void Shutdown();
        void ShutdownSync(int timeoutms);
        bool CanProcess();
        void SendRosterRequest();
        void SendClientTimedOut();
        void SendStatusTimedOut();

        /// <summary>
        /// Each of these four sends takes a typed payload and a single recipient;
        /// SendContactRenaming sends the same RenameContactData type that ContactNameChanged
        /// delivers.
        /// </summary>
        void SendOfflineMessage(OfflineMessageData data, string recepientID);
        void SendOfflineMessageNotification(OfflineMessageNotificationData data, string recepientID);
        void SendMessageTimeout(MessageTimeoutData data, string recepientID);
        void SendContactRenaming(RenameContactData data, string recepientID);
    }

    /// <summary>
    /// These delegates are declared alongside the interface, but none of its events uses them,
    /// since the events are typed with EventHandler instead.
    /// </summary>
    public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
    public delegate void WaitingEventHandler(object sender, WaitingEventArgs e);
    public delegate void DataEventHandler<T>(object sender, DataEventArgs<T> e);
    public delegate void MessageEventHandler(object sender, MessageEventArgs e);
    public delegate void OperatorsInfoDataResolvedEventHandler(object sender, OperatorsInfoResolvedEventArgs e);
    public delegate void OperatorsStatusDataResolvedEventHandler(object sender, OperatorsStatusResolvedEventArgs e);
}
