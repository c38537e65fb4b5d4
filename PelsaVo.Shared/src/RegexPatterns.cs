/*
 * Regular expressions shared by the input filters of the settings pages.
 */
using System.Text.RegularExpressions;

namespace PelsaVo.Shared
{
	public static class RegexPatterns
	{
		/// <summary>
		/// Matches text made of decimal digits only.
		/// </summary>
		public static readonly Regex DigitsPattern = new Regex(@"^\d+$");
	}
}
