/*
 * Edits the words of the spelling dictionary, working like the quick phrase page but bound to the
 * settings object's CurrentSpellingDictionary. Two dependency properties drive loading. A new
 * DictionariesSource, or a DictionaryCultureName that resolves to a different culture object,
 * reads the provider's default dictionary for that culture into the settings. After that the page
 * decides whether to show the editor or a warning text. The warning replaces the editor when the
 * provider lists no dictionaries for the culture. Any exception while asking counts as having
 * dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PeltaFen.Controls;
using PeltaFen.OnlineConsultant.Spelling;
using System.Threading;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
	/// <summary>
	/// Interaction logic for SpellingSettingsPage.xaml
	/// </summary>
	public partial class SpellingSettingsPage : StringCollectionEditorPage
	{
		#region Dependency Properties
		public static readonly DependencyProperty DictionariesSourceProperty =
			DependencyProperty.Register("DictionariesSource", typeof(IDictionariesProvider), typeof(SpellingSettingsPage), new PropertyMetadata(null, DictionariesSourceChanged));
		public static readonly DependencyProperty DictionaryCultureNameProperty =
			DependencyProperty.Register("DictionaryCultureName", typeof(string), typeof(SpellingSettingsPage), new PropertyMetadata(String.Empty, DictionaryCultureChanged)); 
		#endregion

		/// <summary>
		/// Culture resolved from DictionaryCultureName, shared by loading and by the warning check.
		/// It stays null until the name first changes, and it is null when the name cannot be
		/// resolved.
		/// </summary>
		private CultureInfo _dictionaryCulture;

		/// <summary>
		/// Initializes a new instance of <see cref="SpellingSettingsPage"/>
		/// </summary>
		public SpellingSettingsPage()
		{
			InitializeComponent();
			CollectionListBox = sentencesListBox;
			EditorTextBox = sentenceTextBox;
			// DictionariesSource is still null here, so the check ends in its catch and the editor
			// stays visible.
			TryDisplayWarningMessage();
		}

		#region Public Properties
		public IDictionariesProvider DictionariesSource
		{
			get { return (IDictionariesProvider)GetValue(DictionariesSourceProperty); }
			set { SetValue(DictionariesSourceProperty, value); }
		}
		private static void DictionariesSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			SpellingSettingsPage thisPage = (SpellingSettingsPage)sender;
			// Reloads even though the culture is unchanged, because a new provider can hold
			// different words.
			thisPage.TryLoadDictionaryToDataContext();
			thisPage.TryDisplayWarningMessage();
		}

		public string DictionaryCultureName
		{
			get { return (string)GetValue(DictionaryCultureNameProperty); }
			set { SetValue(DictionaryCultureNameProperty, value); }
		}
		private static void DictionaryCultureChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue == e.NewValue) return;

			SpellingSettingsPage thisPage = (SpellingSettingsPage)sender;
			if (thisPage.TryChangeDictionaryCulture())
			{
				thisPage.TryLoadDictionaryToDataContext();
				thisPage.TryDisplayWarningMessage();
			}
		}
		#endregion

		private bool TryChangeDictionaryCulture()
		{
			CultureInfo newCulture = GetNewDictionaryCulture();
			// The comparison is by reference. A non-empty name builds a new CultureInfo each time,
			// so it always counts as a change. Moving between two names that cannot be resolved
			// keeps null and counts as no change.
			if (_dictionaryCulture != newCulture)
			{
				_dictionaryCulture = newCulture;
				return true;
			}

			return false;
		}

		private CultureInfo GetNewDictionaryCulture()
		{
			CultureInfo newCulture;
			try
			{
				// An empty name follows the UI culture of the thread the page runs on.
				if (string.IsNullOrEmpty(DictionaryCultureName))
				{
					newCulture = Thread.CurrentThread.CurrentUICulture;
				}
				else
				{
					newCulture = new CultureInfo(DictionaryCultureName);
				}
			}
			catch
			{
				// A name the framework rejects leaves the culture null, which later stops loading.
				newCulture = null;
			}
			return newCulture;
		}

		private void TryDisplayWarningMessage()
		{
			bool hasNoDictionaries = false;
			try
			{
				// If DictionariesSource is null this throws, and the catch leaves the editor
				// visible.
				hasNoDictionaries = !DictionariesSource.GetDictionariesUri(_dictionaryCulture).Any();
			}
			catch
			{
			}
			if (hasNoDictionaries)
			{
				DisplayWarningMessage();
			}
			else
			{
				HideWarningMessage();
			}
		}

		private void DisplayWarningMessage()
		{
			PageContentGrid.Visibility = Visibility.Collapsed;
			MessageTextBlock.Visibility = Visibility.Visible;
		}

		private void HideWarningMessage()
		{
			PageContentGrid.Visibility = Visibility.Visible;
			MessageTextBlock.Visibility = Visibility.Collapsed;
		}

		private void TryLoadDictionaryToDataContext()
		{
			OnlineConsultant.Properties.Settings settings = DataContext as OnlineConsultant.Properties.Settings;
			// Without a settings context or a resolved culture, the dictionary in the settings is
			// left as it was.
			if (settings != null && _dictionaryCulture != null)
			{
				StringCollection dictionaryCollection;
				// A failed read also leaves the previous dictionary in place instead of clearing
				// it.
				if (TryReadDictionary(out dictionaryCollection))
					settings.CurrentSpellingDictionary = dictionaryCollection;
			}
		}

		private bool TryReadDictionary(out StringCollection collection)
		{
			// Created before the try so the out parameter is assigned on every path; on false, the
			// caller ignores it.
			collection = new StringCollection();
			try
			{
				// Only the provider's default dictionary for the culture is read, even when
				// several exist.
				if (DictionariesSource.HasDictionaries(_dictionaryCulture))
				{
					Uri dictionaryUri = DictionariesSource.GetDefaultDictionaryUri(_dictionaryCulture);
					SpellingDictionary dictionary = DictionariesSource.GetDictionary(dictionaryUri);
					// Any exception from the provider or from Load ends in returning false.
					dictionary.Load();
					foreach (var value in dictionary)
						collection.Add(value);
					return true;
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Points the accessor at the new context's CurrentSpellingDictionary; the cast requires
		/// that context to be the settings object.
		/// </summary>
		private void Page_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			((CollectionViewCurrentItemValueAccessor)Resources["currentItemAccessorKey"]).SourceCollection = ((OnlineConsultant.Properties.Settings)e.NewValue).CurrentSpellingDictionary;
		}

		private void sentencesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var view = View;
			// The empty entry is cleaned up as on the quick phrase page. It stays while current,
			// and choosing another word removes it and restores the saved position.
			if ((string)view.CurrentItem == string.Empty)
				return;

			int currentPosition = view.CurrentPosition;
			IList collection = (IList)view.SourceCollection;
			if (collection.Contains(string.Empty))
			{
				collection.Remove(string.Empty);
				view.Refresh();
				view.MoveCurrentToPosition(currentPosition);
			}
		}

		/// <summary>
		/// Any edit of the current word is announced to the settings object as a change of
		/// CurrentSpellingDictionary.
		/// </summary>
		private void Sentences_CurrentItemValueChanged(object sender, RoutedEventArgs e)
		{
			((OnlineConsultant.Properties.Settings)DataContext).NotifyPropertyChanged("CurrentSpellingDictionary");
		}

		private void sentenceTextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			// With no word selected, focusing the editor first runs the add button's command.
			if (sentencesListBox.SelectedIndex < 0)
			{
				addButton.Command.Execute(null);
			}
		}
	}
}
