/*
 * Keeps at most MaxCount backups in a storage: after each new backup the oldest ones beyond the
 * limit are deleted. Everything else is passed to the storage as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PeltaFen.Backup
{
    public class BackupCountController : IBackupStorage
    {
        private readonly IBackupStorage _storage;

        public BackupCountController(IBackupStorage storage)
        {
            if (storage == null)
                throw new ArgumentNullException("storage");

            _storage = storage;
            MaxCount = int.MaxValue;
        }

        public int MaxCount { get; set; }

        public IEnumerable<IBackup> Backups
        {
            get { return _storage.Backups; }
        }

        public IBackup Backup()
        {
            var result = _storage.Backup();
            var extra = _storage.Backups.OrderByDescending(item => item.BackupDate).Skip(MaxCount).ToList();
            foreach (var copy in extra)
                _storage.Delete(copy);
            return result;
        }

        public void Restore(IBackup copy)
        {
            _storage.Restore(copy);
        }

        public bool Delete(IBackup copy)
        {
            return _storage.Delete(copy);
        }

        public bool Exists(IBackup copy)
        {
            return _storage.Exists(copy);
        }

        public bool Validate(IBackup copy)
        {
            return _storage.Validate(copy);
        }

        public bool Fix(IBackup copy)
        {
            return _storage.Fix(copy);
        }
    }
}
