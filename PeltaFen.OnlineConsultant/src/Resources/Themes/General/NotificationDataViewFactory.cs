/*
 * Builds one shared raw-text data view factory for notifications in the static constructor. Plain
 * text and URIs share the font family, size and weight, while URIs get italic style and their own
 * brush.
 */
using System.Windows;
using System.Windows.Media;
using PeltaFen.OnlineConsultant.UI;

// ReSharper disable once CheckNamespace
namespace PeltaFen.OnlineConsultant.Resources.Themes.General
{
	internal static class NotificationDataViewFactory
	{
		/// <summary>
		/// Assigned only in the static constructor, and the private setter keeps other code from
		/// replacing the instance.
		/// </summary>
		public static IDataViewFactory Instance { get; private set; }
		static NotificationDataViewFactory() {
			Instance = new RawTextDataViewFactory {
				TextParams = new TextBlockViewParams {
					FontFamily = new FontFamily("Calibri"),
					FontSize = 14,
					FontStyle = FontStyles.Normal,
					FontWeight = FontWeights.Regular,
					Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FF595959")),
				},
				UriParams = new TextBlockViewParams {
					FontFamily = new FontFamily("Calibri"),
					FontSize = 14,
					FontStyle = FontStyles.Italic,
					FontWeight = FontWeights.Regular,
					Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FF083a64")),
				}
			};
		}
	}
}
