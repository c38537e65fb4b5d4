/*
 * Contract for splitting a string, either whole or within a start index and count, into pieces.
 */
using System.Collections.Generic;

namespace PeltaFen.OnlineConsultant.Spelling {
  public interface ITextSplitter {
    IEnumerable<string> Split(string text);
    IEnumerable<string> Split(string text, int startIndex, int count);
  }
}
