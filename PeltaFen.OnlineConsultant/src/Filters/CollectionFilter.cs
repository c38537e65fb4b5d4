/*
 * Holds a source sequence and caches a filtered result that the subclass's BuildResult builds on
 * first read. Changing the source or the enabled switch drops that cache and raises ResultChanged,
 * so listeners re-read a fresh result. Enumeration goes through ResultCollection, so a foreach
 * also starts the lazy build.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PeltaFen.OnlineConsultant.Filters
{
    /// <summary>
    /// Абстрактный класс CollectionFilter
    /// 
    /// Каждый из наследников должен реализовывать 
    /// метод BuildResult();
    /// </summary>
    public abstract class CollectionFilter<T> : IEnumerable<T>,
        ICollectionFilter<T>
    {

        #region [ Properties ]

        /// <summary>
        /// Исходный список объектов
        /// </summary>
        public IEnumerable<T> SourceCollection
        {
            get { return _SourceCollection; }
            set
            {
                // This is a reference comparison, so assigning the same instance does nothing; if
                // that instance's contents change, call ResetFilter instead.
                if (this.SourceCollection == value)
                    return;

                _SourceCollection = value;
                this.ResetFilter();
            }
        }

        private IEnumerable<T> _SourceCollection = null;

        /// <summary>
        /// Отфильтрованный список объектов
        /// </summary>
        public IEnumerable<T> ResultCollection
        {
            get
            {
                // Null marks the cache as stale; if BuildResult returns null, it runs again on
                // every read.
                if (_ResultCollection == null)
                {
                    _ResultCollection = this.BuildResult();
                }
                return _ResultCollection;
            }
        }

        private IEnumerable<T> _ResultCollection = null;

        /// <summary>
        /// Включен ли фильтр.
        /// </summary>
        public bool IsFilterEnabled
        {
            get { return _IsFilterEnabled; }
            set
            {
                if (value == _IsFilterEnabled)
                    return;

                _IsFilterEnabled = value;
                // The cache is cleared before the events fire, so handlers that read
                // ResultCollection get a rebuilt result rather than the old one.
                _ResultCollection = null;
                this.OnIsFilterEnabledChanged();
                this.OnResultChanged();
            }
        }

        private bool _IsFilterEnabled = false;
        
        #endregion

        #region [ Events ]
        
        public event EventHandler IsFilterEnabledChanged;
        public event EventHandler ResultChanged;

        #endregion

        #region [ Methods ]

        /// <summary>
        /// This only drops the cache; the rebuild waits for the next read. ResultChanged fires even
        /// when nothing was cached.
        /// </summary>
        public void ResetFilter()
        {
            _ResultCollection = null;
            this.OnResultChanged();
        }

        protected virtual void OnIsFilterEnabledChanged()
        {
            // With no subscribers the event is null, so raising it is skipped.
            if (this.IsFilterEnabledChanged != null)
            {
                this.IsFilterEnabledChanged(this, EventArgs.Empty);
            }
        }
        protected virtual void OnResultChanged()
        {
            if (this.ResultChanged != null)
            {
                this.ResultChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Построение списка ResultCollection
        /// </summary>
        protected abstract IEnumerable<T> BuildResult();

        #endregion

        #region [ Foreach ]

        /// <summary>
        /// Реализация IEnumerable
        /// 
        /// Используется чтобы можно было перебирать коллекцию 
        /// через foreach
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            // Each enumeration reads ResultCollection, which rebuilds the result if the source or
            // the switch changed since the last build.
            return this.ResultCollection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

    }
}
