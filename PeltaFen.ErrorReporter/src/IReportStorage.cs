using System.Collections.Generic;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Определяет интерфейс для объекта хранилища отчетов об ошибках.</summary>
    public interface IReportStorage : IReportFactory
    {
        /// <summary>Возвращает перечень созданных отчетов.</summary>
        IEnumerable<IReport> Reports { get; }

        /// <summary>Удаляет отчет.</summary>
        /// <param name="report"><see cref="IReport"/> удаляемый отчет, может содержать
        /// как названия файлов, так и записи в БД.</param>
        /// <returns>Возвращает значение 'true', если элемент был успешно удален; в противном случае — значение 'false'.</returns>
        bool Delete(IReport report);

        /// <summary>Определяет, существует ли отчет.</summary>
        /// <returns>Возвращает значение 'true', если отчет найден; в противном случае — значение 'false'.</returns>
        /// <param name="report">Отчет.</param>
        bool Exists(IReport report);

        /// <summary>Удаляет все отчеты.</summary>
        void Clear();
    }
}
