using System.Windows.Controls;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
    /// <summary>
    /// Базовый класс для страниц показа нотификаций
    /// </summary>
    public abstract class NotificationPage : Page
    {
    }
}
