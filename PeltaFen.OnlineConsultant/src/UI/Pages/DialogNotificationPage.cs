/*
 * Gives dialog notification pages a shared flow document for their messages, with black text and
 * no page padding. Subclasses can replace it through the protected setter.
 * ScrollDialogTo brings the view of one message into sight, for the pages that are dialog sites.
 */
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Data;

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

        public void ScrollDialogTo(EntityData data)
        {
            // The message views carry their containers as DataContext.
            var block = MessagesView.Blocks.FirstOrDefault(b => b.DataContext is EntityContainer && ((EntityContainer)b.DataContext).Entity == data);
            if (block != null)
            {
                block.BringIntoView();
            }
        }
    }
}
