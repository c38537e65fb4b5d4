/*
 * Base entity for every kind of contact; its ContactId holds a different kind of value depending
 * on the role described in its own comment. Construction leaves all navigation collections empty
 * rather than null. CopyProperties transfers only the display name and leaves the target's
 * identity, ContactId and relationships untouched. Visitor extends that copy with its own fields.
 */
using System;
using System.Collections.Generic;

namespace PeltaFen.OnlineConsultant.Db.Model
{
    /// <summary>
    /// Контакт
    /// </summary>
    public class Contact
    {
        #region ctor

        /// <summary>
        /// Инициализирует экземпляр объекта
        /// </summary>
        public Contact()
        {
            // All five collections start empty, so items can be added to a new contact straight
            // away without null checks.
            Contacts = new HashSet<Contact>();
            Groups = new HashSet<Group>();
            Dialogs = new HashSet<Dialog>();
            DialogItems = new HashSet<DialogData>();
            RedirectDialogs = new HashSet<RedirectDialog>();
        }
        #endregion

        /// <summary>
        /// Идентификатор
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Полное имя (Фамилия, Имя, Отчество)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Посетитель - Идентификатор контакта
        /// Оператор - Пароль
        /// Группа - Идентификатор владельца группы
        /// </summary>
        public string ContactId { get; set; }

        #region Navigation Properties

        /// <summary>
        /// Объекты от которых зависит
        /// </summary>
        public virtual ICollection<Contact> Contacts { get; set; }
        
        /// <summary>
        /// Владелец
        /// </summary>
        public virtual Contact Owner { get; set; }
        
        /// <summary>
        /// Группы
        /// </summary>
        public virtual ICollection<Group> Groups { get; set; }

        /// <summary>
        /// Владелец (диалог создал)
        /// </summary>
        public virtual ICollection<Dialog> Dialogs { get; set; }

        /// <summary>
        /// Клиент (переадресовал)
        /// </summary>
        public virtual ICollection<DialogData> DialogItems { get; set; }
        
        /// <summary>
        /// Переадресации
        /// </summary>
        public virtual ICollection<RedirectDialog> RedirectDialogs { get; set; }
        #endregion

        /// <summary>
        /// Копирует свойства указанного объекта в текущий объект
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="source"/> равна null</exception>
        public virtual void CopyProperties(Contact source)
        {
            // A null source throws before any field is changed, so the target is never left half
            // updated.
            if (source == null)
                throw new ArgumentNullException();

            // Only Name is copied; Id, ContactId, Owner and the collections keep their current
            // values.
            Name = source.Name;
        }
    }
}
