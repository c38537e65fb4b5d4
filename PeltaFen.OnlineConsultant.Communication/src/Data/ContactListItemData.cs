/*
 * Adds a list of group names to a contact, with change events on the list reference and a check
 * for whether any groups exist. Copy and Clone carry the groups across. Copy shares the source's
 * list object, while Clone gives the new item its own list with the same names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PelsaVo.Shared;

namespace PeltaFen.OnlineConsultant.Communication.Data
{
    /// <summary>
    /// Контакт из списка контактов.
    /// </summary>
    [DataContract]
    public class ContactListItemData : ContactData
    {
        private IList<string> _Groups;

        /// <summary>
        /// Создает новый объект класса <see cref="ContactListItemData"/>.
        /// </summary>
        /// <param name="id">Идентификатор контакта.</param>
        public ContactListItemData(string id)
            :base(id)
        {
            _Groups = null;
        }

        public override void Copy(ContactData other)
        {
            base.Copy(other);
            var contactListItemData = other as ContactListItemData;
            if(contactListItemData == null)
            {
                return;
            }
            // This goes through the setter, so events fire only when the reference differs. The
            // list object is shared afterwards, so adding a group through either item shows in
            // both.
            Groups = contactListItemData.Groups;
        }

        /// <summary>
        /// Группы контакта.
        /// </summary>
        [DataMember]
        public IList<string> Groups
        {
            get { return _Groups; }
            set
            {
                // This compares references, not contents. Assigning a new list holding the same
                // names still raises both events.
                if (value == _Groups)
                {
                    return;
                }
                RaisePropertyChangingEvent("Groups");
                _Groups = value;
                RaisePropertyChangedEvent("Groups");
            }
        }

        /// <summary>
        /// Истина, если контакт имеет группы, иначе ложь
        /// </summary>
        public bool HasGroups
        {
            // Null and an empty list both count as no groups.
            get { return _Groups != null && _Groups.Count != 0; }
        }

        #region ICloneable Members

        public override object Clone()
        {
            var newInstance = (ContactListItemData)base.Clone();
            if (_Groups != null)
            {
                // base.Clone alone would leave both items sharing one list. Copying the names into
                // a new List keeps later edits on the clone out of this instance. A null list
                // stays null.
                newInstance._Groups = new List<string>(_Groups);
            }
            return newInstance;
        }
        #endregion

    }
}
