/*
 * Backs up the per-language custom spell-check dictionary by passing every IBackupStorage call to
 * an inner storage that is built on demand. The subclass builds that storage from the current
 * culture and two folders. Changing Culture, BackupDirectory or SourceDirectory therefore drops
 * the cached storage, and the next call rebuilds it with the new paths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using PeltaFen.Backup;
using PeltaFen.OnlineConsultant.Properties;
using System.Reflection;
using System.Threading;

namespace PeltaFen.OnlineConsultant.Spelling
{        
    internal abstract class DictionariesStorage: IBackupStorage
    {
        private string _BackupDirectory;
        private System.Globalization.CultureInfo _Culture;
        private string _SourceDirectory;
        private IBackupStorage _storage;

        private static DictionariesStorage _Default;

        /// <summary>
        /// Defaults are the current UI culture, a Dictionaries folder under local application data
        /// named by the company and product from Tools, and a Dictionaries folder beside the
        /// executable.
        /// </summary>
        public DictionariesStorage()
        {
            this._Culture = Thread.CurrentThread.CurrentUICulture;

            var result = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            result = Path.Combine(result, Tools.AssemblyCompany, Tools.AssemblyProduct, "Dictionaries"); 
            this._BackupDirectory = result;

            result = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            result = Path.Combine(result, "Dictionaries");
            this._SourceDirectory = result;
        }

        public CultureInfo Culture 
        {
            get
            {
                return this._Culture;
            }
            set
            {
                // CultureInfo has no == overload, so this compares references; a different
                // instance of the same culture still drops the cached storage, which costs only a
                // rebuild.
                if (this._Culture == value) return;
                this._Culture = value;
                this.UpdateStorageSettings();
            }
        }
        public string BackupDirectory
        {
            get
            {
                return this._BackupDirectory;
            }
            set
            {
                if (this._BackupDirectory == value) return;
                this._BackupDirectory = value;
                this.UpdateStorageSettings();
            }
        }
        public string SourceDirectory
        {
            get
            {
                return this._SourceDirectory;
            }
            set
            {
                if (this._SourceDirectory == value) return;
                this._SourceDirectory = value;
                this.UpdateStorageSettings();
            }
        }

        public static DictionariesStorage Default
        {
            get
            {
                // Created on first access and then shared; it is always the
                // DefaultDictionariesStorage subclass.
                if (_Default == null) _Default = new DefaultDictionariesStorage();
                return _Default;
            }           
        }        

        /// <summary>
        /// Only forgets the inner storage; GetStorage creates a fresh one with the current settings
        /// on its next call.
        /// </summary>
        protected void UpdateStorageSettings()
        {
            this._storage = null;
        }

        protected abstract IBackupStorage CreateAndInitializeStorage();

        #region IBackupStorage
        public IEnumerable<IBackup> Backups
        {
            get
            {
                return this.GetStorage().Backups;
            }
        }
        
        public IBackup Backup()
        {
            return this.GetStorage().Backup();
        }
        
        public void Restore(IBackup copy)
        {
            this.GetStorage().Restore(copy);
        }  

        public bool Delete(IBackup copy)
        {
            return this.GetStorage().Delete(copy);
        }

        public bool Exists(IBackup copy)
        {
            return this.GetStorage().Exists(copy);
        }

        public bool Validate(IBackup copy)
        {
            return this.GetStorage().Validate(copy);
        }

        public bool Fix(IBackup copy)
        {
            return this.GetStorage().Fix(copy);
        }
        #endregion

        /// <summary>
        /// Every IBackupStorage member goes through here, so settings changes take effect at the
        /// next operation and not before.
        /// </summary>
        private IBackupStorage GetStorage()
        {
            if (this._storage == null)
            {
                this._storage = this.CreateAndInitializeStorage();
            }
            return this._storage;
        }
    }

    sealed class DefaultDictionariesStorage: DictionariesStorage
    {        
        private const String DICT_FILE_NAME = "CustomDictionary.lex";

        #region Override DictionariesStorage
        protected override IBackupStorage CreateAndInitializeStorage()
        {
            var result = new CopyFileBackupStorage(new DateTimeNameGenerator());
            result.BackupDirectory = GetDestinationDirectory();
            // Creates the folder up front so that a newly chosen culture has its backup folder
            // before the first backup is written.
            if (!Directory.Exists(result.BackupDirectory)) Directory.CreateDirectory(result.BackupDirectory);

            result.Source = GetSourcePath();
            result.BackupDescription = Properties.Resources.Message_BackupDescription;

            return new BackupCountController(result) { MaxCount = 1 };
        }
        #endregion

        private string GetDestinationDirectory()
        {
            // With BackupDirectory <LocalAppData>\...\Dictionaries and culture ru-RU, backups go
            // to <LocalAppData>\...\Dictionaries\ru-RU.
            return Path.Combine(BackupDirectory, Culture.Name);
        }

        private string GetSourcePath()
        {
            // For culture ru-RU the source is <exe
            // folder>\Dictionaries\ru-RU\CustomDictionary.lex.
            return Path.Combine(SourceDirectory, Culture.Name, DICT_FILE_NAME);
        }
    }
}
