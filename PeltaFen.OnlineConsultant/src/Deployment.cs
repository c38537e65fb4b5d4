/*
 * Keeps a temporary directory named after the assembly company under the system temp path and
 * manages a ClickOnce shortcut in the user's Startup folder.
 */
using PelsaVo.Shared.ClickOnce;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace PeltaFen.OnlineConsultant
{
    /// <summary>
    /// Развертывание приложения.
    /// </summary>
    internal class Deployment
    {
        static Deployment()
        {
            // The directory is created when the type is first used, so TempDirectory exists before
            // any member reads it.
            TempDirectory = Path.Combine(Path.GetTempPath(), Tools.AssemblyCompany);

            if(!Directory.Exists(TempDirectory))
                Directory.CreateDirectory(TempDirectory);
        }

        /// <summary>
        /// Получает путь к директории временных файлов программы.
        /// </summary>
        public static string TempDirectory { get; private set; }

        /// <summary>
        /// Очищает директорию временных файлов.
        /// </summary>
        public static void ClearTempDirectory()
        {
            // Only files directly inside are deleted, and subdirectories and their contents stay.
            // The Any check skips the deletion when the directory is empty.
            if (Directory.Exists(TempDirectory) && Directory.EnumerateFileSystemEntries(TempDirectory).Any())
            {
                Array.ForEach(Directory.GetFiles(TempDirectory), File.Delete);
            }
        }

        /// <summary>
        /// Создает ярлык для автозапуска.
        /// </summary>
        public static void CreateAutorunLabel()
        {
            // The shortcut path is built the same way here and in DeleteAutorunLabel, so both act
            // on the same file.
            var label = PelsaVo.Shared.ClickOnce.Tools.GetShortcutPath(Environment.GetFolderPath(Environment.SpecialFolder.Startup));

            // An existing shortcut is left as it is, so calling this again creates nothing.
            if (!File.Exists(label))
                PelsaVo.Shared.ClickOnce.Tools.CreateClickOnceShortcut(label);
        }

        /// <summary>
        /// Удаляет ярлык в директории автозагрузки.
        /// </summary>
        public static void DeleteAutorunLabel()
        {
            var label = PelsaVo.Shared.ClickOnce.Tools.GetShortcutPath(Environment.GetFolderPath(Environment.SpecialFolder.Startup));

            // Without a shortcut this does nothing, so it is fine to call more than once.
            if (File.Exists(label))
                File.Delete(label);
        }
    }
}
