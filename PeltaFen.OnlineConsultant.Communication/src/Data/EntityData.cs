/*
 * Defines the data objects exchanged by the communication client: an abstract EntityData base
 * carrying identity, contacts, direction, creation time, dialog id and an optional error, and a
 * tree of subclasses for system requests, message-history queries, notifications, and text
 * messages. Every settable property follows one pattern: compare with the stored value, raise the
 * changing event, assign, then raise the changed event, so bound views see each real change
 * exactly once. Notification subclasses stamp a fixed Event string in each constructor, and
 * DataFactory maps that same string back to a type. DataMember attributes mark the serialized
 * members, and StringEnumConverter makes Json.NET write enums by name rather than by number.
 */
using System;
using System.Runtime.Serialization;
using PelsaVo.Shared;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using Evrolor.OnlineConsultant.Common;

namespace PeltaFen.OnlineConsultant.Communication.Data
{
    [DataContract]
    public abstract class EntityData : NotifyingData, ICloneable
    {
        /// <summary>
        /// The constructors chain down to the three-argument form: no arguments gives a null Id,
        /// and omitting the time stamps Created with the local DateTime.Now at construction.
        /// </summary>
        public EntityData()
            : this(null)
        {

        }

        public EntityData(String id)
            : this(id, DateTime.Now)
        {

        }

        public EntityData(String id, DateTime created)
        {
            Id = id;
            _Created = created;
        }

        /// <summary>
        /// Copies every data property except Id, which keeps its own value because its setter is
        /// private. Assignments go through the public setters, so change events fire for each value
        /// that differs. The error is cloned rather than shared; when other has no error, this
        /// entity's existing Error is left as it is.
        /// </summary>
        public virtual void Copy(EntityData other)
        {
            if (other == null)
                throw new ArgumentNullException();

            Contact = other.Contact;
            Sender = other.Sender;
            Direction = other.Direction;
            Created = other.Created;
            DialogId = other.DialogId;
            if (other.Error != null)
                Error = (ErrorData)other.Error.Clone();
        }

        #region EntityData Properties

        [DataMember]
        public string Id
		{
			get
			{
				return this._Id;
			}
			private set
			{
				this._Id = value;
			}
		}
        [DataMember]
        public ContactData Contact 
		{
			get 
			{
				return this._Contact; 
			}
			// Reference comparison: assigning the same ContactData instance raises no events,
			// while an equal but distinct instance does.
			set
			{
				if (value == this._Contact)
					 return;
							
				RaisePropertyChangingEvent("Contact");
						
					this._Contact = value; 
						
				RaisePropertyChangedEvent("Contact");
			}
		}
        [DataMember]
        public ContactData Sender 
		{
			get 
			{
				return this._Sender; 
			}
			set
			{
				if (value == this._Sender)
					 return;
							
				RaisePropertyChangingEvent("Sender");
						
					this._Sender = value; 
						
				RaisePropertyChangedEvent("Sender");
			}
		}
        [DataMember]
        [JsonConverter(typeof(StringEnumConverter))]
        public DirectionType Direction 
		{
			get 
			{
				return this._Direction; 
			}
			set
			{
				if (value == this._Direction)
					 return;
							
				RaisePropertyChangingEvent("Direction");
						
					this._Direction = value; 
						
				RaisePropertyChangedEvent("Direction");
			}
		}
        [DataMember]
        public DateTime Created 
		{
			get 
			{
				return this._Created; 
			}
			set
			{
				// DateTime equality compares ticks only, so a value that differs just in Kind
				// counts as unchanged and raises no events.
				if (value == this._Created)
					 return;
							
				RaisePropertyChangingEvent("Created");
						
					this._Created = value; 
						
				RaisePropertyChangedEvent("Created");
			}
		}

        /// <summary>
        /// Built on demand from the error's Condition and Text; a condition printing as C with text
        /// T gives "C:T", an empty or null Text gives just "C", and no error gives null.
        /// </summary>
        public string ErrorMsg
        {
            get 
            {
                if (_Error != null)
                {
                    var sb = new System.Text.StringBuilder();

                    sb.Append(_Error.Condition.ToString());

                    if (!String.IsNullOrEmpty(_Error.Text))
                    {
                        sb.Append(":");
                        sb.Append(_Error.Text);
                    }

                    return sb.ToString();
                }

                return null;
            }
        }

        [DataMember]
        public string DialogId 
		{
			get 
			{
				return this._DialogId; 
			}
			set
			{
				if (value == this._DialogId)
					 return;
							
				RaisePropertyChangingEvent("DialogId");
						
					this._DialogId = value; 
						
				RaisePropertyChangedEvent("DialogId");
			}
		}
        [DataMember]
        public ErrorData Error 
		{
			get 
			{
				return this._Error; 
			}
			set
			{
				if (value == this._Error)
					 return;
							
				// ErrorMsg is computed from Error, so its changing and changed notifications are
				// raised here together with Error's own.
				RaisePropertyChangingEvent("Error");
				RaisePropertyChangingEvent("ErrorMsg");
						
					this._Error = value; 
						
				RaisePropertyChangedEvent("Error");
                RaisePropertyChangedEvent("ErrorMsg");
			}
		}

        /// <summary>
        /// Not a DataMember, so it is derived again after deserialization rather than stored.
        /// </summary>
        public bool HasError { get { return (Error != null); } }
        #endregion EntityData Properties

        #region Fields

        String _Id;
        ContactData _Contact;
        ContactData _Sender;
        DirectionType _Direction;
        DateTime _Created;
        String _DialogId;
        ErrorData _Error;

        #endregion Fields

        #region methods

        /// <summary>
        /// The JSON form is also the debugging text of every entity.
        /// </summary>
        public override string ToString()
        {
            return SafeJsonSerializer.Serialize(this);
        }

        public virtual object Clone()
        {
            // MemberwiseClone is shallow: Contact, Sender and the subclass reference fields stay
            // shared with the original, and only Error is replaced with its own clone. The copy
            // goes through the setter, so the clone raises Error and ErrorMsg notifications.
            var cloned = (EntityData)MemberwiseClone();

            if (_Error != null)
                cloned.Error = (ErrorData)Error.Clone();

            return cloned;
        }

        #endregion methods
    }

    #region common

    [DataContract]
    public abstract class CommonData : EntityData
    {
        public CommonData()
            :base()
        {

        }

        public CommonData(String id)
            : base(id)
        {

        }

        public CommonData(String id, DateTime created)
            :base(id, created)
        {

        }
    }

    #endregion common

    #region system

    [DataContract]
    public abstract class SystemData : CommonData
    {
        public SystemData()
        {

        }

        public SystemData(String id)
            : base(id)
        {

        }

        public SystemData(String id, DateTime created)
            : base(id, created)
        {

        }
    }

    [DataContract]
    public abstract class SystemRequestData : SystemData
    {
        /// <summary>
        /// Default constructors here and in the classes below call the base parameterless
        /// constructor implicitly, which ends with a null Id and Created set to now.
        /// </summary>
        public SystemRequestData()
        {

        }

        public SystemRequestData(String id)
            : base(id)
        {

        }

        public SystemRequestData(String id, DateTime created)
            : base(id, created)
        {

        }

        /// <summary>
        /// Starts as Unknown until a result is assigned.
        /// </summary>
        CommandResultType _Result = CommandResultType.Unknown;

        [JsonConverter(typeof(StringEnumConverter))]
        [DataMember]
        public CommandResultType Result
		{
			get
			{
				return this._Result;
			}
			set
			{
				if (value == this._Result)
					return;

				RaisePropertyChangingEvent("Result");

					this._Result = value; 

				RaisePropertyChangedEvent("Result");
			}
		}
    }

    [DataContract]
    public abstract class BaseMessageHistoryData : SystemRequestData
    {
        String _ContactId;
        DateTime? _Begin;
        DateTime? _End;
        DateTime? _LocalTime;

        public BaseMessageHistoryData()
        {

        }

        /// <summary>
        /// Passing DateTime.Now explicitly gives the same result as the base single-argument
        /// constructor.
        /// </summary>
        public BaseMessageHistoryData(String id)
            : base(id, DateTime.Now)
        {
            
        }

        public BaseMessageHistoryData(String id, DateTime created)
            : base(id, created)
        {
            
        }

        [DataMember]
        public DateTime? Begin
        {
            get
            {
                return this._Begin;
            }
            set
            {
                if (value == this._Begin)
                    return;

                RaisePropertyChangingEvent("Begin");

                this._Begin = value;

                RaisePropertyChangedEvent("Begin");
            }
        }

        [DataMember]
        public DateTime? End
        {
            get
            {
                return this._End;
            }
            set
            {
                if (value == this._End)
                    return;

                RaisePropertyChangingEvent("End");

                this._End = value;

                RaisePropertyChangedEvent("End");
            }
        }

        [DataMember]
        public string ContactId
        {
            get
            {
                return this._ContactId;
            }
            // Unlike most setters, ContactId and LocalTime have no equality check, so every
            // assignment raises both events even when the value is unchanged.
            set
            {
                RaisePropertyChangingEvent("ContactId");

                this._ContactId = value;

                RaisePropertyChangedEvent("ContactId");
            }
        }

        [DataMember]
        public DateTime? LocalTime 
		{
			get 
			{
				return this._LocalTime; 
			}
			set
			{
				RaisePropertyChangingEvent("LocalTime");
						
					this._LocalTime = value; 
						
				RaisePropertyChangedEvent("LocalTime");
			}
		}
    }

    #endregion system

    #region notification

    [DataContract]
    public abstract class NotificationData : EntityData
    {
        public NotificationData()
        {
            Event = null;
        }

        public NotificationData(String id)
            : base(id)
        {
            Event = null;
        }

        public NotificationData(String id, DateTime created)
            :base(id, created)
        {
            Event = null;
        }

        /// <summary>
        /// Serialized tag naming the notification kind; it is null unless a subclass constructor
        /// sets it, and the setter is protected so only the class tree can change it.
        /// </summary>
        [DataMember]
        protected internal String Event { get; protected set; }
    }

    [DataContract]
    public class BeginDialogNotificationData : NotificationData
    {
        public BeginDialogNotificationData()
            : base()
        {
            // Each constructor repeats the assignment because the base constructors reset Event to
            // null first; the string must match the one DataFactory checks for.
            Event = "begin_dialog";
        }

        public BeginDialogNotificationData(String id)
            : base(id)
        {
            Event = "begin_dialog";
        }

        public BeginDialogNotificationData(String id, DateTime created)
            : base(id, created)
        {
            Event = "begin_dialog";
        }
    }

    [DataContract]
    public class EndDialogNotificationData : NotificationData
    {
        public EndDialogNotificationData()
        {
            Event = "end_dialog";
        }

        public EndDialogNotificationData(String id)
            : base(id)
        {
            Event = "end_dialog";
        }

        public EndDialogNotificationData(String id, DateTime created)
            :base(id, created)
        {
            Event = "end_dialog";
        }
    }

    [DataContract]
    public abstract class EnhancedNotificationData : NotificationData
    {
        public EnhancedNotificationData()
        {
            
        }

        public EnhancedNotificationData(String id)
            : base(id)
        {

        }

        public EnhancedNotificationData(String id, DateTime created)
            : base(id, created)
        {

        }

        /// <summary>
        /// Notifications that carry free text, such as a block, get the Comment field from this
        /// layer.
        /// </summary>
        String _Comment;

        [DataMember]
        public string Comment
		{
			get
			{
				return this._Comment;
			}
			set
			{
				if (value == this._Comment)
					return;

				RaisePropertyChangingEvent("Comment");

					this._Comment = value; 

				RaisePropertyChangedEvent("Comment");
			}
		}
    }

    [DataContract]
    public class BlockContactNotificationData : EnhancedNotificationData
    {
        public BlockContactNotificationData()
        {
            Event = "block";
        }

        public BlockContactNotificationData(String id)
            : base(id)
        {
            Event = "block";
        }

        public BlockContactNotificationData(String id, DateTime created)
            : base(id, created)
        {
            Event = "block";
        }
    }

    [DataContract]
    public abstract class ContactNotificationData : EnhancedNotificationData
    {
        public ContactNotificationData()
        {
            
        }

        public ContactNotificationData(String id)
            : base(id)
        {

        }

        public ContactNotificationData(String id, DateTime created)
            : base(id, created)
        {

        }

        /// <summary>
        /// A second contact tied to the notification, in addition to Contact and Sender on the
        /// base.
        /// </summary>
        ContactData _DependentContact;

        [DataMember]
        public ContactData DependentContact
		{
			get
			{
				return this._DependentContact;
			}
			set
			{
				if (value == this._DependentContact)
					return;

				RaisePropertyChangingEvent("DependentContact");

					this._DependentContact = value; 

				RaisePropertyChangedEvent("DependentContact");
			}
		}
    }

    [DataContract]
    public class RedirectDialogNotificationData : ContactNotificationData
    {
        public RedirectDialogNotificationData()
            : base()
        {
            Event = "redirect";
        }

        public RedirectDialogNotificationData(String id)
            : base(id)
        {
            Event = "redirect";
        }

        public RedirectDialogNotificationData(String id, DateTime created)
            : base(id, created)
        {
            Event = "redirect";
        }
    }

    [DataContract]
    public class CancelRedirectDialogNotificationData : ContactNotificationData
    {
        public CancelRedirectDialogNotificationData()
            : base()
        {
            Event = "cancel_redirect";
        }

        public CancelRedirectDialogNotificationData(String id)
            : base(id)
        {
            Event = "cancel_redirect";
        }

        public CancelRedirectDialogNotificationData(String id, DateTime created)
            : base(id, created)
        {
            Event = "cancel_redirect";
        }
    }

    [DataContract]
    public class ChatStateNotificationData : NotificationData
    {
        public ChatStateNotificationData()
            : base()
        {
            // Chat-state updates carry no Event tag; they are told apart by their type and State
            // instead.
            Event = null;
        }

        public ChatStateNotificationData(String id)
            : base(id)
        {
            Event = null;
        }

        public ChatStateNotificationData(String id, DateTime created)
            : base(id, created)
        {
            Event = null;
        }

        /// <summary>
        /// Starts as Gone until a state is assigned.
        /// </summary>
        ChatStateType _State = ChatStateType.Gone;

        [JsonConverter(typeof(StringEnumConverter))]
        [DataMember]
        public ChatStateType State
		{
			get
			{
				return this._State;
			}
			set
			{
				if (value == this._State)
					return;

				RaisePropertyChangingEvent("State");

					this._State = value; 

				RaisePropertyChangedEvent("State");
			}
		}
    }

    #endregion notification

    #region message

    [DataContract]
    public class MessageData : EntityData
    {
        public MessageData()
            : base()
        {

        }

        public MessageData(String id)
            : base(id)
        {

        }

        public MessageData(String id, DateTime created)
            : base(id, created)
        {

        }

        String _Text;
        String _Subject;

        [DataMember]
        public string Text
		{
			get
			{
				return this._Text;
			}
			set
			{
				if (value == this._Text)
					return;

				RaisePropertyChangingEvent("Text");

					this._Text = value; 

				RaisePropertyChangedEvent("Text");
			}
		}

        [DataMember]
        public string Subject
		{
			get
			{
				return this._Subject;
			}
			set
			{
				if (value == this._Subject)
					return;

				RaisePropertyChangingEvent("Subject");

					this._Subject = value; 

				RaisePropertyChangedEvent("Subject");
			}
		}

        /// <summary>
        /// Shared fields are always copied by the base; Subject and Text are copied only when other
        /// is also a MessageData, so copying from a notification leaves them unchanged.
        /// </summary>
        public override void Copy(EntityData other)
        {
            base.Copy(other);

            if (!(other is MessageData))
                return;

            MessageData data = ((MessageData)other);

            Subject = data.Subject;
            Text = data.Text;
        }

        public override object Clone()
        {
            // Adds nothing to the base clone: Text and Subject are immutable strings, so sharing
            // them is harmless.
            var cloned = (MessageData)base.Clone();
                        
            return cloned;
        }
    }

    [DataContract]
    public class ClientData : MessageData
    {
        public ClientData()
            : base()
        {

        }

        public ClientData(String id)
            : base(id)
        {

        }

        public ClientData(String id, DateTime created)
            : base(id, created)
        {

        }

        ClientInfo _Info;

        [DataMember]
        public ClientInfo Info
		{
			get
			{
				return this._Info;
			}
			set
			{
				if (value == this._Info)
					 return;
							
				RaisePropertyChangingEvent("Info");
						
					this._Info = value; 
						
				RaisePropertyChangedEvent("Info");
			}
		}

        public override object Clone()
        {
            var cloned = (ClientData)base.Clone();

            // Info is cloned and written to the field directly, so unlike Error in the base clone,
            // no change events are raised on the clone.
            if (_Info != null)
                cloned._Info = (ClientInfo)_Info.Clone();

            return cloned;
        }
    }

    #endregion message
}
