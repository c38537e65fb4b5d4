/*
 * Wraps a non-null exception and renders it with Exception.ToString; subclasses override ToString
 * and read the protected Error for their own layout.
 */
namespace PelsaVo.Diagnostics
{
    using System;

    public class ExceptionFormatter
    {
        public ExceptionFormatter(Exception error)
        {
            if (error == null)
                throw new ArgumentNullException();

            Error = error;
        }

        protected Exception Error { get; private set; }

        public override string ToString()
        {
            return Error.ToString();
        }

        public static string Format(Exception error)
        {
            return new ExceptionFormatter(error).ToString();
        }
    }
}
