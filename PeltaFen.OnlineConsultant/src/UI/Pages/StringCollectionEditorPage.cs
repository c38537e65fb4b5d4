/*
 * Base page for editing a list of strings shown in a list box, giving derived pages shared add,
 * remove, selection and focus operations. CollectionListBox and EditorTextBox start as null, and
 * every member here uses them. A derived page must therefore assign both after loading its markup.
 * Edits go straight into the collection under the list box's view, which must be an IList, and
 * that view is then refreshed. A counter marks these refreshes so that derived handlers can
 * tell them apart from operator actions.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
	/// <summary>
	/// Base page for editing a collection of strings shown in a list box
	/// </summary>
	public class StringCollectionEditorPage : Page
	{
		/// <summary>
		/// Nesting depth of BeginRefresh calls; it never drops below zero.
		/// </summary>
		private int _refreshCount = 0;

		/// <summary>
		/// Initializes a new instance of <see cref="StringCollectionEditorPage"/>
		/// </summary>
		public StringCollectionEditorPage()
		{
			CollectionListBox = null;
			EditorTextBox = null;
		}

		/// <summary>
		/// Gets or sets list box displaying the collection
		/// </summary>
		protected ListBox CollectionListBox
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets text box editing the current item
		/// </summary>
		protected TextBox EditorTextBox
		{
			get;
			set;
		}

		/// <summary>
		/// Gets edited sentences
		/// </summary>
		public IEnumerable<string> Sentences
		{
			get
			{
				// Before any data is bound, this yields an empty sequence instead of failing.
				if (CollectionListBox.ItemsSource == null)
					return new string[0];
				return CollectionListBox.ItemsSource.Cast<string>();
			}
		}

		/// <summary>
		/// Gets or sets selected sentence
		/// </summary>
		public string SelectedSentence
		{
			get { return CollectionListBox.SelectedItem as string; }
			set { CollectionListBox.SelectedItem = value; }
		}

		/// <summary>
		/// Gets the view of the edited collection
		/// </summary>
		protected internal ICollectionView View
		{
			// The list box's view (the default one of a bound collection, or the view it was given);
			// with a synchronized list box, moving its current item also moves the selection.
			get { return CollectionViewSource.GetDefaultView(CollectionListBox.ItemsSource); }
		}

		/// <summary>
		/// Gets whether the view is being refreshed
		/// </summary>
		protected bool IsRefreshing
		{
			get { return _refreshCount > 0; }
		}

		protected void BeginRefresh()
		{
			_refreshCount++;
		}

		protected void EndRefresh()
		{
			// The guard stops an extra EndRefresh from making the count negative.
			if (_refreshCount > 0)
				_refreshCount--;
		}

		/// <summary>
		/// Adds sentence to the collection and selects it
		/// </summary>
		/// <param name="sentence">added sentence</param>
		public void Add(string sentence)
		{
			IList collection = (IList)View.SourceCollection;
			// The item is added before the refresh so that the view picks it up. If the string
			// occurs twice, MoveCurrentTo lands on the first occurrence.
			collection.Add(sentence);
			try
			{
				BeginRefresh();
				View.Refresh();
				View.MoveCurrentTo(sentence);
				CollectionListBox.ScrollIntoView(sentence);
			}
			finally
			{
				EndRefresh();
			}
		}

		/// <summary>
		/// Removes sentence from the collection, asking for confirmation when it is not empty
		/// </summary>
		/// <param name="sentence">removed sentence</param>
		public void Remove(string sentence)
		{
			// Only a non-empty sentence asks for confirmation, so an empty entry is removed at
			// once. The question quotes the list's selected item.
			if (!string.IsNullOrEmpty(sentence))
			{
				string question = string.Format(Properties.Resources.Message_DeletePhraseQuestion, CollectionListBox.SelectedItem.ToString());
				MessageBoxResult answer = Tools.ShowMessage(question, Tools.AssemblyProduct, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
				if (answer != MessageBoxResult.Yes)
					return;
			}

			// The index is saved before removal so the selection stays in place. If the last of
			// three items (index 2) is removed, index 2 is no longer valid and steps back to 1. If
			// the only item is removed, 0 becomes -1 and the selection is cleared.
			int selectedIndex = CollectionListBox.SelectedIndex;
			IList collection = (IList)View.SourceCollection;
			collection.Remove(sentence);
			try
			{
				BeginRefresh();
				View.Refresh();
				if (selectedIndex >= CollectionListBox.Items.Count)
					selectedIndex--;
				CollectionListBox.SelectedIndex = selectedIndex;
			}
			finally
			{
				EndRefresh();
			}
		}

		/// <summary>
		/// Removes selected sentence
		/// </summary>
		public void RemoveSelected()
		{
			Remove(SelectedSentence);
		}

		/// <summary>
		/// Moves focus to the editor
		/// </summary>
		public bool FocusEditor()
		{
			return EditorTextBox.Focus();
		}

		/// <summary>
		/// Moves focus to the list
		/// </summary>
		public bool FocusList()
		{
			return CollectionListBox.Focus();
		}
	}
}
