using System;
using System.Text;

namespace Allabex.WCF.Common
{
    /// <summary>
    /// Расширения исключений для протокола
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Сообщения исключения и всех вложенных в него
        /// </summary>
        public static string GetExceptionMessage(this Exception exception)
        {
            return Describe(exception, false);
        }

        /// <summary>
        /// Сообщения и стеки вызовов исключения и всех вложенных в него
        /// </summary>
        public static string GetExceptionStackTrace(this Exception exception)
        {
            return Describe(exception, true);
        }

        private static string Describe(Exception exception, bool withStackTrace)
        {
            StringBuilder text = new StringBuilder();
            for (Exception exc = exception; exc != null; exc = exc.InnerException)
            {
                text.AppendLine(exc.Message);
                if (withStackTrace && exc.StackTrace != null)
                    text.AppendLine(exc.StackTrace);
            }

            return text.ToString().TrimEnd();
        }
    }
}
