/*
 * Opens the link stored in a clicked text element's Tag and ignores the second click of a double
 * click. Any failure is traced with the Tag value attached.
 */
using System;
using Evrolor.OnlineConsultant.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
	public partial class ClientShortInfoPage
	{
		public ClientShortInfoPage()
		{
			this.InitializeComponent();
		}

		private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The second click of a double click has ClickCount 2 and returns here, so the link
			// opens only once.
			if (e.ClickCount > 1) return;

			var textBlock = (FrameworkElement)sender;
			try
			{
				var tag = (string)null;
				if (textBlock.Tag != null)
				{
					tag = textBlock.Tag.ToString();
				}
				if (!string.IsNullOrEmpty(tag))
				{
					Tools.OpenLink(tag);
				}
			}
			catch(Exception ex)
			{
				if (textBlock != null)
				{
					// Storing the Tag text in the exception data lets the trace show which link
					// failed.
					ex.Data[@"Control.Tag"] = SafeConverterObjectToString.ToString(textBlock.Tag);
				}
				EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, ex);
			}
		}
	}
}
