/*
 * Appends text to a log file and renames older parts so that a set number of files is kept. Before
 * each append, the chosen splitting rule decides whether to rotate: rotation by size or by date
 * first shifts each numbered part up one and drops the oldest. When MarkLines is set, a timestamp
 * is added at the start of each line. Failures in rotation and in appending are swallowed.
 * Subclasses change how appends and rotation run by overriding WriteToFile and RotateLog.
 */
using System;
using System.Text;
using System.IO;

namespace PelsaVo.EventLogger
{
    public class EventsFileWriter : TextWriter
    {
		/// <summary>
		/// The default path is relative, so it resolves against the current directory; part 0 is
		/// this path itself.
		/// </summary>
		private string _FilePath = "events";
		/// <summary>
		/// Total number of files kept, including the live file; the setter keeps it at 2 or more.
		/// </summary>
		private byte _MaxPartsCount = 3;
		private long _MaxPartSize = 1024 * 1024;
		private FileSplitingRule _SplitingRule = FileSplitingRule.BySize;
		private Encoding _Encoding;

		/// <summary>
		/// True when the next text starts a line. WriteLine sets it and Write clears it, so
		/// MarkLines stamps only the starts of lines.
		/// </summary>
		private bool _newLine = true;

		public EventsFileWriter()
			: this(Encoding.UTF8) 
		{
		}

		public EventsFileWriter(Encoding encoding)
		{
			_Encoding = encoding;
			MarkLines = false;
		}

		protected void SafeRotateLog()
		{
			try
			{
				RotateLog();
			}
			catch
			{ }
		}

		protected virtual void RotateLog()
		{
			// Works from the highest part down, so each destination has been moved away before it
			// is filled. With 3 parts and the path events, events.002 is deleted and events.001
			// becomes events.002, then events becomes events.001. The next append then creates a
			// new events file.
			byte last_part = (byte)(_MaxPartsCount - 1);
			for (byte p = last_part; p > 0; --p)
			{
				string dest_path = GetPartPath(p);
				if ((p == last_part) && File.Exists(dest_path))
				{
					File.Delete(dest_path);
				}
				string src_path = GetPartPath((byte)(p - 1));
				if (File.Exists(src_path))
				{
					File.Move(src_path, dest_path);
				}
			}
		}

		protected string GetPartPath(byte part_num)
		{
			if (part_num == 0)
			{
				return _FilePath;
			}
			else
			{
				// Path.ChangeExtension replaces any existing extension: part 2 of events is
				// events.002, and part 1 of log.txt is log.001.
				return Path.ChangeExtension(_FilePath, part_num.ToString("000"));
			}
		}

		protected virtual bool NeedRotrationBeforeWrite(string text)
		{
			// With no live file there is nothing to rotate, and FileInfo.Length would throw for a
			// missing file.
			if (!File.Exists(_FilePath))
				return false;
			switch (_SplitingRule)
			{
				case FileSplitingRule.BySize:
					return NeedRotationBySize(text);
				case FileSplitingRule.ByDate:
					return NeedRotrationByDate(text);
				default:
					return false;
			}
		}

		private bool NeedRotrationByDate(string text)
		{
			FileInfo fi = new FileInfo(_FilePath);
			// Date is today at midnight, so a last write on any earlier day triggers rotation,
			// while a write earlier today does not.
			return DateTime.Now.Date > fi.LastWriteTime;
		}

		private bool NeedRotationBySize(string text)
		{
			FileInfo fi = new FileInfo(_FilePath);
			// Adds the new text's character count to the file's byte length. With the 1 MiB
			// default, a 1048500-byte file plus 100 characters gives 1048600, which is over
			// 1048576, so rotation comes first.
			return (fi.Length + text.Length) > _MaxPartSize;
		}

		public string FilePath
		{
			get { return _FilePath; }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentException();
				}
				_FilePath = value;
			}
		}

		public byte MaxPartsCount
		{
			get { return _MaxPartsCount; }
			set
			{
				if (value < 2)
				{
					throw new ArgumentOutOfRangeException();
				}
				_MaxPartsCount = value;
			}
		}

		public FileSplitingRule SplitingRule
		{
			get { return _SplitingRule; }
			set { _SplitingRule = value; }
		}

		public long MaxPartSize
		{
			get { return _MaxPartSize; }
			set
			{
				if (value < 4096)
				{
					throw new ArgumentOutOfRangeException();
				}
				_MaxPartSize = value;
			}
		}

		public bool MarkLines { get; set; }

		protected void SafeWriteToFile(string text)
		{
			try
			{
				WriteToFile(text);
			}
			catch
			{ }
		}

		protected virtual void WriteToFile(string text)
		{
			// Opens in append mode, creating the file if missing, and closes it each call, so no
			// handle stays open to block rotation.
			using (var sw = new StreamWriter(_FilePath, true, Encoding))
			{
				sw.Write(text);
			}
		}

		private string Mark(string value)
		{
			// The '/' in the format is replaced by the current culture's date separator.
			return string.Format("{0} {1}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff"), value);
		}

		#region overrides

		/// <summary>
		/// Every Write and WriteLine overload runs the same steps: format, stamp if a line is
		/// starting, rotate if needed, append, set the line-start flag. Stamping comes first, so
		/// the size check counts the stamp.
		/// </summary>
		public override void Write(string value)
		{
			if (value != null)
			{
				if (MarkLines && _newLine)
				{
					value = Mark(value);
				}

				if (NeedRotrationBeforeWrite(value))
				{
					SafeRotateLog();
				}

				SafeWriteToFile(value);

				_newLine = false;
			}
		}

		public override void Write(string format, object arg0)
		{
			string value = string.Format(format, arg0);
			if (MarkLines && _newLine)
			{
				value = Mark(value);
			}

			if (NeedRotrationBeforeWrite(value))
			{
				SafeRotateLog();
			}

			SafeWriteToFile(value);

			_newLine = false;
		}

		public override void Write(string format, object arg0, object arg1)
		{
			string value = string.Format(format, arg0, arg1);
			if (MarkLines && _newLine)
			{
				value = Mark(value);
			}

			if (NeedRotrationBeforeWrite(value))
			{
				SafeRotateLog();
			}

			SafeWriteToFile(value);

			_newLine = false;
		}

		public override void Write(string format, object arg0, object arg1, object arg2)
		{
			string value = string.Format(format, arg0, arg1, arg2);
			if (MarkLines && _newLine)
			{
				value = Mark(value);
			}

			if (NeedRotrationBeforeWrite(value))
			{
				SafeRotateLog();
			}

			SafeWriteToFile(value);

			_newLine = false;
		}

		public override void Write(string format, params object[] arg)
		{
			string value = string.Format(format, arg);
			if (MarkLines && _newLine)
			{
				value = Mark(value);
			}

			if (NeedRotrationBeforeWrite(value))
			{
				SafeRotateLog();
			}
			
			SafeWriteToFile(value);

			_newLine = false;
		}
		public override void Write(object value)
		{
			if (value != null)
			{
				string str_value = value.ToString();

				if (MarkLines && _newLine)
				{
					str_value = Mark(str_value);
				}

				if (NeedRotrationBeforeWrite(str_value))
				{
					SafeRotateLog();
				}
				
				SafeWriteToFile(str_value);

				_newLine = false;
			}
		}

		public override void WriteLine(object value)
		{
			if (value != null)
			{
				string str_value = string.Format("{0}{1}", value.ToString(), NewLine);

				if (MarkLines && _newLine)
				{
					str_value = Mark(str_value);
				}

				if (NeedRotrationBeforeWrite(str_value))
				{
					SafeRotateLog();
				}

				SafeWriteToFile(str_value);

				_newLine = true;
			}
		}

		public override void WriteLine(string value)
		{
			if (value != null)
			{
				string str_value = string.Format("{0}{1}", value, NewLine);

				if (MarkLines && _newLine)
				{
					str_value = Mark(str_value);
				}

				if (NeedRotrationBeforeWrite(str_value))
				{
					SafeRotateLog();
				}

				SafeWriteToFile(str_value);

				_newLine = true;
			}
		}

		public override void WriteLine(string format, object arg0)
		{
			string value = string.Format("{0}{1}", string.Format(format, arg0), NewLine);
			if (MarkLines && _newLine)
			{
				value = Mark(value);
			}

			if (NeedRotrationBeforeWrite(value))
			{
				SafeRotateLog();
			}

			SafeWriteToFile(value);

			_newLine = true;
		}

		public override void WriteLine(string format, object arg0, object arg1)
		{
			string value = string.Format("{0}{1}", string.Format(format, arg0, arg1), NewLine);
			if (MarkLines && _newLine)
			{
				value = Mark(value);
			}

			if (NeedRotrationBeforeWrite(value))
			{
				SafeRotateLog();
			}

			SafeWriteToFile(value);

			_newLine = true;
		}

		public override void WriteLine(string format, object arg0, object arg1, object arg2)
		{
			string value = string.Format("{0}{1}", string.Format(format, arg0, arg1, arg2), NewLine);
			if (MarkLines && _newLine)
			{
				value = Mark(value);
			}

			if (NeedRotrationBeforeWrite(value))
			{
				SafeRotateLog();
			}

			SafeWriteToFile(value);

			_newLine = true;
		}

		public override void WriteLine(string format, params object[] arg)
		{
			string value = string.Format("{0}{1}", string.Format(format, arg), NewLine);
			if (MarkLines && _newLine)
			{
				value = Mark(value);
			}

			if (NeedRotrationBeforeWrite(value))
			{
				SafeRotateLog();
			}
			
			SafeWriteToFile(value);

			_newLine = true;
		}

		public override Encoding Encoding
		{
			get { return _Encoding; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_FilePath = null;
				_Encoding = null;
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
