/*
 * Builds a CategoryFilter from the user settings and assigns it to a PeltaFen notificator, as an
 * extension method.
 */
using PeltaFen.Media.Notifications;
using PeltaFen.OnlineConsultant.Properties;

namespace PeltaFen.OnlineConsultant.Media
{
    static class WindowNotificator
    {
        /// <summary>
        /// Loads current settings.
        /// </summary>
        public static void LoadSettings(this PeltaFen.Media.Notifications.WindowNotificator notificator, Settings settings)
        {
            // The filter stays null when neither notify flag is set, and that null is assigned
            // below; when both are set, operator groups are added before client groups into one
            // filter.
            CategoryFilter filter = null;
            if (settings.NotifyOnClientsMessages || settings.NotifyOnOperatorsMessages)
                filter = new CategoryFilter();

            if (settings.NotifyOnOperatorsMessages)
                foreach (string s in settings.OperatorGroups)
                {
                    filter.Categories.Add(s);
                }

            if (settings.NotifyOnClientsMessages)
                foreach (string s in settings.ClientGroups)
                {
                    filter.Categories.Add(s);
                }

            notificator.Filter = filter;
        }
    }
}
