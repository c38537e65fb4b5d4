/*
 * A multipart/form-data body for a web request: the constructor makes the request a POST of that
 * type, AddFile adds files as parts, and Dispose writes the parts and the closing boundary to the
 * request stream, so the request is ready to be sent once the form is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace PelsaVo.Shared.WebTools
{
    /// <summary>
    /// Форма 'multipart/form-data' для отправки файлов веб-запросом.
    /// </summary>
    public class MultiPartForm : IDisposable
    {
        private readonly WebRequest _request;
        private readonly string _boundary;
        private readonly List<KeyValuePair<string, string>> _files = new List<KeyValuePair<string, string>>();
        private bool _disposed;

        public MultiPartForm(WebRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            _request = request;
            _boundary = "----------" + Guid.NewGuid().ToString("N");
            _request.Method = "POST";
            _request.ContentType = "multipart/form-data; boundary=" + _boundary;
        }

        /// <summary>
        /// Добавляет в форму файл как поле с указанным именем.
        /// </summary>
        public void AddFile(string name, string path)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name");
            if (!File.Exists(path))
                throw new FileNotFoundException(null, path);

            _files.Add(new KeyValuePair<string, string>(name, path));
        }

        /// <summary>
        /// Записывает форму в поток запроса.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;

            var encoding = new UTF8Encoding(false);
            using (var stream = _request.GetRequestStream())
            {
                foreach (var file in _files)
                {
                    var header = string.Format(
                        "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n",
                        _boundary, file.Key, Path.GetFileName(file.Value));
                    Write(stream, encoding.GetBytes(header));
                    using (var content = File.OpenRead(file.Value))
                    {
                        content.CopyTo(stream);
                    }
                    Write(stream, encoding.GetBytes("\r\n"));
                }
                Write(stream, encoding.GetBytes(string.Format("--{0}--\r\n", _boundary)));
            }
        }

        private static void Write(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }
    }
}
