/*
 * Simulates an updater for tests: the DoCheck and DoUpdate overrides can sleep, can throw a
 * configured exception, and otherwise return the preset result objects. When progress reporting is
 * on, the update sleep is split into six steps, and each step raises a progress event and checks
 * for cancellation. The generic subclass tracks whether update information is available. A
 * successful check makes it available, a successful update clears it, and the getter returns the
 * default value while nothing is available.
 */
using System;
using System.Threading;

namespace PeltaFen.Updater.Test
{
    /// <summary>Mock updater</summary>
    public class MockUpdater : Updater
    {
        public MockUpdater()
        {
            // With these defaults the mock finishes at once, throws nothing and reports a Success
            // update result.
            SleepTimeout = TimeSpan.Zero;
            UpdateResult = new CompletedEventArgs();
            CheckResult = new CheckCompletedEventArgs();
            ExceptionOnCheck = null;
            ExceptionOnUpdate = null;  
        }

        /// <summary>Sleep time during updater execution</summary>
        /// <remarks>Used to simulate asynchronous operation</remarks>
        public TimeSpan SleepTimeout { get; set; }
        /// <summary>Mock update result</summary>
        public CompletedEventArgs UpdateResult { get; set; }
        /// <summary>Mock check result</summary>
        public CheckCompletedEventArgs CheckResult { get; set; }
        /// <summary>Flag signaling that updater should throw exception</summary>
        public bool ThrowExceptionOnCheck { get { return ExceptionOnCheck != null; } }
        /// <summary>Flag signaling that updater should throw exception</summary>
        public bool ThrowExceptionOnUpdate { get { return ExceptionOnUpdate != null; } }
        /// <summary>Exception to throw on check</summary>
        public Exception ExceptionOnCheck { get; set; }
        /// <summary>Exception to throw on update</summary>
        public Exception ExceptionOnUpdate { get; set; }

        protected override CheckCompletedEventArgs DoCheck()
        {
            if (SleepTimeout > TimeSpan.Zero)
                Thread.Sleep(SleepTimeout);

            if (ThrowExceptionOnCheck)
                throw ExceptionOnCheck;

            return CheckResult;
        }

        protected override CompletedEventArgs DoUpdate()
        {
            if (SleepTimeout > TimeSpan.Zero && ReportsUpdateProgress)
            {
                // Example: a 600 ms timeout gives 100 ms sub-sleeps, and the percentage rises by
                // about 16.7 per step, truncated by the cast to int.
                var subSleep = TimeSpan.FromMilliseconds(SleepTimeout.TotalMilliseconds / 6.0);
                double percentage = 0.0;
                double increment = 100.0 / 6.0;
                for (int i = 0; i < 6; i++)
                {
                    percentage += increment;
                    OnUpdateProgressChanged(new ProgressChangedEventArgs((int)percentage));

                    // The mock sleeps only between steps, so five sleeps cover five sixths of the
                    // timeout and the last progress event follows immediately.
                    if (i < 5)
                        Thread.Sleep(subSleep);

                    // Cancellation is checked after every report, including the last one, so a
                    // cancel during the final step still returns Cancel instead of UpdateResult.
                    if (CancellationPending)
                        return new CompletedEventArgs(CompletionStatus.Cancel);
                }
            }
            else if (SleepTimeout > TimeSpan.Zero)
            {
                Thread.Sleep(SleepTimeout);
            }

            // The exception is raised only after the simulated work, and only if no cancellation
            // returned first.
            if (ThrowExceptionOnUpdate)
                throw ExceptionOnUpdate;

            return UpdateResult;
        }
    }

    /// <summary>Mock updater</summary>
    public class MockUpdaterOf<TUpdateInfo> : MockUpdater, IUpdater<TUpdateInfo>
    {
        private TUpdateInfo _UpdateInfo;

        public MockUpdaterOf() : base()
        {
            _UpdateInfo = default(TUpdateInfo);
            UpdateInfoAvailable = false;
        }

        protected override CheckCompletedEventArgs DoCheck()
        {
            // Cleared before calling the base method so that a thrown exception or a failed check
            // leaves no update information available.
            UpdateInfoAvailable = false;

            var result = base.DoCheck();
            if (result.Status == CompletionStatus.Success)
                UpdateInfoAvailable = true;

            return result;
        }

        protected override CompletedEventArgs DoUpdate()
        {
            var result = base.DoUpdate();
            if (result.Status == CompletionStatus.Success)
                UpdateInfoAvailable = false;

            return result;
        }

        private bool UpdateInfoAvailable { get; set; }

        /// <summary>Update information</summary>
        public TUpdateInfo UpdateInfo
        {
	        // Hides a stored value after a successful update. Setting a value marks it available
	        // again.
	        get { return UpdateInfoAvailable ? _UpdateInfo : default(TUpdateInfo); }
	        set { UpdateInfoAvailable = true; _UpdateInfo = value;}
        }
    }
}
