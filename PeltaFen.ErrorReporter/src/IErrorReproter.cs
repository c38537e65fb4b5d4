using System;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Определяет интерфейс для объекта формирующего отчеты об ошибках.</summary>
    public interface IErrorReproter
    {
        /// <summary>Происходит когда отчет был успешно отправлен получателю.</summary>
        event EventHandler<ReportEventArgs> ReportSent;

        /// <summary>Происходит когда подготовить или отправить отчет не удалось.</summary>
        event EventHandler<ExceptionEventArgs> ReportFailed;

        /// <summary>Получает или задает сведения о текущем пользователе.</summary>
        UserInfo User { get; set; }
        /// <summary>Получает или задает сведения о текущем приложении.</summary>
        AppInfo Application { get; set; }
        /// <summary>Получает или задает сведения о вычислительной машине на которой 
        /// запущено приложение.</summary>
        ComputerInfo Computer { get; set; }

        /// <summary>Осуществляет формирование и отправку отчета.</summary>
        /// <param name="report">Отчет об ошибке.</param>
        /// <param name="comment">Комментарий пользователя.</param>
        void SendReport(IReport report, string comment);
    } //IErrorReproter
} //namespace
