using System;
using System.Collections.Generic;
using System.ServiceModel;
using Allabex.WCF.Common;
using System.Windows.Forms;
using Allabex.Core.Caching;
using Allabex.WCF.Services;

namespace Allabex.WCF.CacheService
{
    /// <summary>
    /// Контракт для кэш-сервиса
    /// </summary>
    public partial interface ICacheService : IServiceConnection
    {
        /// <summary>
        /// Кэширует объект, возвращает его код и уникальный идентификатор
        /// </summary>
        /// <param name="obj">Сериализованный объект</param>
        /// <param name="description">Описание объекта</param>
        [OperationContract]
        void SaveObject(byte[] obj, ref ObjectDescription description);


        /// <summary>
        /// Получает объект из кэша по указанному guid-у
        /// </summary>
        /// <param name="objectId">guid объекта</param>
        /// <returns>Объект</returns>
        [OperationContract]
        ObjectContainer GetObject(Guid objectId);


        /// <summary>
        /// Удаляет из кэша объект по указанному guid-у
        /// </summary>
        /// <param name="objectId">guid объекта</param>
        [OperationContract(IsOneWay = true)]
        void DeleteObject(Guid objectId);


        /// <summary>
        /// Проверяет наличие закэшированного объекта по указанному guid-у
        /// </summary>
        /// <param name="objectId">guid объекта</param>
        /// <returns>true - если объект закэширован, false - объект не закэширован</returns>
        [OperationContract]
        bool IsObjectCached(Guid objectId);


        /// <summary>
        /// Возвращает тип хранилища закэшированных объектов
        /// </summary>
        /// <returns>Тип хранилища</returns>
        [OperationContract]
        StorageType GetStorageType();

        #region Search methods
        /// <summary>
        /// Выполняет поиск объектов по расширенному описанию объекта
        /// </summary>
        /// <param name="searchDescript">Расширенное описание объекта</param>
        /// <returns>Список найденных соответствующих объектов</returns>
        [OperationContract]
        List<ObjectDescription> SearchByDescription(ObjectDescription searchDescript);


        /// <summary>
        /// Выполняет поиск объектов по коду объекта
        /// </summary>
        /// <param name="objCode">Код объекта</param>
        /// <returns>Список соответствующих объектов</returns>
        [OperationContract]
        List<ObjectDescription> SearchByCode(string objCode);


        /// <summary>
        /// Выполняет поиск объектов по критериям поиска
        /// </summary>
        /// <param name="criteries">Критерии поиска</param>
        /// <returns>Список соответствующих объектов</returns>
        [OperationContract]
        List<ObjectDescription> SearchByCriteria(List<ObjectSearchCriteria> criteries);


        /// <summary>
        /// Выполняет поиск объектов по критериям поиска и пути к объекту кэширования
        /// </summary>
        /// <param name="objPath">Путь</param>
        /// <param name="criteries">Критерии поиска</param>
        /// <returns>Список соответствующих объектов</returns>
        [OperationContract]
        List<ObjectDescription> SearchByPathAndCriteria(string objPath, List<ObjectSearchCriteria> criteries);
        #endregion
    }
}
