namespace Allabex.WCF.Services
{
    /// <summary>
    /// Состояние сервера сервиса
    /// </summary>
    public enum ServiceState
    {
        /// <summary>
        /// Остановлен
        /// </summary>
        STOPPED,
        /// <summary>
        /// Работает
        /// </summary>
        RUNNING
    }
}
