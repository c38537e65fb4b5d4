/*
 * Opens the hyperlinks of a flow document (a notice or a message loaded from RTF) in the browser.
 * A document shown outside a navigation host ignores its links, so the service takes their
 * RequestNavigate events; a link that fails to open raises NavigatingFailed.
 */
using System;
using System.Windows.Documents;
using System.Windows.Navigation;

using NavigationFailedEventArgs = PeltaFen.OnlineConsultant.Events.NavigationFailedEventArgs;
using NavigationFailedEventHandler = PeltaFen.OnlineConsultant.Events.NavigationFailedEventHandler;

namespace PeltaFen.OnlineConsultant.UI
{
    internal class FlowDocumentHyperlinkNavigationService
    {
        public FlowDocumentHyperlinkNavigationService(FlowDocument document)
        {
            if (document == null) throw new ArgumentNullException("document");

            document.AddHandler(Hyperlink.RequestNavigateEvent, new RequestNavigateEventHandler(Hyperlink_RequestNavigate));
        }

        /// <summary>
        /// Ссылку не удалось открыть
        /// </summary>
        public event NavigationFailedEventHandler NavigatingFailed;

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            e.Handled = true;
            try
            {
                Tools.OpenLink(e.Uri.ToString());
            }
            catch (Exception error)
            {
                var handler = NavigatingFailed;
                if (handler != null)
                {
                    handler(this, new NavigationFailedEventArgs(e.Uri, error));
                }
            }
        }
    }
}
