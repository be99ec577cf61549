using System.ServiceModel;
using Allabex.WCF.Common;

namespace Allabex.WCF.Services
{
    /// <summary>
    /// Контракт подключения клиента к сервису
    /// </summary>
    [ServiceContract(Namespace = CommonServiceConstants.TargetNamespace)]
    public interface IServiceConnection
    {
        /// <summary>
        /// Подключение клиента к сервису
        /// </summary>
        /// <param name="clientInfo">Информация о клиенте</param>
        [OperationContract]
        bool Connect(ClientInfo clientInfo);

        /// <summary>
        /// Отключение клиента от сервиса
        /// </summary>
        [OperationContract]
        void Disconnect();
    }
}
