using System;
using System.Linq;

namespace PeltaFen.OnlineConsultant.Filters
{
    /// <summary>
    /// Filter over an IQueryable. The result query is built lazily and cached until the source or
    /// the enabled state changes.
    /// </summary>
    public abstract class QueryFilter<T> : IQueryFilter<T>
    {
        //Вызывается на изменение состояния вкл\выкл
        public event EventHandler IsFilterEnabledChanged;
        //вызывается при изменении результирующей выборки
        public event EventHandler ResultChanged;

        #region IQueryFilter<T> Members
        /// <summary>
        /// Выборка к которой применяется фильтр
        /// </summary>
        public IQueryable<T> SourceQuery
        {
            get { return _SourceQuery; }
            set
            {
                // Assigning the same reference again does not reset the cache and raises no event.
                if (value == _SourceQuery) return;
                _SourceQuery = value;
                // Resets the cached result so it is rebuilt against the new source, and raises
                // ResultChanged.
                ResetFilter();
            }
        }
        IQueryable<T> _SourceQuery = null;
        /// <summary>
        /// Результирующая выборка
        /// </summary>
        public IQueryable<T> ResultQuery
        {
            get
            {
                // Built on first read after any reset. BuildResult must handle the disabled state
                // itself, since the base class does not bypass it.
                if (_ResultQuery == null)
                {
                    _ResultQuery = BuildResult();
                }
                return _ResultQuery;
            }
        }
        IQueryable<T> _ResultQuery = null;

        /// <summary>
        /// Включение или выключения фильтра
        /// При выключении IsFilterEnabled - будет идентичен SourceCollection
        /// </summary>
        public bool IsFilterEnabled
        {
            get { return _IsFilterEnabled; }
            set
            {
                if (value == _IsFilterEnabled) return;
                _IsFilterEnabled = value;
                // The cache is cleared before the events fire, so handlers that read ResultQuery
                // get the rebuilt query.
                _ResultQuery = null;
                OnIsFilterEnabledChanged();
                OnResultChanged();
            }
        }
        bool _IsFilterEnabled = false;

        /// <summary>
        /// Сброс параметров фильтра для обновления результирующей выборки
        /// если исходная выборка обновилась
        /// </summary>
        public void ResetFilter()
        {
            _ResultQuery = null;
            OnResultChanged();
        }
        #endregion

        #region virtual methods and events
        /// <summary>
        /// Возращает результирующую выборку
        /// </summary>
        /// <returns></returns>
        protected abstract IQueryable<T> BuildResult();

        protected virtual void OnIsFilterEnabledChanged()
        {
            if (IsFilterEnabledChanged != null) IsFilterEnabledChanged(this, EventArgs.Empty);
        }
        protected virtual void OnResultChanged()
        {
            if (ResultChanged != null) ResultChanged(this, EventArgs.Empty);
        }
        #endregion
    }
}
