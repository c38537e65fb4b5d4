/*
 * Text styling that the data view factories apply to the elements they build.
 */
using System.Windows;
using System.Windows.Media;

namespace PeltaFen.OnlineConsultant.UI
{
    public class TextBlockViewParams
    {
        public Brush Foreground { get; set; }

        public FontFamily FontFamily { get; set; }

        public double FontSize { get; set; }

        public FontStyle FontStyle { get; set; }

        public FontWeight FontWeight { get; set; }
    }
}
