/*
 * Shortcuts of an application installed by ClickOnce. The installation puts the application
 * reference (<Product>.appref-ms) in the Start menu under the company's folder; a copy of it in
 * another folder (such as Startup) starts the application the same way.
 */
using System;
using System.IO;
using System.Reflection;

namespace PelsaVo.Shared.ClickOnce
{
    public static class Tools
    {
        private const string SHORTCUT_EXTENSION = ".appref-ms";

        /// <summary>
        /// Путь к ярлыку приложения в указанной папке.
        /// </summary>
        public static string GetShortcutPath(string folder)
        {
            return Path.Combine(folder, GetProduct() + SHORTCUT_EXTENSION);
        }

        /// <summary>
        /// Создает по указанному пути копию ярлыка, установленного в меню "Пуск".
        /// </summary>
        public static void CreateClickOnceShortcut(string path)
        {
            var programs = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            var installed = GetShortcutPath(Path.Combine(programs, GetCompany()));
            File.Copy(installed, path, true);
        }

        private static Assembly GetAssembly()
        {
            return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        }

        private static string GetProduct()
        {
            var attribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(GetAssembly(), typeof(AssemblyProductAttribute));
            return (attribute != null && !string.IsNullOrEmpty(attribute.Product)) ? attribute.Product : GetAssembly().GetName().Name;
        }

        private static string GetCompany()
        {
            var attribute = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(GetAssembly(), typeof(AssemblyCompanyAttribute));
            return attribute != null ? attribute.Company : string.Empty;
        }
    }
}
