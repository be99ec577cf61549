using System.Diagnostics;

namespace Allabex.WCF.Common
{
    /// <summary>
    /// Протокол событий сервиса (пишется через Trace)
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Имя протокола событий
        /// </summary>
        public static string EventLogName { get; set; }

        /// <summary>
        /// Записать информационное сообщение
        /// </summary>
        public static void Info(string text)
        {
            Write("Info", text);
        }

        /// <summary>
        /// Записать предупреждение
        /// </summary>
        public static void Warning(string text)
        {
            Write("Warning", text);
        }

        /// <summary>
        /// Записать ошибку
        /// </summary>
        public static void Error(string text)
        {
            Write("Error", text);
        }

        private static void Write(string level, string text)
        {
            Trace.WriteLine(string.Format("{0} [{1}]: {2}", EventLogName, level, text));
        }
    }
}
