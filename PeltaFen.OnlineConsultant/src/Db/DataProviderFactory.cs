/*
 * Supplies the single shared entry point for database work. The first read of Instance builds an
 * AsyncDataProviderFactory that carries a new TaskManager. Callers then ask that object for
 * DataProvider objects through NewProvider, which subclasses may override.
 */
using System;

namespace PeltaFen.OnlineConsultant.Db
{
    /// <summary>
    /// Предоставляет объекты для взаимодействия с базой данных
    /// </summary>
    internal class DataProviderFactory : IDisposable
    {
        #region Instance
        private static DataProviderFactory _Instance;
        private static readonly object _InstanceLock = new object();

        /// <summary>
        /// Получает объект взаимодействия с базой данных
        /// </summary>
        public static DataProviderFactory Instance
        {
            get
            {
                // The instance is built on the first read and reused for every later call.
                lock (_InstanceLock)
                {
                    if (_Instance == null)
                        CreateInstance();
                    return _Instance;
                }
            }
        }

        private static void CreateInstance()
        {
            _Instance = new AsyncDataProviderFactory
                            {AsyncTaskManager = new TaskManager()};
        }
        #endregion

        /// <summary>
        /// Создает новый экземпляр объекта взаимодействия с базой данных
        /// </summary>
        public virtual DataProvider NewProvider()
        {
            // Each call returns a separate provider, and the base type keeps no reference to it.
            return new DataProvider();
        }

        /// <summary>
        /// Освобождает все ресурсы, занятые объектом
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            // Dispose(bool) is empty here, so disposing only has an effect in subclasses that
            // override it.
            Dispose(true);
        }

        /// <summary>
        /// Освобождает все ресурсы, занятые объектом
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Освобождает ресурсы при сборке мусора
        /// </summary>
        ~DataProviderFactory()
        {
            Dispose(false);
        }
    }
}
