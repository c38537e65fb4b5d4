/*
 * A button that shows an image as its content once one is given; without one it shows its content
 * as a plain button does. The main window's toolbar and the notification settings use it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PeltaFen.OnlineConsultant.UI.Controls
{
    public class ImageButton : Button
    {
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
            "Image", typeof(ImageSource), typeof(ImageButton),
            new PropertyMetadata(null, (d, e) => ((ImageButton)d).Content = new Image { Source = (ImageSource)e.NewValue, Stretch = Stretch.None }));

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
