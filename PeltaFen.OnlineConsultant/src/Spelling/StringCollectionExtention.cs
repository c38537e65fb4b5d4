/*
 * Copies words in either direction between a StringCollection and a culture's default spelling
 * dictionary, which is obtained from an IDictionariesProvider.
 */
namespace PeltaFen.OnlineConsultant.Spelling
{
    using System;

    using System.Collections.Specialized;

    using System.Globalization;

    internal static class StringCollectionExtention
    {
        public static bool LoadFrom(this StringCollection collection, IDictionariesProvider dictionariesProvider, CultureInfo culture)
        {
            if (!dictionariesProvider.HasDictionaries(culture))
            {
                // With no dictionaries for the culture, nothing is read and the collection is left
                // untouched.
                return false;
            }

            Uri uri = dictionariesProvider.GetDefaultDictionaryUri(culture);
            SpellingDictionary dictionary = dictionariesProvider.GetDictionary(uri);
            if (dictionary.CanLoad)
            {
                dictionary.Load();
                foreach (string item in dictionary)
                {
                    // Words are appended with no duplicate check, and existing entries are kept.
                    collection.Add(item);
                }
            }

            // False here means the dictionary could not be loaded and nothing was added.
            return dictionary.CanLoad;
        }

        public static bool SaveTo(this StringCollection collection, IDictionariesProvider dictionariesProvider, CultureInfo culture)
        {
            if (!dictionariesProvider.HasDictionaries(culture))
            {
                return false;
            }

            Uri uri = dictionariesProvider.GetDefaultDictionaryUri(culture);
            SpellingDictionary dictionary = dictionariesProvider.GetDictionary(uri);
            if (dictionary.CanSave)
            {
                foreach (string item in collection)
                {
                    dictionary.Add(item);
                }

                // The dictionary is saved once, after every word from the collection has been
                // added.
                dictionary.Save();
            }

            return dictionary.CanSave;
        }
    }
}
