using System;
using System.Collections.Generic;
using System.Globalization;

namespace PeltaFen.OnlineConsultant.Spelling
{
    /// <summary>
    /// Provides access to a collection of spell checking dictionaries.
    /// </summary>
    public interface IDictionariesProvider : ISpellingDictionarySource
    {
        /// <summary>
        /// Provides dictionary by its URI.
        /// </summary>
        /// <param name="dictionaryUri">Dictionary URI.</param>
        SpellingDictionary GetDictionary(Uri dictionaryUri);

        /// <summary>
        /// Provides URI of a dictionary corresponding to the specified culture.
        /// </summary>
        /// <param name="culture">Culture information used for locating a dictionary.</param>
        Uri GetDefaultDictionaryUri(CultureInfo culture);

    }
}
