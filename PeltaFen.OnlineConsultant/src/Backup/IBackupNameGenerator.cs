/*
 * Names backup copies after the time they are made, and reads that time back from a name.
 */
using System;

namespace PeltaFen.Backup
{
    public interface IBackupNameGenerator
    {
        string GetName(DateTime backupDate);

        /// <summary>
        /// False for a name this generator didn't make.
        /// </summary>
        bool TryGetDate(string name, out DateTime backupDate);
    }
}
