/*
 * Edits the quick reply phrases held by the settings object that serves as data context, using the
 * shared editing logic of StringCollectionEditorPage. The list shows QuickSentences through a view
 * of its own, apart from the default view that the main window filters and sorts. When an
 * accessor resource reports that the current item's value changed, the page raises a change
 * notification for QuickSentences.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PeltaFen.Controls;
using System.Collections;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
	/// <summary>
	/// Interaction logic for SentencesSettingsPage.xaml
	/// </summary>
	public partial class SentencesSettingsPage : StringCollectionEditorPage
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of <see cref="SentencesSettingsPage"/>
		/// </summary>
		public SentencesSettingsPage()
		{
			InitializeComponent();
			CollectionListBox = sentencesListBox;
			EditorTextBox = sentenceTextBox;
		}

		#endregion

		/// <summary>
		/// Points the list and the accessor at a view of the new context's QuickSentences; the cast
		/// requires that context to be the settings object.
		/// </summary>
		private void Page_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var view = new ListCollectionView(((OnlineConsultant.Properties.Settings)e.NewValue).QuickSentences);
			sentencesListBox.ItemsSource = view;
			((CollectionViewCurrentItemValueAccessor)Resources["currentItemAccessorKey"]).SourceCollection = view;
		}

		private void sentencesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var view = View;
			// While the empty entry is current it is kept. Selecting any other row removes it,
			// refreshes the view and restores the saved position.
			if ((string)view.CurrentItem == string.Empty) return;

			int currentPosition = view.CurrentPosition;
			IList collection = (IList)view.SourceCollection;
			if (collection.Contains(string.Empty))
			{
				collection.Remove(string.Empty);
				view.Refresh();
				view.MoveCurrentToPosition(currentPosition);
			}
		}

		private void Sentences_CurrentItemValueChanged(object sender, RoutedEventArgs e)
		{
			((OnlineConsultant.Properties.Settings)DataContext).NotifyPropertyChanged("QuickSentences");
		}

		/// <summary>
		/// With no phrase selected, focusing the editor first runs the add button's command.
		/// </summary>
		private void sentenceTextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			if (sentencesListBox.SelectedIndex < 0)
			{
				addButton.Command.Execute(null);
			}
		}
	}
}
