using System;

namespace PeltaFen.OnlineConsultant.Filters
{
    /// <summary>
    /// Фильтр для CollectionView
    /// </summary>
    abstract class CollectionViewFilter
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public CollectionViewFilter() : this(null) { }
        //Конструктор с указанием фильтра который будет "комбинирован" с описанным в классе
        public CollectionViewFilter(Predicate<object> combine)
        {
            // The combined predicate may be null; then the base filter accepts every item.
            Combine = combine;
        }

        /// <summary>
        /// условие которое будет комбенированно с условием описанным в классе
        /// </summary>
        public Predicate<object> Combine { get; set; }
        /// <summary>
        /// Метод фильтрации объекта для CollectionView
        /// </summary>
        /// <param name="item">Объект</param>
        /// <returns>True - объект просматриваемый</returns>
        protected virtual bool FilterCollection(object item)
        {
            // Derived classes should apply their own condition and also call this base method, so
            // the combined predicate still takes part.
            return Combine != null ? Combine(item) : true;
        }
        /// <summary>
        /// Фильтр для коллекции
        /// </summary>
        public Predicate<object> Filter
        {
            // Each get returns a new delegate bound to this instance, so later changes to Combine
            // or to derived settings take effect without assigning it again.
            get { return new Predicate<object>(FilterCollection); }
        }
    }
}
