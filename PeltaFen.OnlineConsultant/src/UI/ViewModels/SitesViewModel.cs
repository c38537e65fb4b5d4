/*
 * Keeps an observable list of sites for the UI and drives a background SitesUpdater that checks
 * for new site data and loads it. Update sets Updating and asks the updater to check. When the
 * check reports data, the list is cleared and the update started; each PartialUpdated batch is
 * appended, and UpdateCompleted clears Updating again. Updater events are marshalled with Send
 * onto the synchronization context captured in the constructor, so Sites only changes on that
 * thread. Every collection change raises VisitorsCount, the sum over all sites, and
 * BeginUpdate/EndUpdate add one more refresh when the outermost block closes.
 */
namespace PeltaFen.OnlineConsultant.UI.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using PeltaFen.OnlineConsultant.Data.Updaters;
    using PeltaFen.OnlineConsultant.Db.Model;
    using PeltaFen.OnlineConsultant.Properties;
    using PeltaFen.Updater;
    using PelsaVo.Shared;
    using PelsaVo.Shared.Threads;

    internal class SitesViewModel : NotifyingData
    { 
        /// <summary>
        /// Captured in the constructor and used by every updater handler, so the view model must be
        /// created on the thread that owns the bound UI; a null context here would make each
        /// handler's Send call fail.
        /// </summary>
        private SynchronizationContext _syncContext;

        public SitesViewModel()
        {
            _syncContext = SynchronizationContext.Current;

            this.Sites = new ObservableCollection<OnlineConsultant.Db.Model.Site>();
            // Any add or clear goes through Refresh, so VisitorsCount bindings stay current even
            // outside a BeginUpdate/EndUpdate block.
            this.Sites.CollectionChanged += Sites_CollectionChanged;

            // Field initializers run before the constructor body, so _dataUpdater already holds
            // its SitesUpdater here.
            this.InitDataUpdater(_dataUpdater.ProtectedObject);
        }

        private void InitDataUpdater(SitesUpdater updater)
        {
            updater.CheckCompleted += DataUpdater_CheckCompleted;
            updater.UpdateCompleted += DataUpdater_UpdateCompleted;
            updater.UpdateProgressChanged += DataUpdater_UpdateProgressChanged;
            updater.PartialUpdated += DataUpdater_PartialUpdated;
            updater.ReportsUpdateProgress = true;
            // Matches the 15-second default of _UpdateInterval, so the UpdateInterval getter
            // agrees with the updater until it is set.
            updater.CheckInterval = TimeSpan.FromSeconds(15);
        }

        /// <summary>
        /// True only while the updater is idle or waiting between checks; the state is read under
        /// SyncRoot.
        /// </summary>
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
            // Set before the check starts; cleared when the check finds nothing or the update completes.
            this.Updating = true;

            lock (_dataUpdater.SyncRoot)
            {
                // The outcome comes back through DataUpdater_CheckCompleted, which either clears
                // Updating or starts the actual update.
                _dataUpdater.ProtectedObject.Check();
            }
        }

        public bool CanCancelUpdate()
        {
            lock (_dataUpdater.SyncRoot)
            {
                return (_dataUpdater.ProtectedObject.State == UpdaterStateType.Checking ||
                        _dataUpdater.ProtectedObject.State == UpdaterStateType.Updating);
            }
        }

        public void CancelUpdate()
        {
            lock (_dataUpdater.SyncRoot)
            {
                _dataUpdater.ProtectedObject.Cancel();
            }
        }

        public void Clear()
        {
            this.Sites.Clear();

            lock (_dataUpdater.SyncRoot)
            {
                // Cleared together with the list so the updater's last-update marker and the
                // emptied Sites stay consistent.
                _dataUpdater.ProtectedObject.LastUpdate = null;
            }

            this.RaisePropertyChangedEvent("VisitorsCount");
        }

        public void BeginUpdate()
        {
            _updatingCount++;            
        }

        /// <summary>
        /// The counter never goes below zero, and a refresh happens whenever it ends at zero.
        /// Example: Begin, Begin, End leaves 1 and no refresh; the next End leaves 0 and refreshes.
        /// An unmatched End also refreshes.
        /// </summary>
        public void EndUpdate()
        {
            if (_updatingCount > 0)
            {
                _updatingCount--;
            }
            if (_updatingCount == 0)
            {
                this.Refresh();
            }
        }

        private void Refresh()
        {
            this.RaisePropertyChangingEvent("VisitorsCount");
            this.RaisePropertyChangedEvent("VisitorsCount");
        }

        /// <summary>
        /// Turning monitoring off and back on restarts it, and because re-enabling also runs an
        /// immediate check when the updater is idle, this can start an update. It does nothing
        /// while AutoUpdate is false.
        /// </summary>
        public void ResetAutoUpdateTimer()
        {
            if (this.AutoUpdate)
            {
                this.OnAutoUpdateChanged(false);
                this.OnAutoUpdateChanged(true);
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
                this.OnAutoUpdateChanged(_AutoUpdate);

                this.RaisePropertyChangedEvent("AutoUpdate");
            }
        }
        private bool _AutoUpdate = false;

        /// <summary>
        /// Enabling starts monitoring and then checks at once if CanUpdate allows it; disabling
        /// only stops monitoring and leaves any running check or update alone.
        /// </summary>
        private void OnAutoUpdateChanged(bool newValue)
        {
            lock (_dataUpdater.ProtectedObject)
            {
                if (newValue)
                {
                    _dataUpdater.ProtectedObject.StartMonitoring();
                    if (this.CanUpdate())
                    {
                        this.Update();
                    }
                }
                else
                {
                    _dataUpdater.ProtectedObject.StopMonitoring();
                }
            }
        }

        public TimeSpan UpdateInterval
        {
            get
            {
                return _UpdateInterval;
            }
            set
            {
                // Kept here and forwarded to the updater.
                _UpdateInterval = value;
                lock (_dataUpdater.SyncRoot)
                {
                    _dataUpdater.ProtectedObject.CheckInterval = value;
                }
            }
        }
        private TimeSpan _UpdateInterval = TimeSpan.FromSeconds(15);

        /// <summary>
        /// No backing field; reads and writes go straight to the updater.
        /// </summary>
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

        public ObservableCollection<OnlineConsultant.Db.Model.Site> Sites { get; private set; }

        public int VisitorsCount
        {
            get
            {
                // Recomputed on every read; an empty list gives 0.
                return this.Sites.Select(item => item.VisitorsCount).Sum();
            }
        }

        public bool Updating
        {
            get
            {
                return _Updating;
            }
            private set
            {
                if (value == _Updating)
                {
                    return;
                }

                this.RaisePropertyChangingEvent("Updating");

                _Updating = value;
                
                this.RaisePropertyChangedEvent("Updating");
            }
        }
        private bool _Updating = false;

        public int ProgressUpdate
        {
            get
            {
                return _ProgressUpdate;
            }
            private set
            {
                if (value == _ProgressUpdate)
                {
                    return;
                }

                this.RaisePropertyChangingEvent("ProgressUpdate");

                _ProgressUpdate = value;
                
                this.RaisePropertyChangedEvent("ProgressUpdate");
            }
        }
        private int _ProgressUpdate = 0;

        /// <summary>
        /// Runs on the updater's thread. Send blocks that thread until the delegate has finished on
        /// the captured context, so the list is cleared before the updater's Update call is made
        /// and before any batch can be appended.
        /// </summary>
        void DataUpdater_CheckCompleted(object sender, CheckCompletedEventArgs args)
        {
            if (!args.UpdateAvailable)
            {
                this._syncContext.Send((object s) => this.Updating = false, null);
                return;
            }

            this._syncContext.Send((object s) =>
            {
                // The Begin/End pair guarantees one final VisitorsCount refresh after Clear, even
                // if starting the update throws.
                this.BeginUpdate();

                try
                {
                    this.Clear();

                    lock (_dataUpdater.SyncRoot)
                    {
                        _dataUpdater.ProtectedObject.Update();
                    }
                }
                finally
                {
                    this.EndUpdate();
                }
            }, null);
        }

        void DataUpdater_UpdateCompleted(object sender, CompletedEventArgs args)
        {
            // Clears Updating for any completion, whatever the args carry, so the UI leaves its
            // busy state.
            this._syncContext.Send((object s) => this.Updating = false, null);
        }

        void DataUpdater_UpdateProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            this._syncContext.Send((object s) => 
            {
                // The percentage is copied as given; the setter raises events only when the value
                // changes.
                this.ProgressUpdate = args.ProgressPercentage;

            }, null);
        }

        /// <summary>
        /// Each batch is added one site at a time on the captured context. Every Add refreshes
        /// through Sites_CollectionChanged, and EndUpdate adds one more refresh at the end.
        /// </summary>
        void DataUpdater_PartialUpdated(object sender, EntitiesEventArgs<Site> e)
        {
            this._syncContext.Send((object s) =>
            {
                this.BeginUpdate();
                try
                {
                    foreach (Site site in e.Entities)
                    {
                        this.Sites.Add(site);
                    }                    
                }
                finally
                {
                    this.EndUpdate();
                }


            }, null);
        }      

        void Sites_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// Created with its own DbContextFactory before the constructor runs; every access to the
        /// updater in this class goes through this wrapper.
        /// </summary>
        private Synchronizer<SitesUpdater> _dataUpdater = new Synchronizer<SitesUpdater>(new SitesUpdater(new DbContextFactory()));
        private int _updatingCount = 0; //updating finishes when count is zero        
    }
}
