/*
 * One error report kept as a UTF-8 text file. The file starts with the report's properties, one
 * "name: value" line each, closed by an empty line; the report text follows, and GetReader reads
 * only that text. The file is made by the first GetWriter, so a report nothing was written to
 * leaves no file and reads as empty. After Dispose, GetReader and GetWriter throw
 * ObjectDisposedException, which tells a writer holding the report that it was deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Отчет об ошибках, хранящийся в файле.</summary>
    public class FileReport : IReport
    {
        private static readonly Encoding _Encoding = new UTF8Encoding(false);
        private const string PropertySeparator = ": ";

        private bool _disposed;

        #region Constructors
        /// <summary>Производит инициализацию нового отчета, файл которого еще не создан.</summary>
        /// <param name="filePath">Путь к файлу отчета.</param>
        /// <param name="properties">Список свойств отчета.</param>
        internal FileReport(string filePath, IDictionary<string, string> properties)
        {
            FilePath = filePath;
            Properties = properties;
            Created = DateTime.Now;
        } //constructor

        /// <summary>Производит инициализацию отчета по существующему файлу.</summary>
        /// <param name="filePath">Путь к файлу отчета.</param>
        internal FileReport(string filePath)
        {
            FilePath = filePath;
            Properties = new Dictionary<string, string>();
            Created = File.GetCreationTime(filePath);

            using (StreamReader reader = OpenReader())
            {
                string line;
                while (!String.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    int index = line.IndexOf(PropertySeparator, StringComparison.Ordinal);
                    if (index > 0)
                    {
                        Properties[line.Substring(0, index)] = line.Substring(index + PropertySeparator.Length);
                    }
                }
            }
        } //constructor
        #endregion

        #region Events
        /// <summary>Вызывается при уничтожении объекта.</summary>
        public event EventHandler Disposed;
        #endregion

        #region Properties
        /// <summary>Возвращает путь к файлу отчета.</summary>
        public string FilePath { get; private set; }

        /// <summary>Возвращает 'true' если объект не содержит данных.</summary>
        public bool IsEmpty
        {
            get
            {
                using (TextReader reader = GetReader())
                {
                    return reader.Peek() < 0;
                }
            }
        }

        /// <summary>Возвращает дату и время создания отчета.</summary>
        public DateTime Created { get; private set; }

        /// <summary>Возвращает список свойств отчета.</summary>
        public IDictionary<string, string> Properties { get; private set; }

        /// <summary>Возвращает размер файла отчета в байтах.</summary>
        public long SizeInBytes
        {
            get
            {
                FileInfo info = new FileInfo(FilePath);
                return info.Exists ? info.Length : 0;
            }
        }

        /// <summary>Возвращает кодировку файла отчета.</summary>
        public Encoding Encoding
        {
            get { return _Encoding; }
        }
        #endregion

        #region Methods
        /// <summary>Создает объект для чтения текста отчета (без списка свойств).</summary>
        public TextReader GetReader()
        {
            CheckDisposed();
            if (!File.Exists(FilePath))
            {
                return new StringReader(String.Empty);
            }

            StreamReader reader = OpenReader();
            while (!String.IsNullOrEmpty(reader.ReadLine()))
            {
            }
            return reader;
        } //GetReader

        /// <summary>Создает объект для дописывания текста в конец отчета; при первом вызове
        /// создает файл и записывает в него список свойств.</summary>
        public TextWriter GetWriter()
        {
            CheckDisposed();
            bool isNew = !File.Exists(FilePath);
            if (isNew)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            }

            StreamWriter writer = new StreamWriter(
                new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete),
                Encoding);
            if (isNew)
            {
                foreach (KeyValuePair<string, string> item in Properties)
                {
                    writer.WriteLine(item.Key + PropertySeparator + item.Value);
                }
                writer.WriteLine();
            }
            return new TextWriterWrapper(writer);
        } //GetWriter

        /// <summary>Помечает отчет как уничтоженный.</summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            EventHandler handler = Disposed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        } //Dispose

        private StreamReader OpenReader()
        {
            return new StreamReader(
                new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete),
                Encoding);
        }

        private void CheckDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(FilePath);
            }
        }
        #endregion
    } //class
} //namespace
