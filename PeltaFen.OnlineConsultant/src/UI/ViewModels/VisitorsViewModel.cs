namespace PeltaFen.OnlineConsultant.UI.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Threading;
    using PeltaFen.OnlineConsultant.Data.Updaters;
    using PeltaFen.OnlineConsultant.Db.Model;
    using PeltaFen.OnlineConsultant.Events;
    using PeltaFen.OnlineConsultant.Filters;
    using PeltaFen.Updater;
    using PelsaVo.Shared;
    using PelsaVo.Shared.Threads;

    /// <summary>
    /// View model for the visitors list, refreshed from the database by a background
    /// VisitorsUpdater and narrowed by DataFilter; the updater's events are marshalled back to the
    /// thread that created this object, like SitesViewModel does for the sites.
    /// </summary>
    internal class VisitorsViewModel : NotifyingData
    {
        private SynchronizationContext _syncContext;

        public VisitorsViewModel()
        {
            _syncContext = SynchronizationContext.Current;

            this.Visitors = new ObservableCollection<Visitor>();

            var updater = _dataUpdater.ProtectedObject;
            updater.CheckCompleted += DataUpdater_CheckCompleted;
            updater.PartialUpdated += DataUpdater_PartialUpdated;
            updater.BeginQuery += DataUpdater_BeginQuery;
        }

        public ObservableCollection<Visitor> Visitors { get; private set; }

        /// <summary>
        /// Empties the list and forgets the last update time, so the next update reads every
        /// visitor again.
        /// </summary>
        public void Clear()
        {
            this.Visitors.Clear();

            lock (_dataUpdater.SyncRoot)
            {
                _dataUpdater.ProtectedObject.LastUpdate = null;
            }
        }

        public bool CanUpdate()
        {
            lock (_dataUpdater.SyncRoot)
            {
                return (_dataUpdater.ProtectedObject.State == UpdaterStateType.None ||
                        _dataUpdater.ProtectedObject.State == UpdaterStateType.Waiting);
            }
        }

        public void Update()
        {
            lock (_dataUpdater.SyncRoot)
            {
                _dataUpdater.ProtectedObject.Check();
            }
        }

        public bool AutoUpdate
        {
            get
            {
                return _AutoUpdate;
            }
            set
            {
                if (value == _AutoUpdate)
                {
                    return;
                }

                this.RaisePropertyChangingEvent("AutoUpdate");

                _AutoUpdate = value;
                lock (_dataUpdater.SyncRoot)
                {
                    if (_AutoUpdate)
                        _dataUpdater.ProtectedObject.StartMonitoring();
                    else
                        _dataUpdater.ProtectedObject.StopMonitoring();
                }
                if (_AutoUpdate && this.CanUpdate())
                {
                    this.Update();
                }

                this.RaisePropertyChangedEvent("AutoUpdate");
            }
        }
        private bool _AutoUpdate = false;

        public TimeSpan UpdateInterval
        {
            get
            {
                return _dataUpdater.ProtectedObject.CheckInterval;
            }
            set
            {
                lock (_dataUpdater.SyncRoot)
                {
                    _dataUpdater.ProtectedObject.CheckInterval = value;
                }
            }
        }

        public int BatchSize
        {
            get
            {
                return _dataUpdater.ProtectedObject.BatchSize;
            }
            set
            {
                lock (_dataUpdater.SyncRoot)
                {
                    _dataUpdater.ProtectedObject.BatchSize = value;
                }
            }
        }

        /// <summary>
        /// Filter applied to the visitors read from the database; a change of its result reloads
        /// the list.
        /// </summary>
        public VisitorsQueryFilter DataFilter
        {
            get
            {
                return _DataFilter;
            }
            set
            {
                if (value == _DataFilter)
                {
                    return;
                }

                this.RaisePropertyChangingEvent("DataFilter");

                if (_DataFilter != null)
                {
                    _DataFilter.ResultChanged -= DataFilter_Changed;
                }
                _DataFilter = value;
                if (_DataFilter != null)
                {
                    _DataFilter.ResultChanged += DataFilter_Changed;
                }

                this.RaisePropertyChangedEvent("DataFilter");
            }
        }
        private VisitorsQueryFilter _DataFilter;

        void DataFilter_Changed(object sender, EventArgs e)
        {
            // Setting the filter's source while a query is built also reports a changed result;
            // that one is not a change made by the operator.
            if (_applyingFilter)
            {
                return;
            }

            this._syncContext.Post((object s) =>
            {
                this.Clear();
                if (this.CanUpdate())
                {
                    this.Update();
                }
            }, null);
        }

        void DataUpdater_BeginQuery(object sender, QueryEventArgs<Visitor> args)
        {
            var filter = _DataFilter;
            if (filter == null)
            {
                return;
            }

            _applyingFilter = true;
            try
            {
                filter.SourceQuery = args.Query;
                args.Query = filter.ResultQuery;
            }
            finally
            {
                _applyingFilter = false;
            }
        }

        void DataUpdater_CheckCompleted(object sender, CheckCompletedEventArgs args)
        {
            if (!args.UpdateAvailable)
            {
                return;
            }

            this._syncContext.Send((object s) =>
            {
                // The list is read again as a whole, so it holds no visitor the filter drops.
                this.Clear();

                lock (_dataUpdater.SyncRoot)
                {
                    _dataUpdater.ProtectedObject.Update();
                }
            }, null);
        }

        void DataUpdater_PartialUpdated(object sender, EntitiesEventArgs<Visitor> e)
        {
            this._syncContext.Send((object s) =>
            {
                foreach (Visitor visitor in e.Entities)
                {
                    this.Visitors.Add(visitor);
                }
            }, null);
        }

        private Synchronizer<VisitorsUpdater> _dataUpdater = new Synchronizer<VisitorsUpdater>(new VisitorsUpdater(new DbContextFactory()));

        /// <summary>
        /// True while DataFilter gets its source query from the updater.
        /// </summary>
        private bool _applyingFilter;
    }
}
