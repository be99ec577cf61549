using System;
using Allabex.WCF.Common;

namespace Allabex.WCF.Services
{
    /// <summary>
    /// Сеанс соединения с клиентом
    /// </summary>
    public class SessionInfo
    {
        /// <summary>
        /// Идентификатор сеанса
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// Информация о клиенте
        /// </summary>
        public ClientInfo ClientInfo { get; set; }

        /// <summary>
        /// Время подключения
        /// </summary>
        public DateTime ConnectTime { get; set; }
    }
}
