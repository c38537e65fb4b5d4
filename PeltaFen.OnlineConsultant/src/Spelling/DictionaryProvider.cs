/*
 * Supplies spelling dictionaries to WPF through one shared Instance. The static constructor fixes
 * the supported cultures, registers the Dictionaries property and then creates the Instance.
 * Construction picks a dictionary source, calls UpdateDictionaries and then prunes the registry.
 * UpdateDictionaries puts one custom .lex file for the neutral UI culture into the source's
 * CustomDictionaries and publishes the resulting URIs through Dictionaries. The load, save and
 * GetDictionary members find that same file again by rebuilding its URI, so every path to it goes
 * through CreateCustomDictionaryUri.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using PeltaFen.OnlineConsultant;

namespace PeltaFen.OnlineConsultant.Spelling
{
	public class DictionaryProvider : DependencyObject, IUpdatedSpellingDictionarySource, IDictionariesProvider, ISpellingDictionarySource, IDisposable
	{
		private EmbeddedAndCustomDictionarySource _dictionarySource;

		private static CultureInfo[] _SpellingCultures;

		public static DictionaryProvider Instance { get; private set; }

		protected bool IsDisposed { get; private set; }

		static DictionaryProvider()
		{
			// The order matters: the Instance constructor reaches UpdateDictionaries, which reads
			// _SpellingCultures and sets the Dictionaries property, so both must exist before
			// Instance is created.
			DictionaryProvider.DictionariesProperty = DependencyProperty.Register("Dictionaries", typeof(IEnumerable<Uri>), typeof(DictionaryProvider), new PropertyMetadata(new Uri[0]));
			DictionaryProvider.InitDictionaries();
			DictionaryProvider.Instance = new DictionaryProvider();
		}

		public DictionaryProvider()
		{
			this.Initialize();
			this.TryApplySpellingCheckPatch();
		}

		/// <summary>
		/// Throws only after Dispose has run; otherwise it does nothing.
		/// </summary>
		protected void CheckDisposed()
		{
			if (!this.IsDisposed)
			{
				return;
			}
			throw new ObjectDisposedException(this.ToString());
		}

		/// <summary>
		/// Missing paths are gathered first and removed afterwards, because removing items while
		/// the foreach runs would break the enumeration. Null or empty entries are kept.
		/// </summary>
		private void CheckDictionaryExistence(ICollection<string> pathCollection)
		{
			LinkedList<string> strs = new LinkedList<string>();
			foreach (string path in pathCollection)
			{
				if (string.IsNullOrEmpty(path) || File.Exists(path))
				{
					continue;
				}
				strs.AddLast(path);
			}
			foreach (string str in strs)
			{
				pathCollection.Remove(str);
			}
		}

		/// <summary>
		/// For "ru" this gives &lt;exe folder&gt;\Dictionaries\ru\CustomDictionary.lex.
		/// </summary>
		private static Uri CreateCustomDictionaryUri(string cultureName)
		{
			string[] executionDirectory = new string[3];
			executionDirectory[0] = Path.GetDirectoryName(Tools.ExecAssemblyLocation);
			executionDirectory[1] = "Dictionaries";
			executionDirectory[2] = string.Format("{0}\\CustomDictionary.lex", cultureName);
			string filePath = Path.Combine(executionDirectory);
			return new Uri(filePath);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The source is disposed whether the call comes from Dispose or from the finalizer, but
		/// the field is cleared only on the explicit path. Exceptions thrown by Disposed handlers
		/// are swallowed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (this._dictionarySource != null)
			{
				this._dictionarySource.Dispose();
			}
			if (disposing)
			{
				this._dictionarySource = null;
			}
			this.IsDisposed = true;
			if (this.Disposed != null)
			{
				try
				{
					this.Disposed(this, EventArgs.Empty);
				}
				catch
				{
				}
			}
		}

		public IEnumerable<Uri> GetDictionariesUri(CultureInfo culture)
		{
			if (culture == null)
			{
				throw new ArgumentNullException();
			}
			// Lookup uses the neutral culture, so en-US asks for "en".
			return this._dictionarySource.GetDictionariesUri(this.GetNeutralCulture(culture));
		}

		public Uri GetDefaultDictionaryUri(CultureInfo culture)
		{
			Uri item;
			if (culture == null)
			{
				throw new ArgumentNullException();
			}
			string cultureName = this.GetNeutralCulture(culture).Name;
			try
			{
				// Both a missing culture key and an empty URI list end up as ArgumentException.
				item = this._dictionarySource.CustomDictionaries[cultureName].First<Uri>();
			}
			catch
			{
				throw new ArgumentException();
			}
			return item;
		}

		public Uri GetDefaultCustomDictionaryForCurrentUICulture()
		{
			CultureInfo neutralUiCulture = this.GetNeutralCulture(Thread.CurrentThread.CurrentUICulture);
			Uri uri;
			try
			{
				// Only a missing key gives null here; an empty list would still throw from First.
				uri = this._dictionarySource.CustomDictionaries[neutralUiCulture.Name].First<Uri>();
			}
			catch (KeyNotFoundException)
			{
				uri = null;
			}
			return uri;
		}

		public SpellingDictionary GetDictionary(Uri dictionaryUri)
		{
			if (dictionaryUri == null)
			{
				throw new ArgumentNullException();
			}
			// Any URI other than a supported culture's custom file gives an empty
			// invariant-culture dictionary.
			string cultureName = this.FindCultureNameForDictionary(dictionaryUri);
			if (string.IsNullOrEmpty(cultureName))
			{
				return new EmptySpellingDictionary(CultureInfo.InvariantCulture);
			}
			return new FileSpellingDictionary(new CultureInfo(cultureName), dictionaryUri.LocalPath);
		}

		private string FindCultureNameForDictionary(Uri dictionaryUri)
		{
			CultureInfo[] _SpellingCultures = DictionaryProvider._SpellingCultures;
			for (int i = 0; i < _SpellingCultures.Length; i++)
			{
				CultureInfo culture = _SpellingCultures[i];
				if (dictionaryUri.Equals(DictionaryProvider.CreateCustomDictionaryUri(culture.Name)))
				{
					return culture.Name;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// A specific culture maps to its parent, for example ru-RU to ru; a culture that is
		/// already neutral is returned unchanged.
		/// </summary>
		private CultureInfo GetNeutralCulture(CultureInfo culture)
		{
			if (!culture.IsNeutralCulture)
			{
				return culture.Parent;
			}
			return culture;
		}

		public bool HasDictionaries(CultureInfo culture)
		{
			if (culture == null)
			{
				return false;
			}
			culture = this.GetNeutralCulture(culture);
			return this._dictionarySource.HasDictionaries(culture);
		}

		/// <summary>
		/// Gives an empty collection when the current UI culture has no custom dictionary
		/// registered.
		/// </summary>
		public StringCollection LoadDefaultDictionaryForCurrentUICulture()
		{
			StringCollection collection = new StringCollection();
			Uri defaultCustomDictionaryUri = this.GetDefaultCustomDictionaryForCurrentUICulture();
			if (defaultCustomDictionaryUri == null)
			{
				return collection;
			}
			SpellingDictionary targetDictionary = DictionaryProvider.Instance.GetDictionary(defaultCustomDictionaryUri);
			targetDictionary.Load();
			// The loaded dictionary is enumerated as a HashSet<string> of words.
			foreach (string word in targetDictionary)
			{
				collection.Add(word);
			}
			return collection;
		}

		private void PatchSpellingCheckInDotNet4_6_1()
		{
			using (RegistryKey regKey = Registry.CurrentUser)
			{
				using (RegistryKey spellingDictKey = regKey.OpenSubKey("Software\\Microsoft\\Spelling\\Dictionaries", true))
				{
					if (spellingDictKey != null)
					{
						// Only a multi-string value is processed; any other stored type, or the
						// string.Empty default, is left alone.
						object unknown = spellingDictKey.GetValue("_Global_", string.Empty);
						string[] scriptList = unknown as string[];
						if (scriptList != null)
						{
							LinkedList<string> pathList = new LinkedList<string>(scriptList);
							int oldCount = pathList.Count;
							this.CheckDictionaryExistence(pathList);
							// The value is rewritten only when at least one missing file was
							// dropped.
							if (oldCount != pathList.Count)
							{
								spellingDictKey.SetValue("_Global_", pathList.ToArray<string>());
							}
						}
					}
				}
			}
		}

		private void TryApplySpellingCheckPatch()
		{
			// Runs only when the OS has built-in dictionaries for the UI culture. Failures are
			// traced rather than thrown, so construction still finishes.
			if (SpellingSupport.OsSupportEmbendedSpellingDictionariesForCurrentUiCulture())
			{
				try
				{
					this.PatchSpellingCheckInDotNet4_6_1();
				}
				catch (Exception exc)
				{
					EventTracer.TraceData(TraceEventType.Error, 0, exc);
				}
			}
		}

		public void SaveDefaultDictionaryForCurrentUICulture(StringCollection collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException();
			}
			Uri defaultCustomDictionaryUri = this.GetDefaultCustomDictionaryForCurrentUICulture();
			if (defaultCustomDictionaryUri == null)
			{
				return;
			}
			// Load is not called before the words are added, so the set holds only the words from
			// the collection when Save runs.
			SpellingDictionary targetDictionary = DictionaryProvider.Instance.GetDictionary(defaultCustomDictionaryUri);
			foreach (string word in collection)
			{
				targetDictionary.Add(word);
			}
			targetDictionary.Save();
		}

		public static readonly DependencyProperty DictionariesProperty;

		public static IEnumerable<CultureInfo> SpellingCultures
		{
			get
			{
				return DictionaryProvider._SpellingCultures;
			}
		}

		public IEnumerable<Uri> Dictionaries
		{
			get
			{
				return (IEnumerable<Uri>)base.GetValue(DictionaryProvider.DictionariesProperty);
			}
			private set
			{
				base.SetValue(DictionaryProvider.DictionariesProperty, value);
			}
		}

		private static void InitDictionaries()
		{
			// Only these two neutral cultures ever get a custom dictionary file.
			DictionaryProvider._SpellingCultures = new CultureInfo[] { new CultureInfo("ru"), new CultureInfo("en") };
		}

		private void Initialize()
		{
			// Without OS support, an EmbeddedDictionarySource is wrapped in a
			// DeflatedEmbeddedDictionarySource and used as the base of the combined source.
			if (!SpellingSupport.OsSupportEmbendedSpellingDictionariesForCurrentUiCulture())
			{
				this._dictionarySource = new EmbeddedAndCustomDictionarySource(new DeflatedEmbeddedDictionarySource(new EmbeddedDictionarySource()));
			}
			else
			{
				this._dictionarySource = new EmbeddedAndCustomDictionarySource();
			}
			this.UpdateDictionaries();
		}

		~DictionaryProvider()
		{
			this.Dispose(false);
		}

		public void UpdateDictionaries()
		{
			CultureInfo neutralUiCulture = this.GetNeutralCulture(Thread.CurrentThread.CurrentUICulture);
			// For a supported culture, the list is replaced by a single custom URI each time this
			// runs. Other cultures get no custom entry and keep only what the source itself
			// provides.
			if (DictionaryProvider._SpellingCultures.Contains<CultureInfo>(neutralUiCulture))
			{
				this._dictionarySource.CustomDictionaries[neutralUiCulture.Name] = new List<Uri>()
					{
						CreateCustomDictionaryUri(neutralUiCulture.Name)
					};
			}
			// Setting the property publishes the URIs to anything bound to Dictionaries.
			this.Dictionaries = this._dictionarySource.GetDictionariesUri(neutralUiCulture);
		}

		public event EventHandler Disposed;
	}
}
