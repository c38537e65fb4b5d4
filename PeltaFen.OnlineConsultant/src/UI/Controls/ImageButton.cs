/*
 * A plain button; the main window's toolbar and the notification settings use it.
 */
using System.Windows.Controls;

namespace PeltaFen.OnlineConsultant.UI.Controls
{
    public class ImageButton : Button
    {
    }
}
