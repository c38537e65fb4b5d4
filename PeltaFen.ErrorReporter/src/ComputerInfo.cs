/*
 * A snapshot of the machine an error report comes from: the system version and UI culture, the
 * free physical memory in bytes, the number of processors and whether the system is 64-bit.
 * Current reads them anew on each call. Empty is one shared instance that stands for "no
 * computer"; the report writers compare against it by reference and then leave these fields out.
 */
using System;
using System.Globalization;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Сведения о вычислительной машине, на которой запущено приложение.</summary>
    public class ComputerInfo
    {
        private static readonly ComputerInfo _Empty = new ComputerInfo();

        private ComputerInfo()
        {
        } //constructor

        /// <summary>Возвращает пустой экземпляр сведений о вычислительной машине.</summary>
        public static ComputerInfo Empty
        {
            get { return _Empty; }
        }

        /// <summary>Возвращает сведения о текущей вычислительной машине.</summary>
        public static ComputerInfo Current
        {
            get
            {
                return new ComputerInfo()
                {
                    OSVersion = Environment.OSVersion,
                    OSCulture = CultureInfo.InstalledUICulture,
                    MemoryAvailable = (long)new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory,
                    ProcessorCount = Environment.ProcessorCount,
                    Is64BitOperatingSystem = Environment.Is64BitOperatingSystem
                };
            }
        }

        /// <summary>Возвращает версию операционной системы.</summary>
        public OperatingSystem OSVersion { get; private set; }
        /// <summary>Возвращает язык интерфейса операционной системы.</summary>
        public CultureInfo OSCulture { get; private set; }
        /// <summary>Возвращает объем свободной физической памяти в байтах.</summary>
        public long MemoryAvailable { get; private set; }
        /// <summary>Возвращает количество процессоров.</summary>
        public int ProcessorCount { get; private set; }
        /// <summary>Возвращает 'true' для 64-разрядной операционной системы.</summary>
        public bool Is64BitOperatingSystem { get; private set; }

        /// <summary>Возвращает название операционной системы, понятное человеку, или 'null'
        /// если оно не известно.</summary>
        public string OsVersionHumanReadable
        {
            get { return Tools.GetOsVersion(OSVersion, Tools.GetOsType()); }
        }
    } //ComputerInfo
} //namespace
