/*
 * Tests of the CSV reader and writer (PeltaFen.IO), which the program uses to export and import
 * its quick phrases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PeltaFen.IO;
using Xunit;

namespace Libraries.Tests
{
	public class CsvTests
	{
		private static CsvReader Reader(string text)
		{
			// An explicit comma separator keeps these inputs independent of the culture's default
			// separator.
			return new CsvReader(new MemoryStream(Encoding.UTF8.GetBytes(text))) { Separator = "," };
		}

		[Fact]
		public void WriterRowsReadBackByReader()
		{
			string path = Path.GetTempFileName();
			var rows = new List<CsvRow>
			{
				new CsvRow(new[] { "Здравствуйте!", "a" + CultureSeparator() + "b", "say \"hi\"", "last" }),
				new CsvRow(new[] { "line 1" + Environment.NewLine + "line 2", "" }),
			};
			try
			{
				using (var writer = new CsvWriter(path, false, Encoding.UTF8))
					foreach (var row in rows)
						writer.WriteRow(row);
				using (var reader = new CsvReader(path, Encoding.UTF8))
					Assert.Equal(rows, reader.ReadRowsToEnd());
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void WriterQuotesAFieldWithALoneLineBreak()
		{
			var stream = new MemoryStream();
			using (var writer = new CsvWriter(stream, Encoding.ASCII) { Seperator = "," })
				writer.WriteRow(new[] { "a\rb", "c\nd", "e" });
			// Only the fields holding a lone \r or \n are quoted; "e" is written bare, and the row
			// ends with Environment.NewLine.
			Assert.Equal("\"a\rb\",\"c\nd\",e" + Environment.NewLine, Encoding.ASCII.GetString(stream.ToArray()));
		}

		private static string CultureSeparator()
		{
			// A writer given no separator reports its default, which the round-trip row embeds so
			// that the writer must quote it.
			using (var writer = new CsvWriter(new MemoryStream()))
				return writer.Seperator;
		}

		[Theory]
		[InlineData("\"q\"\"x\",l", "q\"x|l")]
		[InlineData("a,", "a|")]
		public void ReaderSplitsFields(string line, string fields)
		{
			// fields lists the expected values joined by '|'. The input "q""x",l gives q"x and l,
			// and a, gives a and an empty last field.
			using (var reader = Reader(line))
				Assert.Equal(fields.Split('|'), reader.ReadRow().ToArray());
		}

		[Fact]
		public void RecordsWithoutHeaderReadOneAfterAnother()
		{
			using (var reader = Reader("a,b\nc,d\n"))
			{
				Assert.Equal(new[] { "a", "b" }, reader.ReadRecord().Values);
				Assert.Equal(new[] { "c", "d" }, reader.ReadRecord().Values);
				// ReadRecord returns null once the input is used up.
				Assert.Null(reader.ReadRecord());
			}
		}
	}
}
