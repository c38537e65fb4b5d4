/*
 * Wraps another TextWriter and forwards every write, flush, close, line ending and formatting
 * query to it unchanged, so buffering and encoding stay those of the inner writer. The only added
 * behaviour is in Dispose, which raises Disposing before the inner writer is disposed and Disposed
 * after it and the base class are done. Handlers must be attached before disposal, and after
 * Dispose(true) any call through the wrapper reaches a null inner writer.
 */
using System;
using System.IO;
using System.Text;

namespace PeltaFen.ErrorReporter
{
    class TextWriterWrapper: TextWriter
    {
        /// <summary>
        /// The given writer is stored without a null check, so a null argument fails only at the
        /// first member call. Disposing the wrapper also disposes this writer.
        /// </summary>
        public TextWriterWrapper(TextWriter textWriter)
        {
            _textWriter = textWriter;	
        }
		
		/// <summary>
		/// Sole state of the wrapper; set once here and cleared to null by Dispose(true).
		/// </summary>
		private TextWriter _textWriter;
        public override Encoding Encoding
        {
            get { return _textWriter.Encoding; }
        }

        public override IFormatProvider FormatProvider
        {
            get { return _textWriter.FormatProvider; }
        }

        /// <summary>
        /// Both get and set go to the inner writer, so a line ending set here is the one used by
        /// the forwarded WriteLine calls.
        /// </summary>
        public override string NewLine
        {
            get
            {
                return _textWriter.NewLine;
            }
            set
            {
				_textWriter.NewLine = value; 
            }
        }

        /// <summary>
        /// Closes only the inner writer; base Close is not called, so Dispose and its two events do
        /// not run on this path.
        /// </summary>
        public override void Close()
        {
            _textWriter.Close();
        }

        public override void Flush()
        {
            _textWriter.Flush();
        }

        /// <summary>
        /// Each Write and WriteLine overload passes its arguments to the matching overload of the
        /// inner writer, so formatting, argument checks and output all come from that writer.
        /// </summary>
        public override void Write(bool value)
        {
			_textWriter.Write(value);
        }

        public override void Write(char value)
        {
			_textWriter.Write(value);
        }

        public override void Write(char[] buffer)
        {
			_textWriter.Write(buffer);
        }

        public override void Write(decimal value)
        {
			_textWriter.Write(value);
        }

        public override void Write(double value)
        {
			_textWriter.Write(value);
        }

        public override void Write(float value)
        {
			_textWriter.Write(value);
        }

        public override void Write(int value)
        {
			_textWriter.Write(value);
        }

        public override void Write(long value)
        {
			_textWriter.Write(value);
        }

        public override void Write(object value)
        {
			_textWriter.Write(value);
        }

        public override void Write(string value)
        {
			_textWriter.Write(value);
        }

        public override void Write(uint value)
        {
			_textWriter.Write(value);
        }

        public override void Write(ulong value)
        {
			_textWriter.Write(value);
        }

        public override void Write(string format, object arg0)
        {
			_textWriter.Write(format, arg0);
        }

        public override void Write(string format, params object[] arg)
        {
			_textWriter.Write(format, arg);
        }

        public override void Write(char[] buffer, int index, int count)
        {
			_textWriter.Write(buffer, index, count);
        }

        public override void Write(string format, object arg0, object arg1)
        {
			_textWriter.Write(format, arg0, arg1);
        }

        public override void Write(string format, object arg0, object arg1, object arg2)
        {
			_textWriter.Write(format, arg0, arg1, arg2);
        }

        public override void WriteLine()
        {
			_textWriter.WriteLine();
        }

        public override void WriteLine(bool value)
        {
			_textWriter.WriteLine(value);	
        }

        public override void WriteLine(char value)
        {
			_textWriter.WriteLine(value);
        }

        public override void WriteLine(char[] buffer)
        {
			_textWriter.WriteLine(buffer);
        }

        public override void WriteLine(decimal value)
        {
			_textWriter.WriteLine(value);
        }

        public override void WriteLine(double value)
        {
			_textWriter.WriteLine(value);
        }

        public override void WriteLine(float value)
        {
			_textWriter.WriteLine(value);
        }

        public override void WriteLine(int value)
        {
			_textWriter.WriteLine(value);
        }

        public override void WriteLine(long value)
        {
			_textWriter.WriteLine(value);
        }

        public override void WriteLine(object value)
        {
			_textWriter.WriteLine(value);
        }

        public override void WriteLine(string value)
        {
			_textWriter.WriteLine(value);
        }

        public override void WriteLine(uint value)
        {
			_textWriter.WriteLine(value);
        }

        public override void WriteLine(ulong value)
        {
			_textWriter.WriteLine(value);
        }

        public override void WriteLine(string format, object arg0)
        {
			_textWriter.WriteLine(format, arg0);
        }

        public override void WriteLine(string format, params object[] arg)
        {
			_textWriter.WriteLine(format, arg);
        }

        public override void WriteLine(char[] buffer, int index, int count)
        {
			_textWriter.WriteLine(buffer, index, count);
        }

        public override void WriteLine(string format, object arg0, object arg1)
        {
			_textWriter.WriteLine(format, arg0, arg1);
        }

        public override void WriteLine(string format, object arg0, object arg1, object arg2)
        {
			_textWriter.WriteLine(format, arg0, arg1, arg2);
        }

        public override string ToString()
        {
			return _textWriter.ToString();
        }

        /// <summary>
        /// Raised by Dispose while the inner writer is still open, so a handler can still write a
        /// final message through it.
        /// </summary>
        public event EventHandler Disposing;
		public event EventHandler Disposed;
		
        protected override void Dispose(bool disposing)
        {
            // Handler exceptions are swallowed so that a failing listener cannot stop the inner
            // writer from being disposed.
            if (Disposing != null)
            {
                try 
                {
                    Disposing(this, EventArgs.Empty);
                } 
                catch 
                {
                }
            }
			
		    // The inner writer is disposed whatever the disposing flag; only when disposing is
		    // true is the reference also dropped.
		    if (_textWriter != null)
		        _textWriter.Dispose();
			if (disposing)
            {
				_textWriter = null;
            }
			
		    base.Dispose(disposing);
			
		    // Raised last, after the inner writer and base class are disposed; exceptions are
		    // swallowed here too, so Dispose does not throw once disposal has finished.
		    if (Disposed != null)
            {
                try
                {
                    Disposed(this, EventArgs.Empty);
                }
                catch
                {
                }
            }
        }
    }
}
