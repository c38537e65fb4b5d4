/*
 * Maps culture names to compressed dictionary resource names and builds absolute pack URIs to
 * them. Only "ru" is registered, with one file. A culture with no entry yields an empty list, and
 * HasDictionaries reports false for it.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

namespace PeltaFen.OnlineConsultant.Spelling {
  public class EmbeddedDictionarySource : ISpellingDictionarySource {
    private const string _uri_pattern = @"pack://application:,,,/{0};component/{1}/{2}";

    private Dictionary<string, string[]> _dict_names = new Dictionary<string, string[]>();

    public EmbeddedDictionarySource() {
      InitDictNames();
    }

    private void InitDictNames() {
      _dict_names["ru"] = new string[] { "ru.lex.gz" };
    }
    /// <summary>
    /// Returning early leaves the collection untouched for unknown cultures.
    /// </summary>
    protected virtual void BuildDictionaryCollection(CultureInfo culture, ICollection<Uri> collection) {
      string[] fileNames;
      if (!_dict_names.TryGetValue(culture.Name, out fileNames)) {
        return;
      }

      IEnumerable<Uri> uriList = fileNames.Select(item => new Uri(string.Format(_uri_pattern,
                                                                             this.GetType().Assembly.GetName().Name,
                                                                             culture.Name,
                                                                             item),
                                                               UriKind.Absolute));
      foreach (Uri uri in uriList) {
        collection.Add(uri);
      }
    }
    #region ISpellingDictionaryCultureSource Members

    public IEnumerable<Uri> GetDictionariesUri(CultureInfo culture) {
      if (culture == null) {
        throw new ArgumentNullException();
      }

      LinkedList<Uri> result = new LinkedList<Uri>();
      BuildDictionaryCollection(culture, result);
      return result;
    }
    public virtual bool HasDictionaries(CultureInfo culture) {
      return culture != null
             && _dict_names.ContainsKey(culture.Name);
    }
    #endregion
  }
}
