using System;
using System.Collections.Generic;

namespace Allabex.WCF.Common.MultiThreading
{
    /// <summary>
    /// Исключение, объединяющее несколько исключений
    /// </summary>
    public class AgregateException : Exception
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="exceptions">Объединяемые исключения</param>
        public AgregateException(IList<Exception> exceptions)
        {
            Exceptions = exceptions;
        }

        /// <summary>
        /// Объединяемые исключения
        /// </summary>
        public IList<Exception> Exceptions { get; private set; }
    }
}
