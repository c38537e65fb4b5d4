/*
 * A place that makes backup copies of one source, lists them and puts one back.
 */
using System.Collections.Generic;

namespace PeltaFen.Backup
{
    public interface IBackupStorage
    {
        IEnumerable<IBackup> Backups { get; }

        /// <summary>
        /// Makes a new copy of the source.
        /// </summary>
        IBackup Backup();

        /// <summary>
        /// Puts the copy back in place of the source.
        /// </summary>
        void Restore(IBackup copy);

        bool Delete(IBackup copy);

        bool Exists(IBackup copy);

        /// <summary>
        /// Whether the copy can be restored.
        /// </summary>
        bool Validate(IBackup copy);

        /// <summary>
        /// Tries to make an invalid copy restorable; false when it can't.
        /// </summary>
        bool Fix(IBackup copy);
    }
}
