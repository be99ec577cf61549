using System;

namespace Allabex.WCF.Services
{
    /// <summary>
    /// Аргумент события об ошибке сервиса
    /// </summary>
    public class ServiceErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ServiceErrorEventArgs(Exception error)
        {
            Error = error;
        }

        /// <summary>
        /// Ошибка
        /// </summary>
        public Exception Error { get; private set; }
    }
}
