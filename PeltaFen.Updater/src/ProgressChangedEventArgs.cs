namespace PeltaFen.Updater
{
    /// <summary>Progress changed event arguments</summary>
    public class ProgressChangedEventArgs
    {
        /// <summary>Create new instance of progress changed event arguments</summary>
        /// <param name="percentage">Percentage of progress</param>
        public ProgressChangedEventArgs(int percentage = 0)
        {
            // Stored as given; no clamp to the 0 to 100 range is applied here.
            ProgressPercentage = percentage;
        }


        /// <summary>Progress percentage</summary>
        public int ProgressPercentage { get; protected set; }
    }
}
