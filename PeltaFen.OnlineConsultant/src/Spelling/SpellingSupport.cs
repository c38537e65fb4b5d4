/*
 * Decides whether the operating system's built-in spelling dictionaries cover a culture by looking
 * up its LCID in one of two fixed lists, chosen by the detected Windows and .NET versions.
 * XmlLanguageSource uses that answer to pick the spell-checking language, falling back to en-US.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using PeltaFen.OnlineConsultant;

namespace PeltaFen.OnlineConsultant.Spelling
{
	/// <summary>
	/// See MSDN for embeded .NET dictionaries support:
	/// https://msdn.microsoft.com/en-us/library/ms753957(v=vs.110).aspx#Windows
	/// </summary>
	class SpellingSupport
	{
		static int[] _supportedCulturesInDotNet40 = new int[] { 1033, 3082, 1031, 1036 };

		static int[] _supportedCulturesInDotNet461 = new int[] { 1, 2, 3, 5, 6, 7, 8, 9, 11, 12, 25, 1025, 1026, 1027,
			1029, 1030, 1031, 1032, 1033, 1035, 1036, 1037, 1040, 1043, 1044, 1045, 1046, 1048, 1049, 1050, 1051, 1053,
			1055, 1057, 1058, 1060, 1062, 1063, 1081, 2070, 3082, 1038, 1056, 1066, 1086, 1094, 1095, 1097, 1098, 1099,
			1100, 1102, 2057, 2117 };


		public static bool OsSupportEmbendedSpellingDictionariesForCurrentUiCulture() {
			return OsSupportEmbendedSpellingDictionariesForCulture(Thread.CurrentThread.CurrentUICulture);
		}

		public static bool OsSupportEmbendedSpellingDictionariesForCulture(CultureInfo culture) {
			//Only for Windows 8.1 or later and .NET 4.6.1 or later
			if (SystemInfo.WindowsVersion8_1AndHigher() && SystemInfo.DontNetVersion4_6_1AndHigher()) {
				// This branch is tried first, so when both version checks pass the shorter list is
				// never consulted.
				return _supportedCulturesInDotNet461.Contains(culture.LCID);
			}

			//Otherwise, with .NET 4.0 or later we only have the spelling dictionaries for
			//en-US, es-ES, de-DE, fr-FR
			if (SystemInfo.DontNetVersion4_0AndHigher()) {
				return _supportedCulturesInDotNet40.Contains(culture.LCID);
			}
			
			// Neither version check passed, so no culture is reported as supported.
			return false;
		}
	}

	class XmlLanguageSource
	{
		public XmlLanguage Language {
			get {
				CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
				// The culture is read on every get, so a change of the thread's UI culture shows
				// on the next read, and an unsupported culture yields en-US instead of a language
				// without a dictionary.
				if (SpellingSupport.OsSupportEmbendedSpellingDictionariesForCulture(culture)) {
					return XmlLanguage.GetLanguage(culture.IetfLanguageTag);
				}
				return XmlLanguage.GetLanguage("en-US");
			}
		}
	}
}
