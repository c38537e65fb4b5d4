/*
 * A word set that cannot be stored: both flags are false, and Load and Save always throw
 * NotSupportedException.
 */
using System;
using System.Globalization;

namespace PeltaFen.OnlineConsultant.Spelling {
  public class EmptySpellingDictionary : SpellingDictionary {
    public EmptySpellingDictionary(CultureInfo culture) : base(culture) {
      CanLoad = false;
      CanSave = false;
    }
    public override void Load() {
      throw new NotSupportedException();
    }

    public override void Save() {
      throw new NotSupportedException();
    }
  }
}
