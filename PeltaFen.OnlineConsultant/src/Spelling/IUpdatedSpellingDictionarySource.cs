using PeltaFen.OnlineConsultant.Spelling;

namespace PeltaFen.OnlineConsultant.Spelling
{
    /// <summary>
    /// Provides access to a collection of up-to-date spelling dictionaries.
    /// </summary>
    internal interface IUpdatedSpellingDictionarySource : ISpellingDictionarySource
    {
        /// <summary>
        /// Attempts to update dictionary collection locally or via Internet.
        /// </summary>
        void UpdateDictionaries();
    }
}
