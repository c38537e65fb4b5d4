 /*
  * Builds outgoing protocol data objects for the chat client: messages, roster, site and visitor
  * list requests, dialog commands, history queries, redirects, presence and rename. Each factory
  * checks its required arguments and throws an ArgumentNullException naming the parameter. It then
  * fills a new entity with Direction set to Outgoing, a Contact, a Sender and, for dialog
  * commands, the DialogId. Most entities get a fresh id from ComManager.NewEntityId(). Requests
  * for server-held lists (sites, visitors, open dialogs) are addressed to
  * AppManager.Instance.SystemContact rather than to a person.
  */
 using System;
 using System.Collections.Generic;
 using PeltaFen.OnlineConsultant.Communication;
 using PeltaFen.OnlineConsultant.Communication.Data;

 namespace PeltaFen.OnlineConsultant
 {
     internal static class CommandBuilder
     {
         /// <summary>
         /// Only dialog_id and contact are validated; text and sender may be null and are copied as
         /// given.
         /// </summary>
         public static MessageData OutgoingMessage(string dialog_id, ContactData contact, string text, ContactData sender, string id = null)
         {
             if (string.IsNullOrEmpty(dialog_id))
                 throw new ArgumentNullException("dialog_id");

             if (contact == null)
                 throw new ArgumentNullException("contact");

             // A caller-supplied id is kept, even an empty string; only null triggers a new one.
             // For example, id "m1" yields a message with id "m1", while id null yields
             // NewEntityId().
             return new MessageData(id != null ? id : ComManager.NewEntityId())
             {
                 Text = text,
                 Contact = contact,
                 Sender = sender,
                 DialogId = dialog_id,
                 Direction = DirectionType.Outgoing,
             };
         }

         /// <summary>
         /// Builds one SiteData per id, in the enumeration order. Duplicates are kept and an empty
         /// sequence gives an empty Sites list.
         /// </summary>
         public static VisitorListData VisitorListRequest(ContactData sender, IEnumerable<string> site_ids)
         {
             if (sender == null)
             {
                 throw new ArgumentNullException("sender");
             }

             if (site_ids == null)
             {
                 throw new ArgumentNullException("site_ids");
             }

             var site_list = new LinkedList<SiteData>();

             // The sequence is enumerated once, here, so a lazily evaluated sequence runs at build
             // time.
             foreach (var id in site_ids)
             {
                 site_list.AddLast(new SiteData() { Id = id });
             }

             return new VisitorListData(ComManager.NewEntityId())
             {
                 Contact = AppManager.Instance.SystemContact,
                 Sender = sender,
                 Direction = DirectionType.Outgoing,
                 Sites = site_list
             };
         }

         /// <summary>
         /// Carries no payload beyond the sender; the system contact is the addressee.
         /// </summary>
         public static SiteListData SiteListRequest(ContactData sender)
         {
             if (sender == null)
             {
                 throw new ArgumentNullException("sender");
             }

             return new SiteListData(ComManager.NewEntityId())
             {
                 Contact = AppManager.Instance.SystemContact,
                 Sender = sender,
                 Direction = DirectionType.Outgoing
             };
         }

         /// <summary>
         /// The same contact is used as both addressee and sender.
         /// </summary>
         public static PersonalData PersonalDataRequest(ContactData contact)
         {
             if (contact == null)
             {
                 throw new ArgumentNullException("contact");
             }

             return new PersonalData(ComManager.NewEntityId())
             {
                 Contact = contact,
                 Sender = contact,
                 Direction = DirectionType.Outgoing,
             };
         }

         /// <summary>
         /// Comment is optional and may be null.
         /// </summary>
         public static BlockContactNotificationData BlockContactCommand(ContactData contact, string comment, ContactData sender)
         {
             if (contact == null)
             {
                 throw new ArgumentNullException("contact");
             }
             if (sender == null)
             {
                 throw new ArgumentNullException("sender");
             }

             return new BlockContactNotificationData(ComManager.NewEntityId())
             {
                 Contact = contact,
                 Sender = sender,
                 Comment = comment,
                 Direction = DirectionType.Outgoing,
             };
         }

         /// <summary>
         /// The roster request is addressed to the sender itself, not to the system contact.
         /// </summary>
         public static ContactListData RosterRequest(ContactData sender)
         {
             if (sender == null)
             {
                 throw new ArgumentNullException("sender");
             }


             return new ContactListData(ComManager.NewEntityId())
             {
                 Contact = sender,
                 Sender = sender,
                 Direction = DirectionType.Outgoing,
             };
         }

         /// <summary>
         /// Requires a non-empty dialog id as well as both contacts; an empty string is rejected
         /// just like null.
         /// </summary>
         public static IgnoreDialogData IgnoreDialogRequest(string dialog_id, ContactData contact, ContactData sender)
         {
             if (string.IsNullOrEmpty(dialog_id))
                 throw new ArgumentNullException("dialog_id");

             if (contact == null)
                 throw new ArgumentNullException("contact");

             if (sender == null)
                 throw new ArgumentNullException("sender");

             return new IgnoreDialogData(ComManager.NewEntityId())
             {
                 Contact = contact,
                 Sender = sender,
                 DialogId = dialog_id,
                 Direction = DirectionType.Outgoing
             };
         }

         public static DialogsData OpenDialogsRequest(ContactData sender)
         {
             if (sender == null)
             {
                 throw new ArgumentNullException("sender");
             }

             return new DialogsData(ComManager.NewEntityId())
             {
                 Contact = AppManager.Instance.SystemContact,
                 Sender = sender,
                 Direction = DirectionType.Outgoing,
             };
         }

         /// <summary>
         /// Takes the same arguments and applies the same checks as EndDialogCommand and
         /// IgnoreDialogRequest; only the entity type differs.
         /// </summary>
         public static BeginDialogNotificationData BeginDialogCommand(string dialog_id, ContactData contact, ContactData sender)
         {
             if (string.IsNullOrEmpty(dialog_id))
                 throw new ArgumentNullException("dialog_id");

             if (contact == null)
                 throw new ArgumentNullException("contact");

             if (sender == null)
                 throw new ArgumentNullException("sender");

             return new BeginDialogNotificationData(ComManager.NewEntityId())
             {
                 Contact = contact,
                 Sender = sender,
                 DialogId = dialog_id,
                 Direction = DirectionType.Outgoing
             };
         }

         public static EndDialogNotificationData EndDialogCommand(string dialog_id, ContactData contact, ContactData sender)
         {
             if (string.IsNullOrEmpty(dialog_id))
                 throw new ArgumentNullException("dialog_id");

             if (contact == null)
                 throw new ArgumentNullException("contact");

             if (sender == null)
                 throw new ArgumentNullException("sender");

             return new EndDialogNotificationData(ComManager.NewEntityId())
             {
                 Contact = contact,
                 Sender = sender,
                 DialogId = dialog_id,
                 Direction = DirectionType.Outgoing
             };
         }

         /// <summary>
         /// State is a value type and is copied unchecked.
         /// </summary>
         public static ChatStateNotificationData ChangeChatStateCommand(string dialog_id, ContactData contact, ChatStateType state, ContactData sender)
         {
             if (string.IsNullOrEmpty(dialog_id))
                 throw new ArgumentNullException("dialog_id");

             if (contact == null)
                 throw new ArgumentNullException("contact");

             if (sender == null)
                 throw new ArgumentNullException("sender");

             return new ChatStateNotificationData(ComManager.NewEntityId())
             {
                 Contact = contact,
                 Sender = sender,
                 DialogId = dialog_id,
                 Direction = DirectionType.Outgoing,
                 State = state
             };
         }

         /// <summary>
         /// Only contact and sender are validated. dialog_id and contact_id may be null, and null
         /// begin or end values are passed through as open bounds.
         /// </summary>
         public static MessageHistoryInfoData MessageHistoryInfoRequest(ContactData contact, ContactData sender, string dialog_id, string contact_id, DateTime? begin = null, DateTime? end = null, DateTime? local_time = null)
         {
             if (contact == null)
             {
                 throw new ArgumentNullException("contact");
             }

             if (sender == null)
             {
                 throw new ArgumentNullException("sender");
             }

             var command = new MessageHistoryInfoData(ComManager.NewEntityId())
             {
                 Contact = contact,
                 Sender = sender,
                 DialogId = dialog_id,
                 ContactId = contact_id,
                 Begin = begin,
                 End = end,
                 LocalTime = local_time.HasValue ? local_time.Value : DateTime.Now,
                 Direction = DirectionType.Outgoing
             };

             return command;
         }

         /// <summary>
         /// Paged variant of the history info request. start and count are copied without range
         /// checks, and local_time defaults to DateTime.Now in the same way.
         /// </summary>
         public static MessageHistoryData MessageHistoryRequest(ContactData contact, ContactData sender, string dialog_id, string contact_id,
             int start, int count, DateTime? begin = null, DateTime? end = null, DateTime? local_time = null)
         {
             if (contact == null)
             {
                 throw new ArgumentNullException("contact");
             }

             if (sender == null)
             {
                 throw new ArgumentNullException("sender");
             }

             var command = new MessageHistoryData(ComManager.NewEntityId())
                 {
                     Contact = contact,
                     Sender = sender,
                     DialogId = dialog_id,
                     ContactId = contact_id,
                     Begin = begin,
                     End = end,
                     Direction = DirectionType.Outgoing,
                     Start = start,
                     Count = count,
                     LocalTime = local_time.HasValue ? local_time.Value : DateTime.Now,
                 };

             return command;
         }

         /// <summary>
         /// This overload redirects a dialog to a ClientData target. Sender is copied without a
         /// null check.
         /// </summary>
         public static RedirectDialogData RedirectDialogRequest(string dialog_id, ContactData contact, ClientData client, string comment, ContactData sender)
         {
             if (string.IsNullOrEmpty(dialog_id))
                 throw new ArgumentNullException("dialog_id");

             if (contact == null)
                 throw new ArgumentNullException("contact");

             if (client == null)
                 throw new ArgumentNullException("client");

             return new RedirectDialogData(ComManager.NewEntityId())
             {
                 Client = client,
                 Contact = contact,
                 Sender = sender,
                 Direction = DirectionType.Outgoing,
                 DialogId = dialog_id,
                 Comment = comment,
             };
         }

         /// <summary>
         /// This overload redirects between two contacts: from_contact becomes the addressee and
         /// to_contact the DependentContact.
         /// </summary>
         public static RedirectDialogNotificationData RedirectDialogRequest(string dialog_id, ContactData from_contact, ContactData to_contact, string comment, ContactData sender)
         {
             if (string.IsNullOrEmpty(dialog_id))
                 throw new ArgumentNullException("dialog_id");

             if (from_contact == null)
                 throw new ArgumentNullException("from_contact");

             if (to_contact == null)
                 throw new ArgumentNullException("to_contact");

             return new RedirectDialogNotificationData(ComManager.NewEntityId())
             {
                 Contact = from_contact,
                 Sender = sender,
                 DialogId = dialog_id,
                 Direction = DirectionType.Outgoing,
                 DependentContact = to_contact,
                 Comment = comment,
             };
         }

         /// <summary>
         /// The roles are reversed compared with the redirect notification. Here to_contact is the
         /// addressee and from_contact the DependentContact; for example, cancelling a redirect
         /// from A to B is sent to B with A as dependent.
         /// </summary>
         public static CancelRedirectDialogNotificationData CancelRedirectDialogCommand(string dialog_id, ContactData from_contact, ContactData to_contact, ContactData sender)
         {
             if (string.IsNullOrEmpty(dialog_id))
                 throw new ArgumentNullException("dialog_id");

             if (from_contact == null)
                 throw new ArgumentNullException("from_contact");

             if (to_contact == null)
                 throw new ArgumentNullException("to_contact");

             return new CancelRedirectDialogNotificationData(ComManager.NewEntityId())
             {
                 Contact = to_contact,
                 Sender = sender,
                 DialogId = dialog_id,
                 DependentContact = from_contact,
                 Direction = DirectionType.Outgoing,
             };
         }

         /// <summary>
         /// Performs no argument checks; the contact is both addressee and sender of its own
         /// presence change.
         /// </summary>
         public static PresenceData UpdatePresenceCommand(ContactPresenceType state, ContactData contact)
         {
             return new PresenceData(ComManager.NewEntityId())
             {
                 Contact = contact,
                 Sender = contact,
                 Direction = DirectionType.Outgoing,
                 State = state,
             };
         }

         /// <summary>
         /// Unlike the other factories, the entity is built with its parameterless constructor
         /// rather than an id from ComManager.NewEntityId().
         /// </summary>
         public static RenameContactData UpdateContactCommand(string id, string name, ContactData sender)
         {
             if (sender == null)
             {
                 throw new ArgumentException("sender");
             }

             // The renamed contact is identified by a new ContactData built from id, and the new
             // name travels in ContactName.
             return new RenameContactData()
             {
                 Contact = new ContactData(id),
                 Sender = sender,
                 Direction = DirectionType.Outgoing,
                 ContactName = name
             };
         }
     }
 }
