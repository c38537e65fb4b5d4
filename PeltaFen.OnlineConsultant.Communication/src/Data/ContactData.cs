using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common;
using PelsaVo.Shared;

namespace PeltaFen.OnlineConsultant.Communication.Data
{
    /// <summary>
    /// Контакт.
    /// </summary>
    [DataContract]
    public class ContactData : NotifyingData, ICloneable
    {
        private string _Id;
        private string _Name;

        /// <summary>
        /// Создает новый объект класса <see cref="ContactData"/>.
        /// </summary>
        /// <param name="id">Идентификатор данных.</param>
        /// <exception cref="ArgumentNullException">Значение <paramref name="id"/> равно null или является пустой строкой.</exception>
        public ContactData(string id)
        {
            // A contact must always have a non-empty identifier. Equality and hashing by
            // identifier depend on this.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException();
            }
            _Id = id;
        }

        /// <summary>
        /// Only the name is copied. The identifier stays as it is, so the copy keeps its own
        /// identity. The assignment goes through the property, so change events are raised when the
        /// name differs.
        /// </summary>
        public virtual void Copy(ContactData other)
        {
            if(other == null)
            {
                throw new ArgumentNullException();
            }
            Name = other.Name;
        }

        /// <summary>
        /// Уникальный идентифакатор контакта.
        /// </summary>
        [DataMember]
        public string Id
        {
            get { return _Id; }
            // The private setter lets serialization assign the identifier while keeping the
            // non-empty rule.
            private set
            {
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException();
                }
                _Id = value;
            }
        }

        /// <summary>
        /// Имя контакта.
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set
            {
                if (value == _Name)
                {
                    return;
                }
                RaisePropertyChangingEvent("Name");
                _Name = value;
                RaisePropertyChangedEvent("Name");
            }
        }

        public override string ToString()
        {
            // Returns the contact's JSON form, so logs and debug views show its data rather than
            // the type name.
            return SafeJsonSerializer.Serialize(this);
        }

        #region ICloneable Members

        /// <summary>
        /// A shallow copy; derived classes copy their own mutable members.
        /// </summary>
        public virtual object Clone()
        {
            var newInstance = (ContactData)MemberwiseClone();
            return newInstance;
        }
        #endregion

        /// <summary>
        /// Класс, сравнивающий два объекта <see cref="ContactData"/> по идентификатору.
        /// </summary>
        public class ComparerById : IEqualityComparer<ContactData>
        {
            private static ComparerById _Instance;
            /// <summary>
            /// Creates a single shared instance once, when the type is first used.
            /// </summary>
            static ComparerById()
            {
                _Instance = new ComparerById();
            }

            public static ComparerById Instance
            {
                get { return _Instance; }
            }

            /// <summary>
            /// Истина, если контакты равны, иначе ложь.
            /// </summary>
            /// <param name="x">Один контакт для сравнения.</param>
            /// <param name="y">Другой контакт для сравнения.</param>
            public bool Equals(ContactData x, ContactData y)
            {
                // Two nulls count as equal, and a null never equals a non-null. After these checks
                // both contacts are non-null.
                if (x == null && y == null)
                {
                    return true;
                }
                if (x == null && y != null || x != null && y == null)
                {
                    return false;
                }
                // Only the identifiers are compared, so two contacts with the same identifier but
                // different names are equal.
                return x._Id == y._Id;
            }

            /// <summary>
            /// Возвращает хеш-значение для идентификатора контакта.
            /// </summary>
            /// <param name="obj">Объект <see cref="ContactData"/>.</param>
            /// <exception cref="ArgumentNullException">Значение параметра <paramref name="obj"/> равно null.</exception>
            public int GetHashCode(ContactData obj)
            {
                // Unlike Equals, hashing rejects null, so a null contact cannot be stored in a
                // hash set that uses this comparer.
                if (obj == null)
                {
                    throw new ArgumentNullException();
                }
                return obj._Id.GetHashCode();
            }
        }
    }
}
