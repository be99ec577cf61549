namespace Allabex.WCF.Services
{
    /// <summary>
    /// Действие соединения
    /// </summary>
    public enum ConnectionAction
    {
        /// <summary>
        /// Подключение клиента
        /// </summary>
        ClientConnect,
        /// <summary>
        /// Отключение клиента
        /// </summary>
        ClientDisconnect
    }
}
