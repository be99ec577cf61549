using System;
using System.Collections.Generic;
using System.ServiceModel;
using Allabex.WCF.Common;
using Allabex.WCF.Services;
using Allabex.Core.Caching;

namespace Allabex.WCF.CacheService
{
    [ServiceContract(Namespace = CommonServiceConstants.TargetNamespace, SessionMode = SessionMode.Required, CallbackContract = typeof(IActionCallBackService))]
    public partial interface ICacheService : IServiceConnection
    {
        #region Общие методы

        /// <summary>
        /// Выполнить метод сервиса по его имени
        /// </summary>
        /// <param name="methodName">Имя вызываемого метода</param>
        /// <param name="methodParams">Сериализованные параметры метода</param>
        /// <returns>Сериализованный результат выполнения метода</returns>
        [OperationContract]
        byte[] ExecuteMethod(string methodName, byte[] methodParams);

        /// <summary>
        /// Получить версию сервиса
        /// </summary>
        [OperationContract]
        string GetVersion();

        #endregion

        #region Методы Cache сервиса
        /// <summary>
        /// Записать объект в кэш.
        /// </summary>
        /// <param name="obj">Контейнер с информацией об объекте.</param>
        [OperationContract]
        Guid WriteObject(byte[] obj, TransferObjectDescription objDescript);

        /// <summary>
        /// Загрузить объект из кэша.
        /// </summary>
        /// <param name="objectId">Идентификатор объекта.</param>
        /// <returns>Контейнер с информацией об объекте.</returns>
        [OperationContract]
        TransferObjectContainer ReadObject(Guid objectId);

        /// <summary>
        /// Поиск объекта в кэше по описанию.
        /// </summary>
        /// <param name="searchDescript">Описание искомого объекта.</param>
        /// <returns>Список с описаниями найденных в кэше объектов.</returns>
        [OperationContract]
        List<TransferObjectDescription> FindByDescription(TransferObjectDescription searchDescript);

        /// <summary>
        /// Поиск объекта в кэше по коду.
        /// </summary>
        /// <param name="objCode">Код искомого объекта.</param>
        /// <returns>Список с описаниями найденных в кэше объектов.</returns>
        [OperationContract]
        List<TransferObjectDescription> FindByObjectCode(string objCode);

        /// <summary>
        /// Поиск объекта в кэше по критериям.
        /// </summary>
        /// <param name="criteries">Список критериев поиска объекта.</param>
        /// <returns>Список с описаниями найденных в кэше объектов.</returns>
        [OperationContract]
        List<TransferObjectDescription> FindByCriteria(List<ObjectSearchCriteria> criteries);

        /// <summary>
        /// Поиск объекта в кэше по пути и критериям.
        /// </summary>
        /// <param name="criteries">Список критериев поиска объекта.</param>
        /// <returns>Список с описаниями найденных в кэше объектов.</returns>
        [OperationContract]
        List<TransferObjectDescription> FindByPathAndCriteria(string objPath, List<ObjectSearchCriteria> criteries);
        
        /// <summary>
        /// Поиск объекта в кэше по типу объекта
        /// </summary>
        /// <param name="objTypeName"></param>
        /// <returns></returns>
        [OperationContract]
        List<TransferObjectDescription> FindByObjectType(string objTypeName);

        #endregion
    }
}
