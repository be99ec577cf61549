using System;
using System.Collections.Generic;
using Allabex.WCF.Common;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Аргумент события о действии над кэшем
    /// </summary>
    [Serializable]
    public class ActionEventArgs : EventArgs
    {
        /// <summary>
        /// Действие
        /// </summary>
        public CacheAction Action { get; set; }

        /// <summary>
        /// Идентификатор сессии клиента
        /// </summary>
        public string ClientSessionId { get; set; }

        /// <summary>
        /// Объекты, над которыми выполнено действие
        /// </summary>
        public List<CacheObjectInfo> Objects { get; } = new List<CacheObjectInfo>();

        /// <summary>
        /// Время действия (в тиках)
        /// </summary>
        public long Time { get; set; }

        /// <summary>
        /// Информация о клиенте
        /// </summary>
        public ClientInfo ClientInfo { get; set; }
    }
}
