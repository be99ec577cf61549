using System.Collections.ObjectModel;

namespace Allabex.WCF.Services
{
    /// <summary>
    /// Коллекция сеансов соединений с клиентами по идентификатору сеанса
    /// </summary>
    public class SessionCollection : KeyedCollection<string, SessionInfo>
    {
        /// <summary>
        /// Сеанс по идентификатору (null - сеанса нет)
        /// </summary>
        public new SessionInfo this[string sessionId]
        {
            get { return Contains(sessionId) ? base[sessionId] : null; }
        }

        /// <summary>
        /// Ключ сеанса
        /// </summary>
        protected override string GetKeyForItem(SessionInfo item)
        {
            return item.SessionId;
        }
    }
}
