/*
 * Backs up or restores the spelling dictionaries of several cultures through one shared
 * DictionariesStorage, switching its Culture before each step. A failure for one culture is traced
 * with that culture attached, and the loop goes on to the next one. Restore looks only at the
 * newest backup: it is restored if valid, restored after a successful Fix, or otherwise deleted.
 */
namespace PeltaFen.OnlineConsultant.Spelling
{
    using System;

    using System.Collections.Generic;

    using Evrolor.OnlineConsultant.Common;

    using System.Diagnostics;

    using System.Globalization;

    using System.IO;

    using System.Linq;

    internal class DictionariesBackupRestoreHelper
    {
        private DictionariesStorage _storage;

        public DictionariesBackupRestoreHelper(DictionariesStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException();
            }

            _storage = storage;

            // The backup directory is created up front so that later backups have somewhere to
            // write.
            if (!Directory.Exists(storage.BackupDirectory))
            {
                Directory.CreateDirectory(storage.BackupDirectory);
            }
        }

        public void BackupSpellingDictionaries(IEnumerable<CultureInfo> cultures)
        {
            foreach (CultureInfo culture in cultures)
            {
                // Culture stays set to the last culture of the loop after it ends.
                _storage.Culture = culture;
                try
                {
                    _storage.Backup();
                }
                catch (Exception exception)
                {
                    // The culture is added to the exception's Data so the trace shows which
                    // culture failed.
                    exception.Data["Culture"] = SafeConverterObjectToString.ToString(culture);
                    EventTracer.TraceData(TraceEventType.Error, 0, exception);
                }
            }
        }

        public void RestoreSpellingDictionaries(IEnumerable<CultureInfo> cultures)
        {
            foreach (CultureInfo culture in cultures)
            {
                _storage.Culture = culture;
                try
                {
                    var backups = _storage.Backups.OrderByDescending(item => item.BackupDate);
                    var backup = backups.FirstOrDefault();
                    if (backup == null)
                    {
                        // A culture with no backups is skipped without any trace.
                        continue;
                    }

                    if (_storage.Validate(backup))
                    {
                        _storage.Restore(backup);
                    }
                    else if (_storage.Fix(backup))
                    {
                        _storage.Restore(backup);
                    }
                    else
                    {
                        _storage.Delete(backup);
                    }
                }
                catch (Exception exception)
                {
                    exception.Data["Culture"] = SafeConverterObjectToString.ToString(culture);
                    EventTracer.TraceData(TraceEventType.Error, 0, exception);
                }
            }
        }
    }
}
