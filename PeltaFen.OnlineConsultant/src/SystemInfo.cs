/*
 * Static checks that compare the runtime and operating system versions against fixed minimums.
 */
using System;


namespace PeltaFen.OnlineConsultant
{

    /// <summary>
    /// Класс отвечает за получение информации о операционной системе и установленной платформе .NET.
    /// </summary>
    class SystemInfo
    {

        public static bool DontNetVersion4_6_1AndHigher()
        {
            // Uses the .NET Version ordering: component by component, with unset components
            // counted as lower than any set one.
            var minVersion = new Version(4, 0, 30319, 42000);
            var actualVersion = Environment.Version;

            return (actualVersion >= minVersion);
        }

        public static bool DontNetVersion4_0AndHigher()
        {
            var minVersion = new Version(4, 0);
            var actualVersion = Environment.Version;

            return (actualVersion >= minVersion);
        }


        public static bool WindowsVersion8_1AndHigher()
        {
            var minVersion = new Version(6, 3);
            var actualVersion = Environment.OSVersion.Version;

            // Example: OS 6.3.9600 is greater than 6.3 because the build is set and 6.3's is not;
            // 6.2.9200 is smaller.
            return (actualVersion > minVersion);
        }
    }
}
