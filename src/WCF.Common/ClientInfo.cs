using System;

namespace Allabex.WCF.Common
{
    /// <summary>
    /// Информация о клиенте сервиса
    /// </summary>
    [Serializable]
    public class ClientInfo
    {
        /// <summary>
        /// Имя компьютера клиента
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// Имя пользователя клиента
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Информация о текущем процессе
        /// </summary>
        public static ClientInfo Current
        {
            get { return new ClientInfo() { MachineName = Environment.MachineName, UserName = Environment.UserName }; }
        }
    }
}
