/*
 * One backup copy kept by an IBackupStorage.
 */
using System;

namespace PeltaFen.Backup
{
    public interface IBackup
    {
        /// <summary>
        /// When the copy was made.
        /// </summary>
        DateTime BackupDate { get; }

        /// <summary>
        /// What the copy holds.
        /// </summary>
        string Description { get; }
    }
}
