/*
 * Runs the settings dialog and holds every edit in the shared application settings object until
 * the user accepts or discards them. List box selection decides which page's content is placed in
 * the frame, and command bindings on the frame handle adding, removing, clearing, importing and
 * exporting phrases for whichever editor page is active. Edits raise IsChanged, which enables OK
 * and triggers a save prompt on close. Save tidies the phrase list and spelling dictionary, writes
 * the dictionary and its backup, then the window geometry and settings, and sets IsConfigChanged
 * only when all of that succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.Specialized;
using System.IO;
using System.Globalization;
using System.Threading;
using PeltaFen.OnlineConsultant.Helpers;
using PeltaFen.OnlineConsultant.Properties;
using PeltaFen.OnlineConsultant.Spelling;
using PeltaFen.OnlineConsultant.UI.Pages;
using Evrolor.OnlineConsultant.Common;
using Microsoft.Win32;
using PeltaFen.IO;
using IO = System.IO;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    public partial class ConfigWindow : WithoutBorderWindow
    {
        /// <summary>
        /// The same settings instance the XAML sets as DataContext, captured in OnInitialized so
        /// the handlers do not need to cast DataContext each time.
        /// </summary>
        private Settings settings;
        /// <summary>
        /// Open and save dialog filter with two entries, CSV files and all files, using localized
        /// labels.
        /// </summary>
        private string filter = String.Format("{0} (*.csv)|*.csv|{1} (*.*)|*.*", Properties.Resources.MenuItem_CSVFiles, Properties.Resources.MenuItem_AllFiles);

        #region Constructors

        public ConfigWindow()
        {
            InitializeComponent();

            IsChanged = false;
            IsConfigChanged = false;

            // ListBox_SelectionChanged ignores changes made before initialization, so the selected
            // page is shown explicitly once InitializeComponent has finished.
            ShowPage(pagesListBox.SelectedItem);            
        }

        protected override void OnInitialized(EventArgs e)
        {
            settings = (Settings)DataContext;

            // Selecting the first item makes the Language page the one shown when the window
            // opens.
            pagesListBox.SelectedIndex = 0;

            LocalizationSettingsPage localizationSettings = (LocalizationSettingsPage)Resources["localizationSettingsPageKey"];
            // The null entry stands for "follow the system culture" and is displayed with
            // NullCultureDescription instead of a culture name.
            localizationSettings.AvalaibleCultures = new CultureInfo[] { null, new CultureInfo("ru"), new CultureInfo("en") };
            localizationSettings.NullCultureDescription = Properties.Resources.SystemCultureInfo;

            CultureInfo currentConfigCulture = null;
            // An empty or missing Culture setting maps to the null entry; any other value must be
            // a valid culture name, or the CultureInfo constructor throws.
            if (!String.IsNullOrEmpty(settings.Culture))
                currentConfigCulture = new CultureInfo(settings.Culture);
            localizationSettings.SelectedCulture = currentConfigCulture;

            StringCollection dictionary = new StringCollection();
            // Loads the user's spelling dictionary for the current UI culture into a fresh
            // collection; Save later sorts it and writes it back.
            StringCollectionExtention.LoadFrom(dictionary, DictionaryProvider.Instance, Thread.CurrentThread.CurrentUICulture);
            settings.CurrentSpellingDictionary = dictionary;

            // Called last, so handlers of the Initialized event see the pages and the dictionary
            // already prepared.
            base.OnInitialized(e);
        }

        #endregion Constructors

        #region Methods
        #region Protected

        /// <summary>
        /// Only acts when nothing earlier has cancelled the close. With unsaved edits the user
        /// picks Yes (save and close, or stay open if saving fails), No (reload settings to drop
        /// the edits) or Cancel (keep the window open).
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel)
            {
                if (IsChanged)
                {
                    MessageBoxResult messageBoxResult = Tools.ShowMessage(Properties.Resources.Message_SaveChangedSettingsQuestion, Tools.AssemblyProduct, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                    if (messageBoxResult == MessageBoxResult.Cancel)
                        e.Cancel = true;
                    else if (messageBoxResult == MessageBoxResult.Yes)
                    {
                        RemoveEmptySentences();
                        if (!Save())
                            e.Cancel = true;
                    }
                    else
                        settings.Reload();
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stops notification playback that is still running so it does not outlive the window.
            if (AppManager.Instance.NotificationsPlayer.Source != null)
                AppManager.Instance.NotificationsPlayer.Stop();

            var data = DataContext as INotifyPropertyChanged;
            if (data != null)
                data.PropertyChanged -= new PropertyChangedEventHandler(DataContext_PropertyChanged);
            
            base.OnClosed(e);
        }

        /// <summary>
        /// Reads the stored geometry and startup mode of this window and applies them.
        /// </summary>
        public override void RestoreInterface()
        {
            WindowLocationHelper helper = new WindowLocationHelper
            {
                X = settings.Interface_ConfigWindow_Left,
                Y = settings.Interface_ConfigWindow_Top,

                Width = settings.Interface_ConfigWindow_Width,
                Height = settings.Interface_ConfigWindow_Height,

                StartupLocation = settings.Interface_ConfigWindow_WindowStartupLocation
            };

            // When the stored rectangle would not appear on any screen, all five geometry settings
            // return to their defaults together, so position, size and startup mode stay
            // consistent.
            if (!helper.WindowIsVisibleOnScreen())
            {
                settings.Reset(() => settings.Interface_ConfigWindow_Top);
                settings.Reset(() => settings.Interface_ConfigWindow_Left);

                settings.Reset(() => settings.Interface_ConfigWindow_Width);
                settings.Reset(() => settings.Interface_ConfigWindow_Height);

                settings.Reset(() => settings.Interface_ConfigWindow_WindowStartupLocation);
            }

            this.WindowStartupLocation = settings.Interface_ConfigWindow_WindowStartupLocation;

            // Position is applied only for Manual startup, since the other modes place the window
            // themselves; size is applied only while the window is in its normal state.
            if (WindowState == System.Windows.WindowState.Normal)
            {
                if (WindowStartupLocation == System.Windows.WindowStartupLocation.Manual)
                {
                    this.Top = settings.Interface_ConfigWindow_Top;
                    this.Left = settings.Interface_ConfigWindow_Left;
                }

                this.Width = settings.Interface_ConfigWindow_Width;
                this.Height = settings.Interface_ConfigWindow_Height;
            }
        }

        /// <summary>
        /// Mirror of RestoreInterface: position is stored only for Manual startup and size only in
        /// the normal state, so a maximized window does not overwrite the remembered size.
        /// </summary>
        public override void StoreInterface()
        {
            Settings _settings = Settings.Default;

            _settings.Interface_ConfigWindow_WindowStartupLocation = this.WindowStartupLocation;

            if (WindowState == System.Windows.WindowState.Normal)
            {
                if (WindowStartupLocation == System.Windows.WindowStartupLocation.Manual)
                {
                    _settings.Interface_ConfigWindow_Top = this.Top;
                    _settings.Interface_ConfigWindow_Left = this.Left;
                }

                _settings.Interface_ConfigWindow_Width = this.Width;
                _settings.Interface_ConfigWindow_Height = this.Height;
            }
        }

        #endregion Protected

        #region Public

        /// <summary>
        /// Returns true only when the spelling dictionary, its backup and the settings were all
        /// written; any failure is traced, reported in a message box and gives false, which keeps
        /// the window open.
        /// </summary>
        public bool Save()
        {
            try
            {
                RemoveEmptySentences();
                OrderCollection(settings.QuickSentences);
                // Both lists are sorted before saving so they are stored in alphabetical order
                // whatever order the edits left them in.
                OrderCollection(settings.CurrentSpellingDictionary);

                CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
                try
                {
                    // A specific culture is replaced by its parent, so for example "ru-RU" becomes
                    // "ru" before it is passed to the backup helper.
                    if (!culture.IsNeutralCulture)
                        culture = culture.Parent;
                    DictionaryProvider.Instance.SaveDefaultDictionaryForCurrentUICulture(settings.CurrentSpellingDictionary);
                    new DictionariesBackupRestoreHelper(DictionariesStorage.Default).BackupSpellingDictionaries(new CultureInfo[] { culture });
                }
                catch (Exception er)
                {
                    er.Data["Culture"] = Evrolor.OnlineConsultant.Common.SafeConverterObjectToString.ToString(culture);
                    EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, er);
                    string message = Properties.Resources.Message_FailedToSaveUserDictionary;
                    Tools.ShowMessage(message, Tools.AssemblyProduct, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                    // A dictionary failure stops the save before the settings are written, so
                    // neither the geometry nor the other edits are persisted.
                    return false;
                }

                StoreInterface();
                settings.Save();
                IsChanged = false;
                // Marks that settings were actually saved; unlike IsChanged it is never reset
                // while the window is open.
                IsConfigChanged = true;
                return true;
            }
            catch (Exception er)
            {
                EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, er);
                Tools.ShowMessage(Properties.Resources.Message_FailedToSaveApplicationSettings, Tools.AssemblyProduct, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
            }
            return false;
        }

        /// <summary>
        /// Sorts a string collection in place with the default string comparer. The items are
        /// copied to an array first, so the deferred OrderBy still reads them after the collection
        /// is cleared; if sorting fails, the copied items are added back and the error is passed on
        /// to Save's outer catch.
        /// </summary>
        private void OrderCollection(StringCollection collection)
        {
            String[] items = new String[collection.Count];
            collection.CopyTo(items, 0);
            try
            {
                var sorted = items.OrderBy(item => item);
                collection.Clear();

                foreach (string sortedItem in sorted)
                    collection.Add(sortedItem);
            }
            catch
            {
                collection.AddRange(items);
                throw;
            }
        }

        /// <summary>
        /// Reloading drops every edit made since the last save, and clearing IsChanged stops
        /// OnClosing from asking again while the window closes.
        /// </summary>
        public void Cancel()
        {
            settings.Reload();

            IsChanged = false;

            try
            {
                // Setting DialogResult closes a window shown with ShowDialog; for a window shown
                // another way it throws and Close is used instead.
                DialogResult = false;
            }
            catch (InvalidOperationException)
            {
                Close(); // System.InvalidOperationException : DialogResult can be set only after Window is created and shown as dialog.
            }
        }

        /// <summary>
        /// Takes the Page stored in the item's Tag, gives it the window's DataContext and puts only
        /// its Content into the frame, so controls in that content raise commands through the
        /// frame's bindings. An item without a page in its Tag, such as the Debug item, leaves the
        /// frame unchanged.
        /// </summary>
        private void ShowPage(object list_box_item)
        {
            if (list_box_item != null)
            {
                System.Windows.Controls.Page selectedPage = (list_box_item as FrameworkElement).Tag as System.Windows.Controls.Page;
                if (selectedPage != null)
                {
                    selectedPage.DataContext = DataContext;
                    activePageFrame.Content = selectedPage.Content;
                }
            }
        }

        /// <summary>
        /// Reads phrases from a CSV file chosen by the user and appends them to the phrase list,
        /// after optionally clearing the list when it already has entries. Duplicates are not
        /// filtered, and any read failure is traced and reported rather than thrown.
        /// </summary>
        public void ImportSentences()
        {
            OpenFileDialog importDialog = new OpenFileDialog();
            importDialog.Title = Properties.Resources.WindowTitle_Import;
            importDialog.Filter = filter;
            importDialog.CheckPathExists = true;
            importDialog.CheckFileExists = true;
            importDialog.DefaultExt = ".csv";

            if (importDialog.ShowDialog() == true) 
            {
                if (settings.QuickSentences.Count > 0)
                {
                    MessageBoxResult answerClearExisting = Tools.ShowMessage(Properties.Resources.Message_CleanExistingListOfPhrases,
                            Tools.AssemblyProduct, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None);

                    if (answerClearExisting == MessageBoxResult.Yes)
                        settings.QuickSentences.Clear();
                }

                try
                {
                    // Uses the ANSI code page of the installed UI culture, the same encoding
                    // ExportSentences writes with, so an exported file reads back unchanged.
                    Encoding encoding = Encoding.GetEncoding(CultureInfo.InstalledUICulture.TextInfo.ANSICodePage);

                    List<string> items = LoadSentences(importDialog.FileName, encoding);

                    foreach (string item in items)
                        settings.QuickSentences.Add(item);

                    StringCollectionEditorPage page = SelectedPage as StringCollectionEditorPage;
                    // The phrase view is refreshed only when the phrases page is the one on
                    // screen.
                    if (page is SentencesSettingsPage)
                        page.View.Refresh();

                    IsChanged = true;

                    String message = String.Format(Properties.Resources.Message_ImportCompleteSuccessful, items.Count);

                    Tools.ShowMessage(message, Tools.AssemblyProduct, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
                }
                catch (Exception error)
                {
                    error.Data["FileName"] = Evrolor.OnlineConsultant.Common.SafeConverterObjectToString.ToString(importDialog.FileName);
                    EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, error);
                    Tools.ShowMessage(Properties.Resources.Message_ImportFailed, Tools.AssemblyProduct, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                }
            }
        }

        /// <summary>
        /// Writes all phrases to a CSV file, asking before overwriting an existing file; cancelling
        /// the overwrite shows a notice and writes nothing.
        /// </summary>
        public void ExportSentences()
        {
            SaveFileDialog exportDialog = new SaveFileDialog();
            exportDialog.Title = Properties.Resources.WindowTitle_Export;
            exportDialog.Filter = filter;
            exportDialog.CheckPathExists = true;
            exportDialog.CheckFileExists = false;
            exportDialog.DefaultExt = ".csv";            

            if (exportDialog.ShowDialog() == true)
            {
                try
                {
                    if (File.Exists(exportDialog.FileName))
                    {
                        string confirmationOverwritingFile = String.Format(Properties.Resources.Message_SelectedExportFileAlreadyExist, exportDialog.FileName);
                        MessageBoxResult messageBoxResult = Tools.ShowMessage(confirmationOverwritingFile,
                            Tools.AssemblyProduct, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel);

                        if (messageBoxResult == MessageBoxResult.Cancel)
                        {
                            Tools.ShowMessage(Properties.Resources.Message_ExportPhrasesCanceled, Tools.AssemblyProduct, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
                            return;
                        }
                    }

                    StringCollection items = PrepareSentencesCollection(settings.QuickSentences);

                    Encoding encoding = Encoding.GetEncoding(System.Globalization.CultureInfo.InstalledUICulture.TextInfo.ANSICodePage);

                    SaveSentences(exportDialog.FileName, items, encoding);

                    String message = String.Format(Properties.Resources.Message_ExportCompleteSuccessful, exportDialog.FileName);

                    Tools.ShowMessage(message, Tools.AssemblyProduct, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
                }
                catch (Exception error)
                {
                    error.Data["FileName"] = Evrolor.OnlineConsultant.Common.SafeConverterObjectToString.ToString(exportDialog.FileName);
                    EventTracer.TraceData(System.Diagnostics.TraceEventType.Error, 0, error);
                    Tools.ShowMessage(Properties.Resources.Message_ExportFailed, Tools.AssemblyProduct, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                }
            }
        }

        /// <summary>
        /// Returns a copy of the phrases in which bare "\n" breaks become Environment.NewLine. A
        /// phrase is converted only when it holds no full newline already: "a\nb" becomes "a\r\nb",
        /// while "a\r\nb\nc" is copied as it is.
        /// </summary>
        private StringCollection PrepareSentencesCollection(StringCollection collection)
        {
            StringCollection collectionStriped = new StringCollection();
            foreach (string sentence in collection)
            {
                if (sentence.Contains("\n") && !sentence.Contains(Environment.NewLine))
                    collectionStriped.Add(sentence.Replace("\n", Environment.NewLine));
                else
                    collectionStriped.Add(sentence);
            }
            return collectionStriped;
        }

        /// <summary>
        /// Every cell of every row becomes a separate phrase, so a row with two cells yields two
        /// phrases and empty rows add nothing.
        /// </summary>
        private List<string> LoadSentences(string path, Encoding encoding)
        {
            List<string> items = new List<string>();
            using (CsvReader reader = new CsvReader(path, encoding))
            {
                var rows = reader.ReadRowsToEnd();
                foreach (var row in rows)
                    foreach (string cell in row)
                        items.Add(cell);
            }
            return items;
        }

        /// <summary>
        /// Each phrase is written as a one-cell row; the second argument to CsvWriter is false, and
        /// the row order follows the collection.
        /// </summary>
        private void SaveSentences(string path, StringCollection collection, Encoding encoding)
        {
            using (CsvWriter writer = new CsvWriter(path, false, encoding))
            {
                foreach (string sentence in collection)
                {
                    CsvRow row = new CsvRow();
                    row.Add(sentence);
                    writer.WriteRow(row);
                }
            }
        }

        #endregion Public
        #endregion Methods

        #region Fields

        /// <summary>
        /// True while there are edits that have not been saved; it enables OK and triggers the
        /// prompt in OnClosing.
        /// </summary>
        private bool isChanged;
        /// <summary>
        /// True once Save has succeeded at least once during this window's lifetime.
        /// </summary>
        private bool isConfigChanged;

        #endregion Fields

        #region Properties
        #region Public

        public bool IsChanged
        {
            get { return isChanged; }
            protected set
            {
                isChanged = value;
            }
        }

        public bool IsConfigChanged
        {
            get { return isConfigChanged; }
            private set { isConfigChanged = value; }
        }

        #endregion Public
        #region Private

        /// <summary>
        /// Page stored in the selected item's Tag, or null when nothing is selected or the item
        /// carries no page, as with Debug.
        /// </summary>
        private Page SelectedPage
        {
            get { return pagesListBox.SelectedItem != null ? (pagesListBox.SelectedItem as ListBoxItem).Tag as Page : null; }
        }

        #endregion Private
        #endregion Properties

        #region EventHandlers
        #region Private

        /// <summary>
        /// Swaps the visible page and stops any notification sound playing from the page being
        /// left.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsInitialized)
                return;
            ShowPage((sender as ListBox).SelectedItem);

            if (AppManager.Instance.NotificationsPlayer.Source != null)
                AppManager.Instance.NotificationsPlayer.Stop();
        }      

        #region PhrasesManagement

        /// <summary>
        /// Clear is allowed only when an editor page is active and its list is not empty; otherwise
        /// CanExecute keeps its default of false.
        /// </summary>
        private void Clear_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            StringCollectionEditorPage page = SelectedPage as StringCollectionEditorPage;

            if (page != null)
                e.CanExecute = page.Sentences.Count() != 0;
        }

        private void Clear_Executed(object sender, ExecutedRoutedEventArgs e)
        {            
            // No is the default answer, so an accidental Enter does not wipe the list.
            MessageBoxResult result = Tools.ShowMessage(Properties.Resources.Message_ClearPhrasesList, Tools.AssemblyProduct, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            if (result == MessageBoxResult.Yes)
            {
                StringCollectionEditorPage page = SelectedPage as StringCollectionEditorPage;
                if (page is SentencesSettingsPage)
                    (DataContext as Settings).QuickSentences.Clear();
                else if (page != null)
                    (DataContext as Settings).CurrentSpellingDictionary.Clear();
                // The list of the active page is cleared through the settings object directly, so
                // the page view is refreshed by hand afterwards.
                IsChanged = true;

                if (page != null)
                    page.View.Refresh();
            }
        }

        private void Import_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Import is always available, even on pages that do not edit phrases.
            e.CanExecute = true;
        }

        private void Import_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ImportSentences();
            e.Handled = true;
        }

        /// <summary>
        /// Export needs at least one non-empty phrase; a list holding only the blank entry added by
        /// the New command cannot be exported.
        /// </summary>
        private void Export_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            StringCollectionEditorPage page = SelectedPage as StringCollectionEditorPage;

            if (page != null)
                e.CanExecute = page.Sentences.Where(item => !String.IsNullOrEmpty(item)).FirstOrDefault() != null;
        }

        private void Export_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExportSentences();
            e.Handled = true;
        }

        /// <summary>
        /// New is blocked while a blank phrase exists, so the list never holds more than one empty
        /// entry; RemoveEmptySentences relies on this because it removes only the first match.
        /// </summary>
        private void Add_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            StringCollectionEditorPage page = SelectedPage as StringCollectionEditorPage;

            if (page != null)
                e.CanExecute = page.Sentences.Where(item => String.IsNullOrEmpty(item)).FirstOrDefault() == null;

            e.Handled = true;
        }

        /// <summary>
        /// Adds a blank phrase, selects it and moves focus to the editor so the user can type its
        /// text right away.
        /// </summary>
        private void Add_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StringCollectionEditorPage page = SelectedPage as StringCollectionEditorPage;

            string emptySentence = String.Empty;
            //добавляем фразу

            if (page != null)
            {
                page.Add(emptySentence);
                page.SelectedSentence = emptySentence;

                //переносим фокус на TextBox а также отображаем фразу в правой части
                if (emptySentence == String.Empty)
                    page.FocusEditor();
                else
                    page.FocusList();

                IsChanged = true;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Remove is allowed whenever a phrase is selected, including the blank one.
        /// </summary>
        private void Remove_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            StringCollectionEditorPage page = SelectedPage as StringCollectionEditorPage;

            if (page != null)
                e.CanExecute = page.SelectedSentence != null;

            e.Handled = true;
        }

        private void Remove_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StringCollectionEditorPage page = SelectedPage as StringCollectionEditorPage;

            if (page != null)
            {
                page.RemoveSelected();
                page.Focus();
                IsChanged = true;
            }

            e.Handled = true;
        }

        #endregion PhrasesManagement

        /// <summary>
        /// OK stays disabled until something has been changed.
        /// </summary>
        private void Accept_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsChanged;

            e.Handled = true;
        }

        private void Accept_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The window closes only when saving succeeded; after a failure it stays open with the
            // edits kept.
            if (Save())
                try
                {
                    DialogResult = true;
                }
                catch (InvalidOperationException)
                {
                    Close(); // System.InvalidOperationException : DialogResult can be set only after Window is created and shown as dialog.
                }
        }

        /// <summary>
        /// Drops the blank entry left by the New command when the user never filled it in;
        /// StringCollection.Remove deletes only the first match.
        /// </summary>
        private void RemoveEmptySentences()
        {
            settings.QuickSentences.Remove(String.Empty);
        }

        private void Cancel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;

            e.Handled = true;
        }

        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old data context to the new one, so only
        /// the current settings object can mark the window as changed.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldData = e.OldValue as INotifyPropertyChanged;
            if (oldData != null)
                oldData.PropertyChanged -= new PropertyChangedEventHandler(DataContext_PropertyChanged);

            var newData = e.NewValue as INotifyPropertyChanged;
            if (newData != null)
                newData.PropertyChanged += new PropertyChangedEventHandler(DataContext_PropertyChanged);
        }

        private void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Settings that describe the interface itself, such as window geometry, do not count
            // as edits, so moving or resizing the window does not trigger a save prompt.
            if (!Settings.UserInterfaceSetting(e.PropertyName))
                IsChanged = true;
        }

        /// <summary>
        /// Validation errors from bound controls in the page bubble up to the frame; a message is
        /// shown when an error appears and nothing happens when it is cleared.
        /// </summary>
        private void activePageFrame_Error(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                Tools.ShowMessage(e.Error.ErrorContent.ToString(), Tools.AssemblyProduct, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None);
            }
        }
        #endregion Private
        #endregion EventHandlers
    }
}
