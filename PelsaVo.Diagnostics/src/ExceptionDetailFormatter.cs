/*
 * Formats an exception and each of its inner exceptions as text. Each level gets source, type and
 * message on one line, then the stack trace and any Data entries. A separator line precedes every
 * inner level. The static Format is a shortcut, and the base constructor rejects null.
 */
namespace PelsaVo.Diagnostics
{
    using System;
    using System.Collections;
    using System.Text;

    public class ExceptionDetailFormatter : ExceptionFormatter
    {
        public ExceptionDetailFormatter(Exception error)
            : base(error)
        {
        }

        public override string ToString()
        {
            StringBuilder buff = new StringBuilder();

            Exception error = Error;
            int level = 0;

            // For an exception wrapping one inner exception, the loop runs twice and the separator
            // appears once, before the inner one.
            while (error != null)
            {
                // Разделение информации о внутренних исключениях.
                if (level > 0)
                    buff.AppendLine("--- Внутреннее исключение ---");

                // Метки.
                if (!string.IsNullOrEmpty(error.Source))
                {
                    buff.Append(error.Source);
                    buff.Append(": ");
                }

                // Тип исключения.
                buff.Append(error.GetType().ToString());
                buff.Append(" ");

                // Сообщение об ошибке.
                buff.AppendLine(error.Message);

                if (!string.IsNullOrEmpty(error.StackTrace))
                {
                    // Стек вызова.
                    buff.AppendLine(error.StackTrace);
                }

                // Дополнительные данные.
                if (error.Data.Count > 0)
                {
                    buff.AppendLine("- Дополнительные данные -");

                    foreach (DictionaryEntry item in error.Data)
                    {
                        buff.Append(item.Key);
                        buff.Append(": ");
                        // Keys are appended as they are; null values print as the word "null".
                        buff.AppendLine(item.Value != null ? item.Value.ToString() : "null");
                    }
                }

                error = error.InnerException;
                level++;
            }

            return buff.ToString();
        }

        /// <summary>
        /// The new keyword hides the base Format, so a call through ExceptionFormatter.Format still
        /// uses plain Exception.ToString.
        /// </summary>
        public new static string Format(Exception error)
        {
            return new ExceptionDetailFormatter(error).ToString();
        }
    }
}
