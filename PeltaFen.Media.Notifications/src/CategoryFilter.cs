/*
 * The set of categories a notificator acts on; a notification of any other category is left to
 * the other notificators.
 */
namespace PeltaFen.Media.Notifications {
    using System.Collections.Generic;

    /// <summary>
    /// Represents the categories of <see cref="Notification"/> that a notificator shows.
    /// </summary>
    public class CategoryFilter {
        public CategoryFilter() {
            Categories = new HashSet<string>();
        }

        public ICollection<string> Categories { get; private set; }
    }
}
