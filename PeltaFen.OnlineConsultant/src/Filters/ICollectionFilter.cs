using System;
using System.Collections.Generic;

namespace PeltaFen.OnlineConsultant.Filters
{
    /// <summary>
    /// Represents a "LINQ to Objects" filter
    /// </summary>
    /// <typeparam name="T">The type of the data in the collection.</typeparam>
    public interface ICollectionFilter<T>
    {
        /// <summary>
        /// Occurs after value of <see cref="IsFilterEnabled"/> property has changed.
        /// </summary>
        event EventHandler IsFilterEnabledChanged;

        /// <summary>
        /// Occurs after the filter output has changed.
        /// </summary>
        event EventHandler ResultChanged;

        /// <summary>
        /// Gets or sets the collection to be filtered.
        /// </summary>
        IEnumerable<T> SourceCollection { get; set; }

        /// <summary>
        /// Gets the result collection
        /// </summary>
        IEnumerable<T> ResultCollection { get; }

        /// <summary>
        /// Provides or sets a flag that specifies whether filter is enabled.
        /// </summary>
        bool IsFilterEnabled { get; set; }

        /// <summary>
        /// Invalidates the result collection.
        /// </summary>
        void ResetFilter();
    }
}
