/*
 * Turns the system's version number and the registry's product type into a readable Windows
 * edition name for error reports. GetOsType reads the ProductType value under the ProductOptions
 * key and maps it to an OsType, falling back to Unknown on any failure. GetOsVersion takes an
 * OperatingSystem value together with such an OsType and picks a name from the major and minor
 * version. When the type is neither WorkStation nor Server, the name lists both the client and the
 * server edition that share the version number.
 */
using System;

namespace PeltaFen.ErrorReporter
{
    internal static class Tools
    {
        /// <summary>
        /// Returns null when the platform is not Win32NT or the major/minor pair is not listed, for
        /// example 5.3 or 6.4, so callers must allow for a null name. Throws ArgumentNullException,
        /// with no parameter name, only for a null os.
        /// </summary>
        public static string GetOsVersion(OperatingSystem os, OsType type)
        {
            if (os == null)
                throw new ArgumentNullException();

            string osVersion = null;
            // Only the NT family is named; for any other PlatformID the method returns null.
            if (os.Platform == PlatformID.Win32NT)
            {
                switch (os.Version.Major)
                {
                    // Major 5: minors 0 and 1 give one name whatever the type; only minor 2
                    // depends on it, e.g. 5.2 with Server gives Windows Server 2003.
                    case 5:
                        switch (os.Version.Minor)
                        {
                            case 0:
                                osVersion = "Microsoft Windows 2000";
                                break;
                            case 1:
                                osVersion = "Microsoft Windows XP";
                                break;
                            case 2:
                                // Domen, Other and Unknown all take the default branch, so a 5.2
                                // system reported as Domen gets the combined name.
                                switch(type)
                                {
                                    case OsType.WorkStation:
                                        osVersion = "Microsoft Windows XP 64-Bit Edition";
										break;
                                    case OsType.Server:
                                        osVersion = "Windows Server 2003";
                                        break;
                                    default:
                                        osVersion = "Microsoft Windows XP 64-Bit Edition or Windows Server 2003";
                                        break;
                                }
                                break;
                        }
                        break;
                    case 6:
                        switch (os.Version.Minor)
                        {
                            case 0:
                                switch (type)
                                {
                                    case OsType.WorkStation:
                                        osVersion = "Windows Vista";
                                        break;
                                    case OsType.Server:
                                        osVersion = "Windows Server 2008";
                                        break;
                                    default:
                                        osVersion = "Windows Vista or Windows Server 2008";
                                        break;
                                }
                                break;
                            // Example: 6.1 with WorkStation yields Windows 7, with Server yields
                            // Windows Server 2008 R2, and with Domen yields Windows 7 or Windows
                            // Server 2008 R2.
                            case 1:
                                switch (type)
                                {
                                    case OsType.WorkStation:
                                        osVersion = "Windows 7";
                                        break;
                                    case OsType.Server:
                                        osVersion = "Windows Server 2008 R2";
                                        break;
                                    default:
                                        osVersion = "Windows 7 or Windows Server 2008 R2";
                                        break;
                                }
                                break;
                            case 2:
                                switch (type)
                                {
                                    case OsType.WorkStation:
                                        osVersion = "Windows 8";
                                        break;
                                    case OsType.Server:
                                        osVersion = "Windows Server 2012";
                                        break;
                                    default:
                                        osVersion = "Windows 8 or Windows Server 2012";
                                        break;
                                }
                                break;
                            // Minor 3 and minors 30 through 39 all map to the 8.1 / 2012 R2 names;
                            // any other minor under major 6 leaves the result null.
                            case 3:
                            case 30:
                            case 31:
                            case 32:
                            case 33:
                            case 34:
                            case 35:
                            case 36:
                            case 37:
                            case 38:
                            case 39:
                                switch (type)
                                {
                                    case OsType.WorkStation:
                                        osVersion = "Windows 8.1";
                                        break;
                                    case OsType.Server:
                                        osVersion = "Windows Server 2012 R2";
                                        break;
                                    default:
                                        osVersion = "Windows 8.1 or Windows Server 2012 R2";
                                        break;
                                }
                                break;
                        }
                        break;
                    // For major 10 the minor version is not checked, so 10.0 and any 10.x give the
                    // same names.
                    case 10:
                        switch (type)
                        {
                            case OsType.WorkStation:
                                osVersion = "Windows 10";
                                break;
                            case OsType.Server:
                                osVersion = "Windows Server Technical Preview";
                                break;
                            default:
                                osVersion = "Windows 10 or Windows Server Technical Preview";
                                break;
                        }
                        break;
                }
            }

            return osVersion;
        }

        /// <summary>
        /// Never throws: a missing key, a missing ProductType value (whose ToString call then
        /// fails) or a registry access error all end in the catch and leave the result Unknown.
        /// </summary>
        public static OsType GetOsType()
        {
            OsType result = OsType.Unknown;

            // Path relative to HKEY_LOCAL_MACHINE; OpenSubKey opens it read-only and returns null
            // when it does not exist.
            string registryKey = @"SYSTEM\CurrentControlSet\Control\ProductOptions";

            try
            {
                // The using block releases the key handle even when reading the value throws.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKey))
                {
                    if (key != null)
                    {
                        // The match is exact and case-sensitive; any value other than the three
                        // listed yields Other rather than Unknown.
                        switch (key.GetValue("ProductType").ToString())
                        {
                            case "WinNT":
                                result = OsType.WorkStation;
                                break;
                            case "LanmanNT":
                                result = OsType.Domen;
                                break;
                            case "ServerNT":
                                result = OsType.Server;
                                break;
                            default:
                                result = OsType.Other;
                                break;
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }
    }
}
