/*
 * Holds a reporting user's name, e-mail, phone and a dictionary of extra values, and compares two
 * users by value. Both constructors call Clear, so every instance starts with null strings and its
 * own empty Others dictionary. The static constructor builds one such instance, and Empty returns
 * that same object on every call, so all callers share it.
 */
using System;
using System.Collections.Generic;

namespace PeltaFen.ErrorReporter
{
    /// <summary>
    /// Пользователь
    /// </summary>
    public class UserInfo : IEquatable<UserInfo>
    {
        /// <summary>
        /// Set once by the static constructor; it is the instance Empty hands out.
        /// </summary>
        private static UserInfo _Empty;

        /// <summary>
        /// Создает новый экземпляр.
        /// </summary>
        public UserInfo()
        {
            Clear();
        }

        /// <summary>
        /// Создает новый экземпляр с указанием имени.
        /// </summary>
        public UserInfo(string name)
        {
            Clear();

            Name = name;
        }
        
        static UserInfo()
        {
            _Empty = new UserInfo();
        }

        ///<summary>
        /// Приводит данные пользователя в пустое состояние.
        ///</summary>
        private void Clear()
        {
            Name = null;

            Email = null;

            Phone = null;

            // A new dictionary for each instance, so Others is not null after construction unless
            // a caller later sets it to null.
            Others = new Dictionary<string, string>();
        }

        /// <summary>
        /// Возвращает пустой экземпляр пользователя.
        /// </summary>
        public static UserInfo Empty
        {
            get
            {
                return _Empty;
            }
        }

        /// <summary>
        /// Возвращает или задает имя пользователя.
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Возвращает или задает электронную почту пользователя.
        /// </summary>
        public string Email { get; set; }
        
        /// <summary>
        /// Возвращает или задает телефон пользователя.
        /// </summary>
        public string Phone { get; set; }
        
        /// <summary>
        /// Возвращает или задает дополнительные параметры.
        /// </summary>
        public Dictionary<string, string> Others { get; set; }

        /// <summary>
        /// Определяет равенство текущей и сравниваемой сущности.
        /// </summary>
        /// <param name="other">Сравниваемая сущность.</param>
        /// <returns>True - сущности равны, false - сущности не равны.</returns>
        public virtual bool Equals(UserInfo other)
        {
            if (other == null)
            {
                return false;            
            }

            // Strings are compared by value with ordinal, case-sensitive equality, and two null
            // fields count as equal.
            bool equals = 
                this.Name == other.Name && 
                this.Email == other.Email &&  
                this.Phone == other.Phone;

            // The Others comparison runs only when the three strings already match, and it is
            // delegated to EquatableDictionary.
            if (equals)
            {
                equals = 
                    EquatableDictionary<Dictionary<string, string>, string, string>.Equals(
                        this.Others, other.Others);            
            }

            return equals;
        }
    }
}
