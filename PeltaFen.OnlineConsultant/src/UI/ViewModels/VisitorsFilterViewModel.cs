/*
 * Keeps the site and visitor filter rules that back two collection views and pushes the selected
 * rules and the search text into a VisitorsQueryFilter, then calls ResetFilter. Site rules are
 * rebuilt from SiteData and start with an all-sites rule whose SiteIds is null. While a
 * BeginUpdate/EndUpdate block is open, selection changes are ignored. The outermost EndUpdate
 * restores the earlier selections by Description and then applies both rules once. When
 * ApplyFindingStringTimeout is non-zero, search text is applied by a one-shot timer that marshals
 * onto the context captured in the constructor.
 */
namespace PeltaFen.OnlineConsultant.UI.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows.Data;
    using PeltaFen.OnlineConsultant.Communication.Data;
    using PeltaFen.OnlineConsultant.Data;
    using PeltaFen.OnlineConsultant.Db.Model;
    using PeltaFen.OnlineConsultant.Filters;
    using PeltaFen.OnlineConsultant.Properties;
    using PelsaVo.Shared;

    internal class VisitorsFilterViewModel : NotifyingData
    {   
        /// <summary>
        /// Exists only while a search-text change is pending; it is disposed and nulled after it
        /// fires.
        /// </summary>
        private Timer _resetingFilterTimer;
        private SynchronizationContext _syncContext;

        public VisitorsFilterViewModel() 
        {
            _syncContext = SynchronizationContext.Current;

            // With a zero timeout, the FindingString setter only stores the text and raises
            // events; nothing in this class pushes it into Filter.
            ApplyFindingStringTimeout = TimeSpan.Zero;

            this.SiteFilterRules = new ObservableCollection<SitesFilterRule>();
            this.SiteFilterRulesView = CollectionViewSource.GetDefaultView(this.SiteFilterRules);
            this.SiteFilterRulesView.CurrentChanged += SiteFilterRules_CurrentChanged;

            this.VisitorFilterRules = new ObservableCollection<VisitorsFilterRule>();            
            this.VisitorFilterRulesView = CollectionViewSource.GetDefaultView(this.VisitorFilterRules);
            this.VisitorFilterRulesView.CurrentChanged += VisitorFilterRules_CurrentChanged;
        }

        public VisitorsQueryFilter Filter { get; set; }
        public TimeSpan ApplyFindingStringTimeout { get; set; }

        public void ResetFilter()
        {
            if (this.Filter == null)
            {
                return;
            }

            this.Filter.ResetFilter();
        }

        public void BeginUpdate()
        {
            _updatingCount++;
            // Runs on every call, so a nested BeginUpdate overwrites the stored selection with the
            // one current at that moment.
            this.StoreState();
        }

        public void EndUpdate()
        {
            // Restoring while the counter is still 1 keeps Updating true, so the CurrentChanged
            // events raised by MoveCurrentTo are ignored. The decrement then brings the counter to
            // zero and Refresh applies both rules once. Example: with the counter at 1, EndUpdate
            // restores, drops the counter to 0, and refreshes.
            if (_updatingCount == 1)
            {
                this.RestoreState();
            }
            if (_updatingCount > 0)
            {
                _updatingCount--;
            }
            if (_updatingCount == 0)
            {
                this.Refresh();
            }
        }

        private void StoreState()
        {
            _selectedVisitorsRule = this.VisitorFilterRulesView.CurrentItem as VisitorsFilterRule;
            _selectedSitesRule = this.SiteFilterRulesView.CurrentItem as SitesFilterRule;
        }

        /// <summary>
        /// Matches by Description because UpdateFilterRules creates new rule objects, so stored
        /// references would not be found. If no rule matches, the first rule is selected; for sites
        /// that is the all-sites rule. The stored references are cleared afterwards in every case.
        /// </summary>
        private void RestoreState()
        {
            if (_selectedSitesRule != null)
            {
                SitesFilterRule item = this.SiteFilterRules.FirstOrDefault(item1 => item1.Description == _selectedSitesRule.Description);
                if (item != null)
                {
                    this.SiteFilterRulesView.MoveCurrentTo(item);
                }
                else
                {
                    this.SiteFilterRulesView.MoveCurrentToFirst();
                }

            }

            _selectedSitesRule = null;

            if (_selectedVisitorsRule != null)
            {
                VisitorsFilterRule item = this.VisitorFilterRules.FirstOrDefault(item1 => item1.Description == _selectedVisitorsRule.Description);
                if (item != null)
                {
                    this.VisitorFilterRulesView.MoveCurrentTo(item);
                }
                else
                {
                    this.VisitorFilterRulesView.MoveCurrentToFirst();
                }
            }

            _selectedVisitorsRule = null;
        }

        public bool UpdateFilterRulesNeeded(System.Collections.Generic.IEnumerable<SiteData> collection)
        {
            // The minus one accounts for the all-sites rule. Example: 3 sites and 4 rules give
            // equal counts, so each site is checked; 3 sites and 3 rules mean a rebuild is needed.
            // The collection must not be null, because Count() throws on null.
            bool result = !(collection.Count() == this.SiteFilterRules.Count - 1);
            if (!result)
            {
                foreach (SiteData site in collection)
                {
                    // The all-sites rule has null SiteIds, so it is skipped and never counts as
                    // covering a site.
                    SitesFilterRule rule = this.SiteFilterRules.FirstOrDefault(item => (item.SiteIds != null) && item.SiteIds.Contains(site.Id));
                    if (rule == null)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        public void UpdateFilterRules(System.Collections.Generic.IEnumerable<SiteData> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException();
            }

            // Clearing and adding move the view's current item and raise CurrentChanged; inside a
            // BeginUpdate/EndUpdate block those changes are ignored and the selection is restored
            // at the end.
            this.SiteFilterRules.Clear();

            this.SiteFilterRules.Add(new SitesFilterRule()
            {
                Description = Properties.Resources.UI_AllSites,
                SiteIds = null
            });

            foreach (SiteData site in collection)
            {
                this.SiteFilterRules.Add(new SitesFilterRule()
                {
                    Description = this.GetDescription(site),
                    SiteIds = new string[] { site.Id }
                });
            }
        }

        /// <summary>
        /// Builds "host (name)" from an absolute address, or "host" alone when Name is null or
        /// empty. If Address cannot be parsed as a URI, the constructor throws and the raw Address
        /// is returned without the name; a null Address appends nothing and gives an empty string.
        /// </summary>
        private string GetDescription(SiteData data)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                builder.Append(new Uri(data.Address).Host);
            }
            catch
            {
                builder.Append(data.Address);
                return builder.ToString();
            }
            if (!string.IsNullOrEmpty(data.Name))
            {
                builder.Append(" (");
                builder.Append(data.Name);
                builder.Append(")");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Applies the visitor criteria, then the site criteria, then resets the filter once.
        /// </summary>
        private void Refresh()
        {
            this.RefreshVisitorsFilter();
            this.RefreshSitesFilter();
            this.Filter.ResetFilter();
        }

        private void RefreshVisitorsFilter()
        {
            VisitorsFilterRule rule = this.VisitorFilterRulesView.CurrentItem as VisitorsFilterRule;
            if ((rule == null) || (this.Filter == null))
            {
                return;
            }

            this.Filter.MinScanPagesCount = rule.ScanPagesCount;
            this.Filter.MinTimeOfPresence = rule.Presence;
            this.Filter.FirstVisit = rule.FirstVisit;
            this.Filter.VisitorStatuses = rule.VisitorStatuses;
        }

        private void RefreshSitesFilter()
        {
            SitesFilterRule rule = this.SiteFilterRulesView.CurrentItem as SitesFilterRule;
            if ((rule == null) || (this.Filter == null))
            {
                return;
            }

            // The all-sites rule passes null SiteIds through to the filter.
            this.Filter.SiteIds = rule.SiteIds;
        }        
             
        private void DisposeResetingFilterTimer()
        {
            // Nulling the field lets the next text change create a fresh timer.
            _resetingFilterTimer.Dispose();
            _resetingFilterTimer = null;
        }

        public string FindingString
        {
            get
            {
                return _FindingString;
            }
            set
            {
                if (value == _FindingString)
                {
                    return;
                }

                this.RaisePropertyChangingEvent("FindingString");

                _FindingString = value;

                if (ApplyFindingStringTimeout != TimeSpan.Zero)
                {
                    // The timer is created lazily and reused while a change is pending; each later
                    // keystroke only restarts its countdown.
                    if (_resetingFilterTimer == null)
                    {
                        _resetingFilterTimer = new Timer(ApplyFindingStringChanges);
                    }
                    // An infinite period makes the timer fire once, after the user stops typing for
                    // the timeout.
                    _resetingFilterTimer.Change(ApplyFindingStringTimeout, Timeout.InfiniteTimeSpan);
                }

                this.RaisePropertyChangedEvent("FindingString");
            }
        }
        private string _FindingString = string.Empty;       

        private bool Updating
        {
            get
            {
                return _updatingCount > 0;
            }
        }
        private int _updatingCount = 0; //updating finishes when count is zero

        public ObservableCollection<SitesFilterRule> SiteFilterRules { get; private set; }
        public ICollectionView SiteFilterRulesView { get; private set; }

        public ObservableCollection<VisitorsFilterRule> VisitorFilterRules { get; private set; }
        public ICollectionView VisitorFilterRulesView { get; private set; }

        /// <summary>
        /// Runs on a thread-pool thread, so Send moves the work onto the captured context. It reads
        /// _FindingString at firing time, so only the latest text is applied.
        /// </summary>
        private void ApplyFindingStringChanges(object state)
        {
            _syncContext.Send((s) =>
            {
                if (this.Filter != null)
                {
                    this.Filter.FindingString = _FindingString;
                    this.Filter.ResetFilter();
                }
                this.DisposeResetingFilterTimer();
            }, state);
        }

        void VisitorFilterRules_CurrentChanged(object sender, EventArgs e)
        {
            // Skipped during a BeginUpdate/EndUpdate block because EndUpdate restores the
            // selection and refreshes both rules itself.
            if (this.Updating)
            {
                return;
            }

            this.RefreshVisitorsFilter();
            this.Filter.ResetFilter();            
        }
        /// <summary>
        /// Holds the visitor rule selected at BeginUpdate until RestoreState reselects its
        /// counterpart.
        /// </summary>
        private VisitorsFilterRule _selectedVisitorsRule = null;

        void SiteFilterRules_CurrentChanged(object sender, EventArgs e)
        {
            if (this.Updating)
            {
                return;
            }

            this.RefreshSitesFilter();
            this.Filter.ResetFilter();            
        }
        private SitesFilterRule _selectedSitesRule = null;
    }

   

}
