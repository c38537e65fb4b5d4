/*
 * Wraps another dictionary source and replaces each gzip-compressed pack resource URI it returns
 * with a file URI to a decompressed temporary copy. GetDictionariesUri asks the wrapped source,
 * inflates each URI not yet in the cache, and returns the file URIs in the wrapped source's order.
 * The cache maps each pack URI to its file URI, so each resource is unpacked once per instance.
 * ClearCache deletes those files and empties the map, and Dispose calls it before disposing the
 * wrapped source.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Resources;
using System.Globalization;
using System.Collections.Generic;

using PelsaVo.Shared;

namespace PeltaFen.OnlineConsultant.Spelling {
  public class DeflatedEmbeddedDictionarySource : DisposableObject, ISpellingDictionarySource {
    public DeflatedEmbeddedDictionarySource(ISpellingDictionarySource source) {
      if (source == null) {
        throw new ArgumentNullException();
      }
      this.Source = source;
    }

    public ISpellingDictionarySource Source { get; private set; }
    private Dictionary<Uri, Uri> _cache = new Dictionary<Uri, Uri>();

    protected virtual Uri Inflate(Uri source) {
      if (source == null) {
        throw new ArgumentNullException();
      }
      if (source.Scheme != "pack") {
        throw new InvalidOperationException();
      }

      string tempFile = Path.GetTempFileName();
      string resourceName = source.Segments[3];
      int index = resourceName.LastIndexOf('.');
      resourceName = resourceName.Substring(0, index);
      string resourceExt = Path.GetExtension(resourceName);
      string fullFileName = Path.ChangeExtension(tempFile, resourceExt);
      // GetTempFileName has already created an empty file, and File.Move fails if the renamed
      // target exists, so a leftover file with that name is removed first.
      if (File.Exists(fullFileName)) {
        File.Delete(fullFileName);
      }
      File.Move(tempFile, fullFileName);

      using (FileStream destination = new FileStream(fullFileName, 
                                                     FileMode.Open, 
                                                     FileAccess.Write,
                                                     FileShare.None)) {
        StreamResourceInfo resource = Application.GetResourceStream(source);
        using (Stream compressedStream = resource.Stream) {
          using (GZipStream uncompressedStream = new GZipStream(compressedStream, CompressionMode.Decompress)) {
            uncompressedStream.CopyTo(destination);
          }
        }
      }

      return new UriBuilder() {
        Scheme = Uri.UriSchemeFile,
        Host = null,
        Path = fullFileName }.Uri;
    }
    /// <summary>
    /// Turns each cached file URI back into a local path, cutting off the host part when the URI
    /// has one. A failure on one file is ignored so the rest are still deleted.
    /// </summary>
    public void ClearCache() {
      foreach (Uri resource in _cache.Values) {
        try {
          string path = resource.LocalPath;
          string host = resource.Host;
          string file;
          if (String.IsNullOrEmpty(host)) {
            file = path;
          } else {
            int index = path.IndexOf(host);
            file = path.Substring(index + host.Length + 1);
          }
          if (File.Exists(file)) {
            File.Delete(file);
          }
        } catch { }
      }
      _cache.Clear();
    }
    #region ISpellingDictionarySource Members

    public IEnumerable<Uri> GetDictionariesUri(CultureInfo culture) {
      IEnumerable<Uri> collection = Source.GetDictionariesUri(culture);
      LinkedList<Uri> result = new LinkedList<Uri>();
      foreach (Uri source in collection) {
        // Only the first request for a URI inflates it; later calls with any culture reuse the
        // same temp file.
        if (!_cache.ContainsKey(source)) {
          _cache[source] = Inflate(source);
        }
        result.AddLast(_cache[source]);
      }
      return result;
    }
    public bool HasDictionaries(CultureInfo culture) {
      return Source.HasDictionaries(culture);
    }
    #endregion

    /// <summary>
    /// Temp files are deleted and the wrapped source disposed on both the Dispose and finalizer
    /// paths; fields are cleared only when disposing.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (IsDisposed) {
        return;
      }

      ClearCache();
      if (Source is IDisposable) {
        IDisposable source = (IDisposable)Source;
        source.Dispose();
      }

      if (disposing) {
        _cache = null;
        Source = null;
      }
      base.Dispose(disposing);
    }
  }
}
