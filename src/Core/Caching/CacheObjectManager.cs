using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Allabex.Core.Caching
{
    /// <summary>
    /// Менеджер кэша: записи об объектах, их хранилище и сканирование сроков хранения
    /// </summary>
    public class CacheObjectManager
    {
        #region Поля
        private readonly Dictionary<Guid, CacheObjectInfo> m_CachedObjects = new Dictionary<Guid, CacheObjectInfo>();
        private Timer m_ObserveTimer;
        #endregion

        #region Конструктор
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="storageType">Тип хранилища</param>
        /// <param name="cacheDir">Каталог кэша</param>
        public CacheObjectManager(StorageType storageType, string cacheDir)
        {
            Storage = new CacheStorage(storageType, cacheDir);
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Хранилище объектов
        /// </summary>
        public CacheStorage Storage { get; private set; }

        /// <summary>
        /// Записи об объектах в кэше
        /// </summary>
        public Dictionary<Guid, CacheObjectInfo> CachedObjects
        {
            get { return m_CachedObjects; }
        }
        #endregion

        #region События
        /// <summary>
        /// Найдены объекты с истекшим сроком хранения
        /// </summary>
        public event EventHandler<ActionEventArgs> Observed;
        #endregion

        #region Методы
        /// <summary>
        /// Записывает объект в кэш; описанию без идентификатора назначается новый
        /// </summary>
        public CacheObjectInfo SaveObject(ObjectContainer container)
        {
            ObjectDescription description = container.Description;
            if (description.ObjectId == Guid.Empty)
                description.ObjectId = Guid.NewGuid();

            CacheObjectInfo objInfo = new CacheObjectInfo() { ObjectId = description.ObjectId, Description = description };
            lock (m_CachedObjects)
            {
                Storage.Write(container);
                m_CachedObjects[objInfo.ObjectId] = objInfo;
            }

            return objInfo;
        }

        /// <summary>
        /// Читает объект из кэша (null - объекта нет)
        /// </summary>
        public ObjectContainer GetObject(Guid objectId, out CacheObjectInfo objInfo)
        {
            lock (m_CachedObjects)
            {
                if (!m_CachedObjects.TryGetValue(objectId, out objInfo))
                    return null;

                return Storage.Read(objectId);
            }
        }

        /// <summary>
        /// Удаляет объект из кэша
        /// </summary>
        public void DeleteObject(Guid objectId, out CacheObjectInfo objInfo)
        {
            lock (m_CachedObjects)
            {
                if (m_CachedObjects.TryGetValue(objectId, out objInfo))
                {
                    Storage.Delete(objInfo);
                    m_CachedObjects.Remove(objectId);
                }
            }
        }

        /// <summary>
        /// Признак наличия объекта в кэше
        /// </summary>
        public bool IsObjectCached(Guid objectId)
        {
            lock (m_CachedObjects)
                return m_CachedObjects.ContainsKey(objectId);
        }

        /// <summary>
        /// Поиск по описанию: совпадают все заданные в нем поля и свойства
        /// </summary>
        public List<CacheObjectInfo> FindByDescription(ObjectDescription searchDescript)
        {
            return Find(d => (searchDescript.ObjectId == Guid.Empty || d.ObjectId == searchDescript.ObjectId) &&
                IsEmptyOrEqual(searchDescript.ObjectCode, d.ObjectCode) &&
                IsEmptyOrEqual(searchDescript.ObjectPath, d.ObjectPath) &&
                IsEmptyOrEqual(searchDescript.ObjectTypeName, d.ObjectTypeName) &&
                (searchDescript.Properties == null || searchDescript.Properties.All(p => HasProperty(d, p.Key, p.Value))));
        }

        /// <summary>
        /// Поиск по коду объекта
        /// </summary>
        public List<CacheObjectInfo> FindByObjectCode(string objCode)
        {
            return Find(d => d.ObjectCode == objCode);
        }

        /// <summary>
        /// Поиск по имени типа объекта
        /// </summary>
        public List<CacheObjectInfo> FindByObjectType(string objTypeName)
        {
            return Find(d => d.ObjectTypeName == objTypeName);
        }

        /// <summary>
        /// Поиск по критериям: совпадают все
        /// </summary>
        public List<CacheObjectInfo> FindByCriteria(List<ObjectSearchCriteria> criteries)
        {
            return Find(d => criteries.All(c => HasProperty(d, c.Name, c.Value)));
        }

        /// <summary>
        /// Поиск по пути объекта и критериям
        /// </summary>
        public List<CacheObjectInfo> FindByPathAndCriteria(string objPath, List<ObjectSearchCriteria> criteries)
        {
            return Find(d => d.ObjectPath == objPath && criteries.All(c => HasProperty(d, c.Name, c.Value)));
        }

        /// <summary>
        /// Восстанавливает записи кэша из хранилища
        /// </summary>
        public StorageContent ReadStorage()
        {
            lock (m_CachedObjects)
            {
                StorageContent content = Storage.ReadAll();
                m_CachedObjects.Clear();
                foreach (CacheObjectInfo objInfo in content.Objects)
                    m_CachedObjects[objInfo.ObjectId] = objInfo;

                return content;
            }
        }

        /// <summary>
        /// Запускает сканирование кэша на объекты с истекшим сроком хранения
        /// </summary>
        public void RunObserve(TimeSpan period)
        {
            StopObserve();
            m_ObserveTimer = new Timer(state => Observe(), null, period, period);
        }

        /// <summary>
        /// Останавливает сканирование кэша
        /// </summary>
        public void StopObserve()
        {
            if (m_ObserveTimer != null)
            {
                m_ObserveTimer.Dispose();
                m_ObserveTimer = null;
            }
        }

        private void Observe()
        {
            // Обработчик удаляет объекты из CachedObjects, поэтому вызывается под блокировкой
            lock (m_CachedObjects)
            {
                ActionEventArgs args = new ActionEventArgs() { Action = CacheAction.Removing, Time = DateTime.Now.Ticks };
                args.Objects.AddRange(m_CachedObjects.Values.Where(objInfo => objInfo.Description.ExpirationTime < DateTime.Now));
                if (args.Objects.Count > 0 && Observed != null)
                    Observed(this, args);
            }
        }

        private List<CacheObjectInfo> Find(Func<ObjectDescription, bool> match)
        {
            lock (m_CachedObjects)
                return m_CachedObjects.Values.Where(objInfo => match(objInfo.Description)).ToList();
        }

        private static bool IsEmptyOrEqual(string searchValue, string value)
        {
            return string.IsNullOrEmpty(searchValue) || searchValue == value;
        }

        private static bool HasProperty(ObjectDescription description, string name, string value)
        {
            string propertyValue;
            return description.Properties != null && description.Properties.TryGetValue(name, out propertyValue) && propertyValue == value;
        }
        #endregion
    }
}
