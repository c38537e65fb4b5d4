using System;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Определяет возможные операционные системы, производимые компанией 
    /// Microsoft.</summary>
    internal enum OsType
    {
        /// <summary>Неизвестная версия системы.</summary>
        Unknown = -1,

        /// <summary>Версия системы для рабочей станции.</summary>
        WorkStation,

        /// <summary>Серверная версия системы.</summary>
        Server,

        /// <summary>Серверная версия системы для сетевых доменов.</summary>
        Domen,

        /// <summary>Версия ОС произведена другой фирмой.</summary>
        Other = Int32.MaxValue
    } //OsType
} //namespace
