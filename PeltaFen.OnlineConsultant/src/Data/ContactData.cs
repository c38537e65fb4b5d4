/*
 * The program's own contact: a roster item (id, name, groups) that also carries the contact's
 * current presence. It starts as Unknown, since the enum's zero value is Away. Presence raises
 * change events, which DialogData and the contact lists listen to.
 */
using System;
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Data
{
    public class ContactData : ContactListItemData
    {
        private ContactPresenceType _Presence = ContactPresenceType.Unknown;

        public ContactData(string id)
            : base(id)
        {
        }

        /// <summary>
        /// Takes the id, name and groups of a roster item.
        /// </summary>
        public ContactData(ContactListItemData source)
            : base(source.Id)
        {
            Copy(source);
        }

        public override void Copy(Communication.Data.ContactData other)
        {
            base.Copy(other);
            var contact = other as ContactData;
            if (contact != null)
            {
                Presence = contact.Presence;
            }
        }

        public ContactPresenceType Presence
        {
            get { return _Presence; }
            set
            {
                if (value == _Presence)
                {
                    return;
                }
                RaisePropertyChangingEvent("Presence");
                _Presence = value;
                RaisePropertyChangedEvent("Presence");
            }
        }
    }
}
