using System;
using Allabex.WCF.Common;

namespace Allabex.WCF.Services
{
    /// <summary>
    /// Аргумент события о подключении и отключении клиента
    /// </summary>
    public class ConnectionEventArgs : EventArgs
    {
        /// <summary>
        /// Действие
        /// </summary>
        public ConnectionAction Action { get; set; }

        /// <summary>
        /// Информация о клиенте
        /// </summary>
        public ClientInfo ClientInfo { get; set; }

        /// <summary>
        /// Идентификатор сеанса клиента
        /// </summary>
        public string ClientSessionId { get; set; }

        /// <summary>
        /// Время (в тиках)
        /// </summary>
        public long Time { get; set; }
    }
}
