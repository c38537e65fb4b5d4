/*
 * A spell-checking text box that adds a CornerRadius dependency property, defaulting to 3 on every
 * corner; because the metadata affects measure and render, changing it makes the box lay out and
 * draw again.
 */
using System.Windows;

using PeltaFen.OnlineConsultant.UI.Controls;

namespace PeltaFen.OnlineConsultant.UI.Controls
{
  public class RoundedTextBox : TextBoxCheckSpelling
  {
    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
          "CornerRadius",
          typeof(CornerRadius),
          typeof(RoundedTextBox),
          new FrameworkPropertyMetadata(
            new CornerRadius(3.0d),
            FrameworkPropertyMetadataOptions.AffectsMeasure |
            FrameworkPropertyMetadataOptions.AffectsRender));

    public CornerRadius CornerRadius
    {
      get { return (CornerRadius)GetValue(CornerRadiusProperty); }
      set { SetValue(CornerRadiusProperty, value); }
    }
  }
}
