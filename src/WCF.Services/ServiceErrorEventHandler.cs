namespace Allabex.WCF.Services
{
    /// <summary>
    /// Обработчик события об ошибке сервиса
    /// </summary>
    public delegate void ServiceErrorEventHandler(object sender, ServiceErrorEventArgs args);
}
