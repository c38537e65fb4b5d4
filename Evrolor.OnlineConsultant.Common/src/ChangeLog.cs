/*
 * Reads a changelog XML document from a stream into a list of releases, newest date first, each
 * holding its visible news entries. The constructor parses the whole document at once and keeps
 * it, so that Include elements can pull news from other releases matched by version and,
 * optionally, date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Evrolor.OnlineConsultant.Common
{
	public class ChangeLog
	{
		public ChangeLog(Stream stream)
		{
			Releases = new List<Release>();
			this.Parse(stream);
		}

		public CultureInfo Language { get; private set; }
		public List<Release> Releases { get; private set; }

		private void Parse(Stream stream)
		{
			var settings = new XmlReaderSettings
			{
				DtdProcessing = DtdProcessing.Parse,
				XmlResolver = null
			};
			using (var reader = XmlReader.Create(stream, settings))
			{
				this.xdoc = XDocument.Load(reader);
			}
			// Throws if the root is not ChangeLog or lacks a Language attribute.
			Language = new CultureInfo(
				xdoc.Element("ChangeLog").Attribute("Language").Value
			);

			Release release;

			// Descendants finds Release elements at any depth, and sorting parses each Date, so a
			// missing or unparsable date throws.
			foreach (var xelement in xdoc.Descendants("Release").OrderByDescending((item) => DateTime.Parse(item.Attribute("Date").Value)))
			{
				release = Parse(xelement);
				AddIncludes(release, xelement.Elements("Include"));
				Releases.Add(release);
			}

		}

		private XDocument xdoc;

		private Release Parse(XElement xelement)
		{
			var isDebug = xelement.Attribute("Debug");
			var r = new Release {
				Version = new Version(xelement.Attribute("Version").Value),
				Date = DateTime.Parse(xelement.Attribute("Date").Value),
				IsDebug = isDebug != null ? bool.Parse(isDebug.Value) : false,
				News =
					xelement.Descendants("New").Where(e => {
						var hidden = e.Attribute("Hidden");
						// An entry is dropped only when Hidden reads true in any letter case; an
						// absent attribute or any other value keeps it.
						return !(hidden != null && hidden.Value.ToLower() == "true");
					}).Select((e) => e.Value).ToList()
			};
			return r;
		}

		private void AddIncludes(Release release, IEnumerable<XElement> includes)
		{
			foreach (var include in includes)
			{
				var xrelease = xdoc.Descendants("Release")
					.Where((item) => item.Attribute("Version").Value == include.Attribute("Version").Value);

				var fromAttr = include.Attribute("From");
				if (fromAttr != null)
					xrelease = xrelease.Where((item) => item.Attribute("Date").Value == fromAttr.Value);

				// SingleOrDefault throws when several releases remain, for example two with the
				// same version and no From; if none matches, the include is skipped.
				var xinclude = xrelease.SingleOrDefault();
				if (xinclude != null)
					IncludeRelease(release, Parse(xinclude));
			}
		}

		private void IncludeRelease(Release destination, Release source)
		{
			// Only news is merged; includes declared by the source release are not followed.
			destination.News.AddRange(source.News);
		}
	}

	public class Release
	{
		public Version Version { get; set; }
		public DateTime Date { get; set; }
		public bool IsDebug { get; set; }
		public List<String> News { get; set; }
	}
}
