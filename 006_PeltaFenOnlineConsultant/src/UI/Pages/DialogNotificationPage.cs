/*
 * Gives dialog notification pages a shared flow document for their messages, with black text and
 * no page padding. Subclasses can replace it through the protected setter.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
    /// <summary>
    /// Базовый класс для страниц нотификаций, которые показывают диалоги
    /// </summary>
    public abstract class DialogNotificationPage : NotificationPage
    {
        #region Constructors

        public DialogNotificationPage()
        {
            // The document is built in the base constructor, so it exists before any subclass
            // constructor runs.
            MessagesView = new FlowDocument
                {
                    PagePadding = new Thickness(0),
                    Foreground = new SolidColorBrush(Colors.Black)
                };
        }

        #endregion

        #region Properties

        public FlowDocument MessagesView
        {
            get;
            protected set;
        }

        #endregion
    }
}
