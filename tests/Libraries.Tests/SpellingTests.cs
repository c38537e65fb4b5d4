/*
 * Tests of the spelling dictionaries (PeltaFen.OnlineConsultant.Spelling). WPF's
 * Application.GetResourceStream, which DeflatedEmbeddedDictionarySource unpacks the embedded
 * dictionary with, doesn't run on Mono, so the test reads the same entry from the assembly's WPF
 * resources and loads it as the spelling check does.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Resources;
using PeltaFen.OnlineConsultant.Spelling;
using Xunit;

namespace Libraries.Tests
{
	public class SpellingTests : IDisposable
	{
		private readonly CultureInfo _ru = new CultureInfo("ru");
		private readonly string _path = Path.GetTempFileName();

		static SpellingTests()
		{
			// A WPF program has the pack scheme registered by WPF itself; on Mono the test registers it.
			if (!UriParser.IsKnownScheme("pack"))
				UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
		}

		public void Dispose()
		{
			File.Delete(_path);
		}

		[Fact]
		public void EmbeddedDictionaryUnpacksToALoadableLexFile()
		{
			Uri uri = new EmbeddedDictionarySource().GetDictionariesUri(_ru).Single();
			string uriPath = Uri.UnescapeDataString(uri.AbsolutePath);
			string name = uriPath.Substring(uriPath.IndexOf(";component/") + ";component/".Length);

			var assembly = typeof(EmbeddedDictionarySource).Assembly;
			using (var resources = new ResourceSet(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
			using (var packed = new GZipStream((Stream)resources.GetObject(name.ToLowerInvariant()), CompressionMode.Decompress))
			using (var lex = File.Create(_path))
				packed.CopyTo(lex);

			var dictionary = new FileSpellingDictionary(_ru, _path);
			dictionary.Load();
			Assert.Contains("консультант", dictionary);
		}

		[Fact]
		public void CustomDictionariesAreAddedPerCulture()
		{
			var custom = new FileSpellingDictionary(_ru, _path) { "Пельтафен" };
			custom.Save();
			var source = new EmbeddedAndCustomDictionarySource(new EmbeddedDictionarySource());
			source.CustomDictionaries[_ru.Name] = new[] { new Uri(_path) };

			var uris = source.GetDictionariesUri(_ru).ToList();
			Assert.Equal(2, uris.Count);
			Assert.Equal(new Uri(_path), uris[1]);
			Assert.Empty(source.GetDictionariesUri(new CultureInfo("en")));
			Assert.False(source.HasDictionaries(new CultureInfo("en")));

			var loaded = new FileSpellingDictionary(_ru, uris[1].LocalPath);
			loaded.Load();
			Assert.Equal(new[] { "Пельтафен" }, loaded);
		}
	}
}
