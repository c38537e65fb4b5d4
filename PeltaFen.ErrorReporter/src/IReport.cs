using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Определяет интерфейс к объектам представляющим отчет об ошибках.</summary>
    public interface IReport : IDisposable
    {
        #region Events
        /// <summary>Вызывается при уничтожении объекта.</summary>
        event EventHandler Disposed;
        #endregion

        #region Properties
        /// <summary>Возвращает 'true' если объект не содержит данных.</summary>
        bool IsEmpty { get; }
        /// <summary>Возвращает дату и время открытия потока записи для отчета.</summary>
        DateTime Created { get; }
        /// <summary>Возвращает список свойств отчета.</summary>
        IDictionary<string, string> Properties { get; }
        /// <summary>Возвращает размер отчета в байтах.</summary>
        long SizeInBytes { get; }
        /// <summary>Возвращает кодировку используемую в потоках записи и чтения для отчета.</summary>
        Encoding Encoding { get; }
        #endregion Properties

        #region Methods
        /// <summary>Создает объект для чтения данных из отчета.</summary>
        /// <returns>Новый объект <see cref="TextReader"/> для чтения данных из отчета.</returns>
        TextReader GetReader();
        /// <summary>Создает объект для записи в отчет.</summary>
        /// <returns>Новый объект <see cref="TextWriter"/> для записи в отчет.</returns>
        TextWriter GetWriter();
        #endregion
    } //IReport
} //namespace
