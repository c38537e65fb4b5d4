/*
 * Builds the details document once during initialization by loading formatted text from a resource
 * into a flow document and attaching a link navigation service whose failures are traced as
 * warnings. The viewer stays collapsed until the details label is released, which swaps the label
 * for the viewer. A press on the question text can start a window drag, and the button sets a
 * positive dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Evrolor.OnlineConsultant.Common;

using PeltaFen.OnlineConsultant.Events;
using PeltaFen.OnlineConsultant.Properties;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
	/// <summary>
	/// Asks the user about error reporting and can show a document with the report details.
	/// </summary>
	public partial class ErrorReportQuestionWindow : WithoutBorderWindow
	{
		/// <summary>
		///  Creates new instance of this window.
		/// </summary>
		public ErrorReportQuestionWindow()
		{
			InitializeComponent();
		}

		#region Overrides of Window

		protected override void OnInitialized(EventArgs e)
		{
			FlowDocument document = new FlowDocument() { PagePadding = new Thickness(0) };
			document.LoadFromRtfFormat(Properties.Resources.Message_ErrorReportDetails);
			FlowDocumentHyperlinkNavigationService navigationService = new FlowDocumentHyperlinkNavigationService(document);
			navigationService.NavigatingFailed += (s, a) =>
				{
					// Holding the tracer's lock makes tagging the exception and tracing it one
					// step with respect to other code locking the same root.
					lock(EventTracer.SyncRoot)
					{
						// Storing the failed URI under the Link key lets the traced warning carry
						// which link could not be opened.
						a.Exception.Data[@"Link"] = SafeConverterObjectToString.ToString(a.Uri);
						EventTracer.TraceData(System.Diagnostics.TraceEventType.Warning, 0, a.Exception);
					}
				};
			this.documentViewer.Document = document;
			
			base.OnInitialized(e);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		///  Handles mouse down event to make it possible to move window around.
		/// </summary>
		private void MoveWindow(object sender, MouseButtonEventArgs e)
		{
			ErrorReportQuestionWindow win = this;
			// Only a single press starts a drag, so double clicks never reach DragMove.
			if (e.ClickCount == 1)
			{
				win.DragMove();
				win.WindowStartupLocation = WindowStartupLocation.Manual;
			}
		}

		/// <summary>
		///  Handles click on a link to show the document with report details.
		/// </summary>
		private void detailLabel_MouseUp(object sender, MouseButtonEventArgs e)
		{
			this.detailLabel.Visibility = System.Windows.Visibility.Collapsed;
			this.documentViewer.Visibility = System.Windows.Visibility.Visible;
		}

		/// <summary>
		///  Handles click on button.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
		#endregion
	}
}
