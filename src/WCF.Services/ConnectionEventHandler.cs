namespace Allabex.WCF.Services
{
    /// <summary>
    /// Обработчик события о подключении и отключении клиента
    /// </summary>
    public delegate void ConnectionEventHandler(object sender, ConnectionEventArgs args);
}
