using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PelsaVo.Shared;

namespace PeltaFen.OnlineConsultant.Communication.Data
{
    /// <summary>
    /// Список контактов, доступных оператору.
    /// </summary>
    [DataContract]
    public class ContactListData : CommandData
    {
        private IEnumerable<ContactListItemData> _Items;

        /// <summary>
        /// Создает новый объект класса <see cref="ContactListData"/>.
        /// </summary>
        public ContactListData()
        {
        }

        /// <summary>
        /// Создает новый объект класса <see cref="ContactListData"/>.
        /// </summary>
        /// <param name="id">Идентификатор данных.</param>
        public ContactListData(string id)
            : base(id, DateTime.Now)
        {
        }

        /// <summary>
        /// Создает новый объект класса <see cref="ContactListData"/>.
        /// </summary>
        /// <param name="id">Идентификатор данных.</param>
        /// <param name="created">Дата создания данных.</param>
        public ContactListData(string id, DateTime created)
            : base(id, created)
        {
        }

        /// <summary>
        /// Список контактов.
        /// </summary>
        [DataMember]
        public IEnumerable<ContactListItemData> Items
        {
            get { return _Items; }
            set
            {
                // A change is detected only when a different collection reference is assigned.
                // Changing the items inside the same collection raises no events.
                if (value == _Items)
                {
                    return;
                }
                RaisePropertyChangingEvent("Items");
                _Items = value;
                RaisePropertyChangedEvent("Items");
            }
        }
    }
}
