/*
 * Base word set for one culture. Being a HashSet, it collapses duplicate words. CanLoad and
 * CanSave tell callers whether the derived type's Load and Save may be called.
 */
using System.Globalization;
using System.Collections.Generic;

namespace PeltaFen.OnlineConsultant.Spelling {
  public abstract class SpellingDictionary : HashSet<string> {
    public SpellingDictionary(CultureInfo culture) {
      if (culture == null) {
        throw new System.ArgumentNullException();
      }
      this.Culture = culture;
    }
    public CultureInfo Culture { get; private set; }
    public bool CanLoad { get; protected set; }
    public bool CanSave { get; protected set; }

    public abstract void Load();
    public abstract void Save();
  }
}
