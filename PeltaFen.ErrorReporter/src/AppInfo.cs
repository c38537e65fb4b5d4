/*
 * Names the application an error report comes from: its product name, version and edition. Empty
 * is one shared instance that stands for "no application"; the report writers compare against it
 * by reference and then leave the application fields out.
 */
using System;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Сведения о приложении, отправляющем отчеты об ошибках.</summary>
    public class AppInfo
    {
        private static readonly AppInfo _Empty = new AppInfo();

        /// <summary>Возвращает пустой экземпляр сведений о приложении.</summary>
        public static AppInfo Empty
        {
            get { return _Empty; }
        }

        /// <summary>Получает или задает название приложения.</summary>
        public string Name { get; set; }
        /// <summary>Получает или задает версию приложения.</summary>
        public Version Version { get; set; }
        /// <summary>Получает или задает редакцию приложения.</summary>
        public string Edition { get; set; }
    } //AppInfo
} //namespace
