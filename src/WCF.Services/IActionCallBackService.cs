namespace Allabex.WCF.Services
{
    /// <summary>
    /// Контракт обратного вызова клиента
    /// </summary>
    public interface IActionCallBackService
    {
    }
}
