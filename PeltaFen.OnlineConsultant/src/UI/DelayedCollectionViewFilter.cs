/*
 * Filters a collection view a while after the last request instead of at once, so typing does not
 * re-filter on every key. ResetTimer restarts the wait; when it ends, FilterApplying lets the owner
 * set Filter, the view takes it and FilterApplied follows. A disabled filter applies nothing.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace PeltaFen.OnlineConsultant.UI
{
    public class DelayedCollectionViewFilter : IDisposable
    {
        readonly DispatcherTimer _timer = new DispatcherTimer();
        bool _isEnabled;

        public event EventHandler FilterApplying;
        public event EventHandler FilterApplied;
        public event EventHandler IsEnabledChanged;

        public DelayedCollectionViewFilter(ICollectionView view)
        {
            View = view;
            _timer.Tick += Timer_Tick;
        }

        public ICollectionView View { get; private set; }

        public Predicate<object> Filter { get; set; }

        public TimeSpan Delay
        {
            get { return _timer.Interval; }
            set { _timer.Interval = value; }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;

                _isEnabled = value;
                Raise(IsEnabledChanged);
            }
        }

        /// <summary>
        /// Removes the filter from the view at once.
        /// </summary>
        public void ResetFilter()
        {
            _timer.Stop();
            Filter = null;
            View.Filter = null;
            Raise(FilterApplied);
        }

        /// <summary>
        /// Starts the wait again; nothing is waited for while the filter is disabled.
        /// </summary>
        public void ResetTimer()
        {
            _timer.Stop();
            if (IsEnabled)
            {
                _timer.Start();
            }
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Tick -= Timer_Tick;
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            Raise(FilterApplying);
            View.Filter = Filter;
            Raise(FilterApplied);
        }

        void Raise(EventHandler handler)
        {
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
