/*
 * Shows a list of cultures for the operator to pick. Each culture, null included, is wrapped in an
 * ItemContainer whose display text is the culture's native name, or NullCultureDescription for
 * null. Setting AvalaibleCultures rebuilds the list, and setting SelectedCulture selects the
 * container whose culture name matches. When the selection changes, the chosen culture's name, or
 * an empty string for null, is written by reflection to a Culture property of the DataContext.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
	/// <summary>
	/// Interaction logic for LocalizationSettingsPage.xaml
	/// </summary>
	public partial class LocalizationSettingsPage : Page
	{
		/// <summary>
		/// Replaced rather than edited whenever AvalaibleCultures is set, and then handed to the
		/// list box as its ItemsSource.
		/// </summary>
		private LinkedList<ItemContainer> _itemsSource;
		/// <summary>
		/// Culture last requested through SelectedCulture; FindItem compares each container against
		/// it.
		/// </summary>
		private CultureInfo _requiredCulture;

		/// <summary>
		/// Initializes a new instance of <see cref="LocalizationSettingsPage"/>
		/// </summary>
		public LocalizationSettingsPage()
		{
			InitializeComponent();

			_itemsSource = new LinkedList<ItemContainer>();
			// Shown for a null culture until a caller sets other text.
			NullCultureDescription = string.Empty;
		}

		/// <summary>
		/// Gets or sets avalaible cultures
		/// </summary>
		public IEnumerable<CultureInfo> AvalaibleCultures
		{
			// Yields the wrapped cultures in list order, null entries included.
			get { return _itemsSource.Select(item => (CultureInfo)item); }
			set
			{
				// A null value leaves the list empty instead of failing.
				_itemsSource = new LinkedList<ItemContainer>();
				if (value != null)
					foreach (CultureInfo item in value)
						_itemsSource.AddLast(new ItemContainer(this, item));
				culturesListBox.ItemsSource = _itemsSource;
			}
		}
		/// <summary>
		/// Gets or sets selected culture
		/// </summary>
		public CultureInfo SelectedCulture
		{
			get
			{
				ItemContainer item = culturesListBox.SelectedItem as ItemContainer;
				return (item != null) ? item.Culture : null;
			}
			set
			{
				_requiredCulture = value;
				// Matching is by Name, so a different CultureInfo instance named "de-DE" still
				// selects the "de-DE" entry. A null culture selects the first null entry, and no
				// match clears the selection.
				culturesListBox.SelectedItem = _itemsSource.FirstOrDefault(item => FindItem(item));
			}
		}
		/// <summary>
		/// Gets display string of null culture
		/// </summary>
		public string NullCultureDescription
		{
			get;
			set;
		}
		
		private bool FindItem(ItemContainer item)
		{
			// Both sides become null when absent, so a null request matches only a null container.
			string requiredCultureName = (_requiredCulture != null) ? _requiredCulture.Name : null;
			string containerCultureName = (item.Culture != null) ? item.Culture.Name : null;
			return requiredCultureName == containerCultureName;
		}

		private void culturesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Deselecting alone, or a page without a data context, writes nothing.
			if (e.AddedItems.Count == 0 || DataContext == null) return;

			// The context type is not fixed: any object with a Culture property receives the name,
			// and an object without one is left alone.
			System.Reflection.PropertyInfo propertyInfo = DataContext.GetType().GetProperty("Culture");
			if (propertyInfo != null)
				propertyInfo.SetValue(DataContext, (SelectedCulture != null) ? SelectedCulture.Name : string.Empty, null);
		}

		#region class ItemContainer
		private class ItemContainer
		{
			private LocalizationSettingsPage _owner;
			/// <summary>
			/// Initializes a new instance of <see cref="ItemContainer"/>
			/// </summary>
			/// <param name="owner">content privider</param>
			/// <param name="culture">displaying culture</param>
			public ItemContainer(LocalizationSettingsPage owner, CultureInfo culture)
			{
				_owner = owner;
				Culture = culture;
			}
			/// <summary>
			/// Gets displaying culture 
			/// </summary>
			public CultureInfo Culture
			{
				get;
				private set;
			}
			/// <summary>
			/// Converts item to sring
			/// </summary>
			/// <returns>converted value</returns>
			public override string ToString()
			{
				// This is the text the list box displays for each entry.
				return (Culture != null) ? Culture.NativeName : _owner.NullCultureDescription;
			}
			/// <summary>
			/// Converts object to displaying culture
			/// </summary>
			/// <param name="obj">converting object</param>
			/// <returns>converted value</returns>
			public static explicit operator CultureInfo(ItemContainer obj)
			{
				return obj.Culture;
			}
		} 
		#endregion
	}
}
