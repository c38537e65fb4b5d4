/*
 * Keeps the word set in a UTF-16 text file whose first line is "#LCID n", where n must equal
 * Culture.LCID, followed by one word per line. Load clears the set, reads the header, checks the
 * encoding and culture, then adds every non-empty line. Save overwrites the file with the header
 * and words. A null path becomes InvalidOperationException in both.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;

namespace PeltaFen.OnlineConsultant.Spelling {
  public class FileSpellingDictionary : SpellingDictionary {
    private const string _cultureIdPrefix = "#LCID";

    public FileSpellingDictionary(CultureInfo culture) : this(culture, null) {
    }
    public FileSpellingDictionary(CultureInfo culture, string filePath)
      : base(culture) {
      FilePath = filePath;
      CanLoad = true;
      CanSave = true;
    }

    public string FilePath { get; set; }

    private void CheckEncoding(StreamReader reader) {
      // StreamReader only detects the encoding from the byte order mark after its first read,
      // which is why Load calls this after reading the header. Any file without a little-endian
      // UTF-16 mark, such as UTF-8, is rejected.
      if (!Encoding.Unicode.Equals(reader.CurrentEncoding)) {
        throw new FormatException();
      }
    }
    /// <summary>
    /// The header is split on single spaces and must give exactly two parts starting with the
    /// prefix. A well-formed header for a different LCID throws InvalidOperationException instead
    /// of FormatException.
    /// </summary>
    private void ParseCultureId(string cultureId) {
      string[] parts = cultureId.Split(new char[] { ' ' });
      if (!CheckFormat(parts)) {
        throw new FormatException();
      }
      if (!CheckCulture(parts)) {
        throw new InvalidOperationException();
      }
    }
    private bool CheckFormat(string[] idParts) {
      return idParts.Length == 2 
             && idParts[0] == _cultureIdPrefix;
    }
    private bool CheckCulture(string[] idParts) {
      return Culture.LCID.ToString() == idParts[1];
    }

    private void ReadWords(StreamReader reader) {
      string line;
      while ((line = reader.ReadLine()) != null) {
        if (!String.IsNullOrEmpty(line)) {
          Add(line);
        }
      }
    }

    private void WriteCultureId(StreamWriter writer) {
      string cultureId = String.Format("{0} {1}",
                                       _cultureIdPrefix,
                                       Culture.LCID);
      writer.WriteLine(cultureId);
    }
    /// <summary>
    /// Counting down keeps the last word from getting a line break, so the file has no trailing
    /// empty line. With three words, the first two use WriteLine and the third uses Write. An empty
    /// set leaves only the header.
    /// </summary>
    private void WriteWords(StreamWriter writer) {
      int count = Count;
      foreach (string word in this) {
        if (--count > 0) {
          writer.WriteLine(word);
        } else {
          writer.Write(word);
        }
      }
    }

    #region SpellingDictionary Members
    
    public override void Load() {
      // Clearing first means old words are never mixed with the file's contents, even when loading
      // then fails.
      Clear();
      try {
        using (StreamReader reader = new StreamReader(FilePath, true)) {
          string cultureId = reader.ReadLine();

          CheckEncoding(reader);
          ParseCultureId(cultureId);

          ReadWords(reader);
        }
      } catch (ArgumentNullException) {
        throw new InvalidOperationException();
      }
    }
    public override void Save() {
      try {
        using (StreamWriter writer = new StreamWriter(FilePath, false, Encoding.Unicode)) {
          WriteCultureId(writer);
          WriteWords(writer);
        }
      } catch (ArgumentException) {
        throw new InvalidOperationException();
      }
    }
    #endregion
  }
}
