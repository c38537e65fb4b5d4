namespace PelsaVo.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Text;

    /// <summary>
    /// Класс, выводящий в окно Output детальную информацию о вызове исключения и его внутренних исключениях.
    /// </summary>
    public sealed class ExceptionTracer
    {
        /// <summary>
        /// Выводит детальную информацию об исключении и его внутренних исключениях в окно Output.
        /// </summary>
        /// <param name="e">Исключение, информация о котором выводится</param>
        /// <param name="showStackTrace">Включает выводит свойства StackTrace об исключениях, если true</param>
        [Conditional("DEBUG")]
        public static void DebugTrace(Exception e, bool showStackTrace = true)
        {
            // The whole text is built first and written in one Debug.Write, so other debug output
            // cannot split it.
            StringBuilder output = new StringBuilder();

            output.AppendLine(string.Empty);
            output.AppendLine("!!! WARNING !!!");

            string outputString = string.Format("{0} {1}", e.GetType().ToString(), e.Message);
            output.AppendLine(outputString);

            // Получаем информацию о вызываемом методе и месте вызова, из-за которого сгенерировалось исключение.
            StackTrace tracer = new StackTrace(new StackFrame(1, true));
            StackFrame frame = tracer.GetFrame(0);

            outputString = string.Format("Time: {0}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ffff"));
            output.AppendLine(outputString);
            outputString = string.Format("File: {0}", frame.GetFileName());
            output.AppendLine(outputString);
            outputString = string.Format("Line number: {0}", frame.GetFileLineNumber());
            output.AppendLine(outputString);
            // The explicit newline plus AppendLine leaves a blank line before the stack trace.
            outputString = string.Format("Method: {0}\n", frame.GetMethod().ToString());
            output.AppendLine(outputString);

            // Если необходимо, будем выводить стек вызова
            if (showStackTrace)
                output.AppendLine(e.StackTrace);

            // В случае наличия внутренних исключений, также выведем информацию о них.
            Exception innerException = e.InnerException;
            // Numbering starts at 0 for the first inner exception.
            int innerExceptionLevel = 0;

            while (innerException != null)
            {
                output.AppendLine(string.Empty);
                outputString = string.Format("Inner exception level {0}: {1} {2}",
                    innerExceptionLevel, innerException.GetType().ToString(), innerException.Message);
                output.AppendLine(outputString);

                if (showStackTrace)
                    output.AppendLine(innerException.StackTrace);

                innerException = innerException.InnerException;
                innerExceptionLevel++;
            }

            // Like the method itself, this output appears only in DEBUG builds.
            Debug.Write(output.ToString());
        }
    }
}
