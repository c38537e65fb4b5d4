/*
 * Replaces the contact and sender references of an entity with the application's own contact
 * objects. The authorized operator is matched by id first, then ContactsManager is asked to bind
 * each reference. If that fails and the caller allows it, a new contact is added and assigned.
 */
using System.Collections.Generic;
using System.Linq;

namespace PeltaFen.OnlineConsultant
{
	internal static class DataBinder
	{
		private static AppManager _appManager;
		private static ContactsManager _contactsManager;

		/// <summary>
		/// Reads both singleton instances once, on first use of the class; instances replaced after
		/// that are not seen here.
		/// </summary>
		static DataBinder()
		{
			_appManager = AppManager.Instance;
			_contactsManager = ContactsManager.Instance;
		}

		/// <summary>
		/// Contact and Sender are resolved independently, so one entity may bind one, both or
		/// neither.
		/// </summary>
		public static void BindToContact( global::PeltaFen.OnlineConsultant.Communication.Data.EntityData entity, bool create_new_contact = false )
		{
			global::PeltaFen.OnlineConsultant.Data.ContactData authorized_contact = _appManager.AuthorizedContact;
			bool contact_success = false, sender_success = false;
			if( authorized_contact != null )
			{
				if( entity.Contact != null && authorized_contact.Id == entity.Contact.Id )
				{
					entity.Contact = authorized_contact;
					contact_success = true;
				}
				if( entity.Sender != null && authorized_contact.Id == entity.Sender.Id )
				{
					entity.Sender = authorized_contact;
					sender_success = true;
				}
			}
			if( !contact_success )
				contact_success = _contactsManager.BindContact( entity );
			if( !contact_success && create_new_contact )
			{
				// The new contact copies the entity's id and name and joins every group in the
				// OperatorGroups setting; with both references unbound, one call can add two
				// contacts.
				global::PeltaFen.OnlineConsultant.Data.ContactData contact = _contactsManager.AddContact( new global::PeltaFen.OnlineConsultant.Communication.Data.ContactListItemData( entity.Contact.Id )
					{
						Name = entity.Contact.Name,
						Groups = new List<string>( Properties.Settings.Default.OperatorGroups.Cast<string>() )
					} );
				entity.Contact = contact;
				contact_success = true;
			}

			if( !sender_success )
				sender_success = _contactsManager.BindSender( entity );
			if( !sender_success && create_new_contact )
			{
				global::PeltaFen.OnlineConsultant.Data.ContactData contact = _contactsManager.AddContact( new global::PeltaFen.OnlineConsultant.Communication.Data.ContactListItemData( entity.Sender.Id )
					{
						Name = entity.Sender.Name,
						Groups = new List<string>( Properties.Settings.Default.OperatorGroups.Cast<string>() )
					} );
				entity.Sender = contact;
				sender_success = true;
			}
		}
	}
}
