/*
 * Combines an optional wrapped source with extra dictionary URIs registered per culture name.
 * GetDictionariesUri returns the wrapped source's URIs first, then the extra ones for that
 * culture. A culture counts as having dictionaries if either side has them. Disposing also
 * disposes the wrapped source when it is disposable.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

using PelsaVo.Shared;

namespace PeltaFen.OnlineConsultant.Spelling {
  public class EmbeddedAndCustomDictionarySource : DisposableObject, ISpellingDictionarySource {
    public EmbeddedAndCustomDictionarySource()
      : this(null) {
    }
    public EmbeddedAndCustomDictionarySource(ISpellingDictionarySource source) {
      Source = source;
      CustomDictionaries = new Dictionary<string, ICollection<Uri>>();
    }
    /// <summary>
    /// Keys are compared with CultureInfo.Name exactly, so entries under "ru" are not returned for
    /// "ru-RU". A key with an empty collection still makes HasDictionaries return true.
    /// </summary>
    public IDictionary<string, ICollection<Uri>> CustomDictionaries { get; private set; }
    public ISpellingDictionarySource Source { get; private set; }

    #region ISpellingDictionarySource Members

    public IEnumerable<Uri> GetDictionariesUri(CultureInfo culture) {
      if (culture == null) {
        throw new ArgumentNullException();
      }

      LinkedList<Uri> result = new LinkedList<Uri>();
      if (Source != null) {
        foreach (Uri uri in Source.GetDictionariesUri(culture)) {
          result.AddLast(uri);
        }
      }

      string name = culture.Name;
      if (CustomDictionaries.ContainsKey(name)) {
        foreach (Uri uri in CustomDictionaries[name]) {
          result.AddLast(uri);
        }
      }

      return result;
    }
    /// <summary>
    /// A null culture gives false here, while GetDictionariesUri throws for it.
    /// </summary>
    public bool HasDictionaries(CultureInfo culture) {
      if (culture == null) {
        return false;
      }

      bool containsCustomDict = CustomDictionaries.ContainsKey(culture.Name);
      bool hasEmbeddedDicts = Source != null && Source.HasDictionaries(culture);
      return containsCustomDict || hasEmbeddedDicts;
    }

    #endregion

    protected override void Dispose(bool disposing) {
      if (IsDisposed) {
        return;
      }

      if (disposing && Source != null && Source is IDisposable) {
        IDisposable source = (IDisposable)Source;
        source.Dispose();
      }

      if (disposing) {
        Source = null;
        CustomDictionaries = null;
      }
      base.Dispose(disposing);
    }
  }
}
