using System;
using System.Collections.Generic;
using System.Linq;
using Allabex.WCF.Services;
using System.ServiceModel;
using Allabex.WCF.Common;

namespace Allabex.WCF.CacheService
{
    /// <summary>
    /// Класс явялется реализацией менеджера для работы с соединениями клиентов
    /// </summary>
    public class ConnectionManager
    {
        // коллекция сеансов соединений с клиентами
        private SessionCollection m_Sessions = null;

        /// <summary>
        /// Конструктор
        /// </summary> 
        internal ConnectionManager()
        {
        }

        /// <summary>
        /// Возвращает идентификатор текущего сеанса соединения с клиентом
        /// </summary>
        public string CurrentSessionId
        {
            // Valid only on a thread that is serving a WCF operation. Elsewhere
            // OperationContext.Current is null.
            get { return OperationContext.Current.SessionId; }
        }

        /// <summary>
        /// Возвращает список сеансов соединений с клиентами
        /// </summary>
        public SessionCollection Sessions
        {
            get
            {
                // The collection is created on first access, so Sessions never returns null.
                if (m_Sessions == null)
                    m_Sessions = new SessionCollection();

                return m_Sessions;
            }
        }

        /// <summary>
        /// Устанавливает соединение с сервисом
        /// </summary>
        /// <param name="clientInfo">Информация о подключении</param>
        public void Connect(ClientInfo clientInfo)
        {
            SessionInfo sessionInfo = CreateSessionInfo(clientInfo);
            // A repeated Connect from the same session is ignored and raises no second event.
            if (!Sessions.Contains(sessionInfo.SessionId))
            {
                Sessions.Add(sessionInfo);

                ConnectionEventArgs args = CreateConnectionEventArgs(sessionInfo, ConnectionAction.ClientConnect);
                // The event is raised with a null sender after the session is already in the
                // collection.
                CacheService.OnClientConnected(null, args);
            }
        }

        /// <summary>
        /// Отключение клиента от сервиса
        /// </summary>
        /// <param name="sessionId">Идентификатор сессии</param>
        public void Disconnect(string sessionId)
        {
            SessionInfo sessionInfo = Sessions[sessionId];
            // An unknown session id does nothing and raises no event.
            if (sessionInfo != null)
            {
                Sessions.Remove(sessionInfo);

                ConnectionEventArgs args = CreateConnectionEventArgs(sessionInfo, ConnectionAction.ClientDisconnect);
                CacheService.OnClientDisconnected(null, args);
            }
        }

        /// <summary>
        /// Создает объект сессии нового соединения
        /// </summary>
        private SessionInfo CreateSessionInfo(ClientInfo clientInfo)
        {
            return new SessionInfo()
            {
                ClientInfo = clientInfo,
                ConnectTime = DateTime.Now,
                SessionId = this.CurrentSessionId
            };
        }

        /// <summary>
        /// Создает аргумент события для подключения клиента
        /// </summary>
        private ConnectionEventArgs CreateConnectionEventArgs(SessionInfo sessionInfo, ConnectionAction action)
        {
            ConnectionEventArgs args = new ConnectionEventArgs();
            args.Action = action;
            args.ClientInfo = sessionInfo.ClientInfo;
            args.ClientSessionId = sessionInfo.SessionId;
            // Time is always the connect time, including in disconnect events. It is the local
            // DateTime.Now value, expressed in ticks.
            args.Time = sessionInfo.ConnectTime.Ticks;
            return args;
        }
    }
}
