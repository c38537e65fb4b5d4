using System;
using System.Linq;

namespace PeltaFen.OnlineConsultant.Filters
{
    /// <summary>
    /// Represents a "LINQ to Queryable" query filter.
    /// </summary>
    public interface IQueryFilter<T>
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
        /// Provides or sets a flag that specifies whether filter is enabled.
        /// </summary>
        bool IsFilterEnabled { get; set; }

        /// <summary>
        /// Gets or sets query to be filtered.
        /// </summary>
        IQueryable<T> SourceQuery { get; set; }

        /// <summary>
        /// Gets result of filtration.
        /// </summary>
        IQueryable<T> ResultQuery { get; }
    }
}
