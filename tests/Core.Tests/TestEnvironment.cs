/*
 * What the program's start-up provides and the tests need before they touch its classes: the
 * DataDirectory where EventTracer keeps its reports, and (Mono having no WPF) the enums of
 * PresentationFramework that the settings class names.
 */
using System;
using System.IO;

namespace Core.Tests
{
    internal static class TestEnvironment
    {
        private static bool _initialized;

        public static void Init()
        {
            lock (typeof(TestEnvironment))
            {
                if (_initialized) return;
                WpfEnums.Install();
                var dataDirectory = Path.Combine(Path.GetTempPath(), "Core.Tests");
                Directory.CreateDirectory(dataDirectory);
                AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
                _initialized = true;
            }
        }
    }
}
