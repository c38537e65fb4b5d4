/*
 * Contract for listing the dictionary URIs of a culture and reporting whether it has any.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

namespace PeltaFen.OnlineConsultant.Spelling {
  public interface ISpellingDictionarySource {
    IEnumerable<Uri> GetDictionariesUri(CultureInfo culture);
    bool HasDictionaries(CultureInfo culture);
  }
}
