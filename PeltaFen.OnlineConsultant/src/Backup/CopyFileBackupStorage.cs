/*
 * Backs up one file by copying it into BackupDirectory under a name made from the copy's date,
 * and restores a copy by copying it back over Source (making Source's folder when it is missing).
 * The backups are the files in BackupDirectory whose names the generator made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PeltaFen.Backup
{
    public class CopyFileBackupStorage : IBackupStorage
    {
        private readonly IBackupNameGenerator _nameGenerator;

        public CopyFileBackupStorage(IBackupNameGenerator nameGenerator)
        {
            if (nameGenerator == null)
                throw new ArgumentNullException("nameGenerator");

            _nameGenerator = nameGenerator;
        }

        /// <summary>
        /// The folder that holds the copies.
        /// </summary>
        public string BackupDirectory { get; set; }

        /// <summary>
        /// The file to back up.
        /// </summary>
        public string Source { get; set; }

        public string BackupDescription { get; set; }

        public IEnumerable<IBackup> Backups
        {
            get
            {
                if (!Directory.Exists(BackupDirectory))
                    return Enumerable.Empty<IBackup>();

                var result = new List<IBackup>();
                foreach (var path in Directory.GetFiles(BackupDirectory))
                {
                    DateTime date;
                    if (_nameGenerator.TryGetDate(Path.GetFileNameWithoutExtension(path), out date))
                        result.Add(new FileBackup(path, date, BackupDescription));
                }
                return result;
            }
        }

        public IBackup Backup()
        {
            var date = DateTime.Now;
            var path = Path.Combine(BackupDirectory, _nameGenerator.GetName(date) + Path.GetExtension(Source));
            File.Copy(Source, path, true);
            return new FileBackup(path, date, BackupDescription);
        }

        public void Restore(IBackup copy)
        {
            var directory = Path.GetDirectoryName(Source);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            File.Copy(GetFile(copy).Path, Source, true);
        }

        public bool Delete(IBackup copy)
        {
            if (!Exists(copy))
                return false;

            File.Delete(GetFile(copy).Path);
            return true;
        }

        public bool Exists(IBackup copy)
        {
            return File.Exists(GetFile(copy).Path);
        }

        public bool Validate(IBackup copy)
        {
            // A plain copy is whole as long as its file is there.
            return Exists(copy);
        }

        public bool Fix(IBackup copy)
        {
            // A missing copy can't be made again.
            return false;
        }

        private static FileBackup GetFile(IBackup copy)
        {
            var file = copy as FileBackup;
            if (file == null)
                throw new ArgumentException("Not a backup of this storage.", "copy");
            return file;
        }

        private class FileBackup : IBackup
        {
            public FileBackup(string path, DateTime backupDate, string description)
            {
                Path = path;
                BackupDate = backupDate;
                Description = description;
            }

            public string Path { get; private set; }

            public DateTime BackupDate { get; private set; }

            public string Description { get; private set; }
        }
    }
}
