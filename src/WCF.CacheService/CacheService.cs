using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

using System.ServiceModel;
using System.ServiceModel.Description;

using Allabex.WCF.Common;
using Allabex.WCF.Common.MultiThreading;
using Allabex.WCF.Services;
using Allabex.WCF.Services.Configuration;
using Allabex.WCF.CacheService.Configuration;

using Allabex.Core.Caching;

namespace Allabex.WCF.CacheService
{
    /// <summary>
    /// One instance is created per client session, and calls within a session may run concurrently.
    /// All cache state lives in the static fields below, so it is shared by every session.
    /// Exceptions rethrown by operations reach the client as faults that carry their details.
    /// </summary>
    [ServiceBehavior(
        Name = "CacheService",
        Namespace = CommonServiceConstants.TargetNamespace,
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false,
        IncludeExceptionDetailInFaults = true)]
    public class CacheService : BaseService, ICacheService, IDisposable
    {
        #region Составляющие сервиса
        /// <summary>
        /// These static fields are shared by all session instances and outlive any single session.
        /// </summary>
        static BackgroundWorker bgWorker;
        static ConnectionManager m_ConnectionManager;
        static CacheObjectManager m_CacheManager;
        #endregion

        #region Конструктор/Деструктор сервиса
        /// <summary>
        /// Runs once, before the first use of the type. It sets the event log name before anything
        /// can log. If loading the settings fails, the error is reported and type initialization
        /// still completes.
        /// </summary>
        static CacheService()
        {
            Logger.EventLogName = "Allabex CacheService";
            try
            {
                // Подгружаем настройки сервиса
                CacheServiceSettings.Initialize();
            }
            catch (Exception exc)
            {
                string message = "Ошибка при инициализации настроек сервиса." + Environment.NewLine + "Применены настройки по умолчанию.";
                Exception error = new Exception(message, exc);
                // The sender is null because no instance exists yet.
                OnError(null, error);
            }
        }
        protected bool disposed = false;
        CacheService()
        {
            // Every new session re-checks this flag. If an earlier start failed, the next session
            // to connect retries it. While a start is in progress, StartAsync returns without
            // doing anything. Start errors go to OnError so that creating the session itself does
            // not fail.
            if (!BaseService.Initialized)
            {
                // Если сервис не инициализирован, то запускаем его
                try
                {
                    // Запуск сервиса в асинхронном режиме
                    CacheService.StartAsync();
                }
                catch (Exception exc)
                {
                    OnError(this, exc);
                }
            }
        }
        #endregion

        #region ICacheService - Общие методы
        /// <summary>
        /// Идентификатор текущей сессии
        /// </summary>
        public static string CurrentSessionId
        {
            get
            {
                // Outside a WCF call (the start-up worker, the observe callback, the finalizer)
                // there is no OperationContext, and the id is "".
                if (OperationContext.Current != null)
                    return OperationContext.Current.SessionId;
                else
                    return "";
            }
        }
        /// <summary>
        /// Соединистель с клиентами
        /// </summary>
        public static ConnectionManager ConnectionManager
        {
            get
            {
                // Created on first access and then reused by every session.
                if (m_ConnectionManager == null)
                    m_ConnectionManager = new ConnectionManager();
                return m_ConnectionManager;
            }
        }
        /// <summary>
        /// Получить менеджера кэша
        /// </summary>
        public static CacheObjectManager CacheManager
        {
            get
            {
                // The manager is built from the settings in effect on first access. Later changes
                // to Settings do not reach it, and Stop does not reset it.
                if (m_CacheManager == null)
                {
                    m_CacheManager = new CacheObjectManager(Settings.StorageType, Settings.CacheDir);
                    // Subscribed once, when the manager is created. Each expired object is deleted
                    // from storage first and then dropped from CachedObjects. Action is raised
                    // only after all of them are gone.
                    m_CacheManager.Observed += (sender, e) =>
                    {
                        // Освобождаем кэш (финальное действие сервиса)
                        foreach (CacheObjectInfo objInfo in e.Objects)
                        {
                            try
                            {
                                // A failed storage delete is ignored, so the in-memory entry is
                                // still removed below.
                                m_CacheManager.Storage.Delete(objInfo);
                            }
                            catch { }

                            m_CacheManager.CachedObjects.Remove(objInfo.ObjectId);
                        }

                        // Re-Action для логгирования дествий сервиса
                        OnAction(e);
                    };
                }

                return m_CacheManager;
            }
        }
        /// <summary>
        /// Выполнить метод сервиса по его имени
        /// </summary>
        /// <param name="methodName">Имя вызываемого метода</param>
        /// <param name="methodParams">Сериализованные параметры метода</param>
        /// <returns>Сериализованный результат выполнения метода</returns>
        public byte[] ExecuteMethod(string methodName, byte[] methodParams)
        {
            try
            {
                // Calls made while storage is still being restored are refused. The refusal goes
                // through the outer catch and comes back as a serialized exception.
                if (BaseService.Initializing)
                    throw new Exception("Идет запуск сервиса ...");

                object[] param;
                using (MemoryStream stream = new MemoryStream(methodParams))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new MethodParamsBinder();
                    // The payload must deserialize to object[]. Any other shape ends in the outer
                    // catch. The binder is set before Deserialize, so it applies to every type in
                    // the payload.
                    param = (object[])formatter.Deserialize(stream);
                }

                // Получаем необходимый метод сервиса
                MethodInfo serviceMethod = typeof(CacheService).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).SingleOrDefault(mi => mi.Name.Equals(methodName, StringComparison.CurrentCultureIgnoreCase));
                // The lookup above ignores case and covers only public instance methods declared
                // on CacheService. If two such methods share a name ignoring case, SingleOrDefault
                // throws for every call to that name.
                if (serviceMethod == null)
                    throw new Exception(string.Format("Метод '{0}' для выполнения на сервере не найден.", methodName));

                // Выполняем необходимый метод сервиса
                try
                {
                    // The count and types in param must match the method's signature. Exceptions
                    // from the method arrive wrapped by Invoke and are wrapped once more below.
                    // Values written to ref parameters, as in SaveObject, stay in param and are
                    // never sent back.
                    object result = serviceMethod.Invoke(this, param);

                    // Сериализируем возвращаемый данные
                    if (result != null)
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            BinaryFormatter formatter = new BinaryFormatter();
                            formatter.Serialize(stream, result);

                            return stream.ToArray();
                        }
                    }
                    else
                        return null;
                }
                catch (Exception exc)
                {
                    throw new Exception(string.Format("Ошибка при выполнении на сервере метода '{0}'.", serviceMethod.Name), exc);
                }
            }
            catch (Exception exc)
            {
                // Errors never reach the client as a fault. The client receives a serialized plain
                // Exception that holds only the message text, without the original type or inner
                // exceptions, so it must check whether the result is an Exception.
                OnError(this, exc);

                // Сериализируем возвращаемый данные
                using (MemoryStream stream = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(stream, new Exception(exc.GetExceptionMessage()));

                    return stream.ToArray();
                }
            }
        }
        /// <summary>
        /// Получить версию сервиса
        /// </summary>
        public string GetVersion()
        {
            return AppHostInfo.ExeVersion;
        }
        #endregion

        #region ICacheService - методы сервиса Cache
        /// <summary>
        /// Записать объект в кэш.
        /// </summary>
        /// <param name="obj">Контейнер с информацией об объекте.</param>
        public Guid WriteObject(byte[] obj, TransferObjectDescription objDescript)
        {
            // The returned id is read from this same description instance after the save.
            // SaveObject does not replace the reference, so an id assigned during the save shows
            // up here only if it is written into this instance.
            ObjectDescription objDescription = objDescript.ObjectDescription();

            SaveObject(obj, ref objDescription);

            return objDescription.ObjectId;
        }

        /// <summary>
        /// Загрузить объект из кэша.
        /// </summary>
        /// <param name="objectId">Идентификатор объекта.</param>
        /// <returns>Контейнер с информацией об объекте.</returns>
        public TransferObjectContainer ReadObject(Guid objectId)
        {
            ObjectContainer objContainer = GetObject(objectId);

            // For an unknown id the client gets null. GetObject has already raised the Reading
            // event regardless.
            if (objContainer != null)
                return new TransferObjectContainer(objContainer);

            return null;
        }

        /// <summary>
        /// Поиск объекта в кэше по описанию.
        /// </summary>
        /// <param name="searchDescript">Описание искомого объекта.</param>
        /// <returns>Список с описаниями найденных в кэше объектов.</returns>
        public List<TransferObjectDescription> FindByDescription(TransferObjectDescription searchDescript)
        {
            // The search raises the Searching event inside SearchByDescription, so this wrapper
            // must not raise it again.
            return SearchByDescription(searchDescript.ObjectDescription()).Select(descript => new TransferObjectDescription(descript)).ToList();
        }

        /// <summary>
        /// Поиск объекта в кэше по коду.
        /// </summary>
        /// <param name="objCode">Код искомого объекта.</param>
        /// <returns>Список с описаниями найденных в кэше объектов.</returns>
        public List<TransferObjectDescription> FindByObjectCode(string objCode)
        {
            return SearchByCode(objCode).Select(descript => new TransferObjectDescription(descript)).ToList();
        }

        /// <summary>
        /// Поиск объекта в кэше по критериям.
        /// </summary>
        /// <param name="criteries">Список критериев поиска объекта.</param>
        /// <returns>Список с описаниями найденных в кэше объектов.</returns>
        public List<TransferObjectDescription> FindByCriteria(List<ObjectSearchCriteria> criteries)
        {
            return SearchByCriteria(criteries).Select(descript => new TransferObjectDescription(descript)).ToList();
        }

        /// <summary>
        /// Поиск объекта в кэше по критериям.
        /// </summary>
        /// <param name="criteries">Список критериев поиска объекта.</param>
        /// <returns>Список с описаниями найденных в кэше объектов.</returns>
        public List<TransferObjectDescription> FindByPathAndCriteria(string objPath, List<ObjectSearchCriteria> criteries)
        {
            return SearchByPathAndCriteria(objPath, criteries).Select(descript => new TransferObjectDescription(descript)).ToList();
        }

        /// <summary>
        /// Поиск объекта в кэше по типу объекта
        /// </summary>
        /// <param name="objTypeName"></param>
        /// <returns></returns>        
        public List<TransferObjectDescription> FindByObjectType(string objTypeName)
        {
            try
            {
                // Unlike the other searches, this one raises its event here, not in a Search*
                // method.
                List<CacheObjectInfo> objects = CacheManager.FindByObjectType(objTypeName);

                // Re-Action для логгирования действий клиента
                OnAction(CreateActionEventArgs(objects, CacheAction.Searching));

                return objects.Select(objInfo => new TransferObjectDescription(objInfo.Description)).ToList();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Записать объект в кэш.
        /// </summary>
        /// <param name="obj">Контейнер с информацией об объекте.</param>
        /// <param name="objDescript">Заполняемое свойство входящего параметра несет дополнительную информацию о записываемом в кэш объекте.</param>
        public void SaveObject(byte[] obj, ref ObjectDescription objDescript)
        {
            try
            {
                // Подготавливаем данные для записи в кэш
                ObjectContainer container = new ObjectContainer(obj, objDescript);

                // The action must be decided before saving, because after a successful save the
                // object is always cached and every save would be logged as Updating.
                CacheAction action;
                if (CacheManager.IsObjectCached(objDescript.ObjectId))
                    action = CacheAction.Updating;
                else
                    action = CacheAction.Adding;

                CacheObjectInfo objInfo = CacheManager.SaveObject(container);

                // Re-Action для логгирования дествий клиента
                OnAction(CreateActionEventArgs(objInfo, action));
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Загрузить объект из кэша.
        /// </summary>
        /// <param name="objectId">Идентификатор объекта.</param>
        /// <returns></returns>
        public ObjectContainer GetObject(Guid objectId)
        {
            try
            {
                CacheObjectInfo objInfo;
                // objInfo may come back null. The Reading event is still raised, with an empty
                // Objects list.
                ObjectContainer objContainer = CacheManager.GetObject(objectId, out objInfo);

                // Re-Action для логгирования дествий клиента
                OnAction(CreateActionEventArgs(objInfo, CacheAction.Reading));

                return objContainer;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Удалить объект из кэша.
        /// </summary>
        /// <param name="objectId">Идентификатор объекта.</param>
        public void DeleteObject(Guid objectId)
        {
            try
            {
                CacheObjectInfo objInfo;
                // Deleting is raised even when objInfo is null. In that case the event carries no
                // objects.
                CacheManager.DeleteObject(objectId, out objInfo);

                // Re-Action для логгирования дествий клиента
                OnAction(CreateActionEventArgs(objInfo, CacheAction.Deleting));
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Признак наличия объекта в кэше.
        /// </summary>
        /// <param name="objectId">Идентификатор объекта.</param>
        /// <returns></returns>
        public bool IsObjectCached(Guid objectId)
        {
            try
            {
                return CacheManager.IsObjectCached(objectId);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Получить тип хранилица кэша.
        /// </summary>
        /// <returns></returns>
        public StorageType GetStorageType()
        {
            try
            {
                return CacheManager.Storage.GetStorageType();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Поиск объекта в кэше по описанию.
        /// </summary>
        /// <param name="searchDescript">Описание искомого объекта.</param>
        /// <returns>Список с описаниями найденных в кэше объектов.</returns>
        public List<ObjectDescription> SearchByDescription(ObjectDescription searchDescript)
        {
            try
            {
                List<CacheObjectInfo> objects = CacheManager.FindByDescription(searchDescript);

                // Re-Action для логгирования действий клиента
                OnAction(CreateActionEventArgs(objects, CacheAction.Searching));

                return objects.Select(objInfo => objInfo.Description).ToList();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Поиск объекта в кэше по коду.
        /// </summary>
        /// <param name="objCode">Код искомого объекта.</param>
        /// <returns>Список с описаниями найденных в кэше объектов.</returns>
        public List<ObjectDescription> SearchByCode(string objCode)
        {
            try
            {
                List<CacheObjectInfo> objects = CacheManager.FindByObjectCode(objCode);

                // Re-Action для логгирования действий клиента
                OnAction(CreateActionEventArgs(objects, CacheAction.Searching));

                return objects.Select(objInfo => objInfo.Description).ToList();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Поиск объекта в кэше по критериям.
        /// </summary>
        /// <param name="criteries">Список критериев поиска объекта</param>
        /// <returns>Список с описаниями найденных в кэше объектов.</returns>
        public List<ObjectDescription> SearchByCriteria(List<ObjectSearchCriteria> criteries)
        {
            try
            {
                List<CacheObjectInfo> objects = CacheManager.FindByCriteria(criteries);

                // Re-Action для логгирования действий клиента
                OnAction(CreateActionEventArgs(objects, CacheAction.Searching));

                return objects.Select(objInfo => objInfo.Description).ToList();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Поиск объекта в кэше по критериям.
        /// </summary>
        /// <param name="criteries">Список критериев поиска объекта</param>
        /// <returns>Список с описаниями найденных в кэше объектов.</returns>
        public List<ObjectDescription> SearchByPathAndCriteria(string objectPath, List<ObjectSearchCriteria> criteries)
        {
            try
            {
                List<CacheObjectInfo> objects = CacheManager.FindByPathAndCriteria(objectPath, criteries);

                // Re-Action для логгирования действий клиента
                OnAction(CreateActionEventArgs(objects, CacheAction.Searching));

                return objects.Select(objInfo => objInfo.Description).ToList();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        #endregion

        #region Дополнительные методы сервиса
        /// <summary>
        /// Получить настройки сервиса
        /// </summary>
        public static CacheServiceSettings Settings
        {
            // Read on every access, so callers always see the current settings object.
            get { return CacheServiceSettings.Current; }
        }

        /// <summary>
        /// Получить информацию о клиентах подключенных к сервису
        /// </summary>
        public static SessionCollection Sessions
        {
            get
            {
                return ConnectionManager.Sessions;
            }
        }

        /// <summary>
        /// Старт сервиса
        /// </summary>
        public static void Start()
        {
            // Если сервис уже был запущен, то выходим
            if (BaseService.Initialized)
                throw new Exception(string.Format("Сервис '{0}' уже запущен.", typeof(CacheService).Name));

            // A second Start during initialization returns silently, without waiting and without
            // an error. Only an already completed start throws.
            if (!BaseService.Initializing)
            {
                BaseService.Initializing = true;
                try
                {
                    try
                    {
                        // Очищаем список клиентов подключенных к сервису
                        Sessions.Clear();

                        // Проверяем и -- если необходимо -- создаем директорию для кэша
                        if (!Directory.Exists(Settings.CacheDir))
                            Directory.CreateDirectory(Settings.CacheDir);

                        // ReStore кэш
                        StorageContent content = CacheManager.ReadStorage();
                        // A null content is tolerated and treated as having nothing to report.
                        if (content != null && content.ErrorObjects.Count > 0)
                        {
                            ActionEventArgs args = CreateActionEventArgs(content.ErrorObjects.Keys.ToList(), CacheAction.Removing);
                            // Start-up runs outside any client session, so the client info is
                            // taken from ClientInfo.Current instead of from a session.
                            args.ClientInfo = ClientInfo.Current;

                            // Re-Action для логгирования дествий сервиса
                            OnAction(args);
                        }

                        // Запуск сканнирования кэша
                        CacheManager.RunObserve(CommonCacheConstants.CacheScanPeriod);

                        // Устанавливаем признак активности
                        BaseService.Initialized = true;
                    }
                    catch (Exception exc)
                    {
                        string message = string.Format("Ошибка при старте сервиса '{0}'.", typeof(CacheService).Name);
                        throw new Exception(message, exc);
                    }
                }
                finally
                {
                    BaseService.Initializing = false;
                }
            }
        }

        /// <summary>
        /// Старт сервиса (асинхронный)
        /// </summary>
        public static void StartAsync()
        {
            // Если сервис уже был запущен, то выходим
            if (BaseService.Initialized)
                throw new Exception(string.Format("Сервис '{0}' уже запущен.", typeof(CacheService).Name));

            if (!BaseService.Initializing)
            {
                // In the async path, Initializing stays true until the worker completes. It is
                // cleared in RunWorkerCompleted, or in the catch below if the set-up itself
                // throws.
                BaseService.Initializing = true;
                try
                {
                    // Очищаем список клиентов подключенных к сервису
                    Sessions.Clear();

                    // Проверяем и -- если необходимо -- создаем директорию для кэша
                    if (!Directory.Exists(Settings.CacheDir))
                        Directory.CreateDirectory(Settings.CacheDir);

                    // ReStore кэш
                    bgWorker = new BackgroundWorker();
                    // Only the storage read runs on the worker thread. Reporting, observing and
                    // setting the flag happen in RunWorkerCompleted.
                    bgWorker.DoWork += (sender, e) =>
                    {
                        e.Result = CacheManager.ReadStorage();
                    };
                    bgWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        // Cleared before the error check, so a failed start leaves both flags
                        // false and the next session retries it.
                        BaseService.Initializing = false;
                        // Result must not be read when Error is set, because BackgroundWorker
                        // throws on that access.
                        if (e.Error != null)
                        {
                            // No caller is waiting on this thread, so the error can only be
                            // reported, not thrown.
                            OnError(null, new Exception(string.Format("Ошибка при старте сервиса '{0}'.", typeof(CacheService).Name), e.Error));
                            return;
                        }

                        StorageContent content = (StorageContent)e.Result;
                        if (content != null && content.ErrorObjects.Count > 0)
                        {
                            ActionEventArgs args = CreateActionEventArgs(content.ErrorObjects.Keys.ToList(), CacheAction.Removing);
                            args.ClientInfo = ClientInfo.Current;

                            // Re-Action для логгирования дествий сервиса
                            OnAction(args);
                        }

                        // Запуск сканнирования кэша
                        CacheManager.RunObserve(CommonCacheConstants.CacheScanPeriod);

                        // Устанавливаем признак активности
                        BaseService.Initialized = true;
                    };
                    bgWorker.RunWorkerAsync();
                }
                catch (Exception exc)
                {
                    BaseService.Initializing = false;

                    string message = string.Format("Ошибка при старте сервиса '{0}'.", typeof(CacheService).Name);
                    throw new Exception(message, exc);
                }
            }
        }

        /// <summary>
        /// Остановка сервиса
        /// </summary>
        public static void Stop()
        {
            try
            {
                // Stop only disposes the worker, stops scanning and clears the flag. Sessions and
                // the cache manager are kept, and a later start reads storage again into the same
                // manager.
                if (bgWorker != null)
                {
                    bgWorker.Dispose();
                    bgWorker = null;
                }

                CacheManager.StopObserve();

                // Устанавливаем признак активности
                BaseService.Initialized = false;
            }
            catch (Exception exc)
            {
                string message = string.Format("Ошибка при остановке сервиса '{0}'.", typeof(CacheService).Name);
                throw new Exception(message, exc);
            }
        }

        /// <summary>
        /// Подключение клиента к сервису
        /// </summary>
        /// <param name="clientInfo">Информация о клиенте</param>
        /// <returns></returns>
        public bool Connect(ClientInfo clientInfo)
        {
            try
            {
                ConnectionManager.Connect(clientInfo);
                // Failures are reported through OnError, and the client sees only false.
                return true;
            }
            catch (Exception exc)
            {
                string message = "Ошибка при подключении клиента к сервису.";
                OnError(this, new Exception(message, exc));

                return false;
            }
        }

        /// <summary>
        /// Отключение клиента от сервиса
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // Uses the id of the calling session. Outside a WCF call that id is "".
                ConnectionManager.Disconnect(CurrentSessionId);
            }
            catch (Exception exc)
            {
                string message = "Ошибка при отключении клиента от сервиса.";
                OnError(this, new Exception(message, exc));
            }
        }
        #endregion

        #region Логгирование событий сервиса
        public static void WriteInfoToLog(string text)
        {
            Logger.Info(text);
        }
        public static void WriteWarningToLog(string text)
        {
            Logger.Warning(text);
        }
        public static void WriteErrorToLog(string text)
        {
            Logger.Error(text);
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Create action event arguments
        /// </summary>
        /// <param name="objInfo">Cache object info</param>
        /// <param name="action">Cache action</param>
        /// <returns></returns>
        static ActionEventArgs CreateActionEventArgs(CacheObjectInfo objInfo, CacheAction action)
        {
            // Подготавливаем данные по событию
            ActionEventArgs args = new ActionEventArgs();
            args.Action = action;
            args.ClientSessionId = CurrentSessionId;
            if (objInfo != null)
                args.Objects.Add(objInfo);
            // Local time in ticks, for example 1 second = 10,000,000 ticks.
            args.Time = DateTime.Now.Ticks;

            // Получаем данные о клиенте
            SessionInfo sessionInfo = Sessions[CurrentSessionId];
            // ClientInfo is filled only when the session is found in Sessions. Otherwise it stays
            // null.
            if (sessionInfo != null)
                args.ClientInfo = sessionInfo.ClientInfo;

            return args;
        }

        /// <summary>
        /// Create action event arguments
        /// </summary>
        /// <param name="objects">Cache objects infos</param>
        /// <param name="action">Cache action</param>
        /// <returns></returns>
        static ActionEventArgs CreateActionEventArgs(List<CacheObjectInfo> objects, CacheAction action)
        {
            // Подготавливаем данные по событию
            ActionEventArgs args = new ActionEventArgs();
            args.Action = action;
            args.ClientSessionId = CurrentSessionId;
            // Unlike the single-object overload, objects must not be null, because AddRange throws
            // ArgumentNullException on null.
            args.Objects.AddRange(objects);
            args.Time = DateTime.Now.Ticks;

            // Получаем данные о клиенте
            SessionInfo sessionInfo = Sessions[CurrentSessionId];
            if (sessionInfo != null)
                args.ClientInfo = sessionInfo.ClientInfo;

            return args;
        }

        /// <summary>
        /// bgWorker is static, so disposing any session instance disposes the worker shared by the
        /// whole service.
        /// </summary>
        protected virtual void Dispose(bool disposing, bool immediately)
        {
            // Check to see if Dispose has already been called.
            lock (this)
            {
                // Repeated calls, from Dispose and then the finalizer, do nothing after the first.
                if (disposed)
                    return;

                if (disposing)
                {
                    // Dispose managed resources.
                    if (bgWorker != null)
                    {
                        bgWorker.Dispose();
                        bgWorker = null;
                    }
                }

                // Note disposing has been done.
                disposed = true;
            }
        }

        void IDisposable.Dispose()
        {
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            Dispose(true, false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs with disposing false, so it only sets the flag and leaves the shared worker alone.
        /// </summary>
        ~CacheService()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false, false);
        }
        #endregion

        #region Обработчики событий
        /// <summary>
        /// Подключение клиента к сервису
        /// </summary>
        public static event ConnectionEventHandler ClientConnected;
        /// <summary>
        /// Отключение клиента от сервиса
        /// </summary>
        public static event ConnectionEventHandler ClientDisconnected;
        /// <summary>
        /// Действие клиента
        /// </summary>
        public static event EventHandler<ActionEventArgs> Action;
        /// <summary>
        /// Ошибка во время работы сервиса 
        /// </summary>
        public static event ServiceErrorEventHandler Error;
        #endregion

        #region Вызов обработчиков событий
        /// <summary>
        /// Re-Action - подключение клиента к сервису
        /// </summary>
        internal static void OnClientConnected(object sender, ConnectionEventArgs args)
        {
            // Генерируем событие о подключении сессии
            if (ClientConnected != null)
            {
                // Exceptions from subscribers are turned into OnError calls, so a failing handler
                // never fails the operation that raised the event.
                lock (ClientConnected)
                {
                    if (ClientConnected != null)
                    {
                        try
                        {
                            ClientConnected(sender, args);
                        }
                        catch (Exception exc)
                        {
                            string message = string.Format(errEventHandlerStringFormat, "ClientConnected");
                            OnError(sender, new Exception(message, exc));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-Action - отключение клиента от сервиса
        /// </summary>
        internal static void OnClientDisconnected(object sender, ConnectionEventArgs args)
        {
            // Генерируем событие об отключении сессии
            if (ClientDisconnected != null)
            {
                lock (ClientDisconnected)
                {
                    if (ClientDisconnected != null)
                    {
                        try
                        {
                            ClientDisconnected(sender, args);
                        }
                        catch (Exception exc)
                        {
                            string message = string.Format(errEventHandlerStringFormat, "ClientDisconnected");
                            OnError(sender, new Exception(message, exc));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-Action - действия клиента над кэшем
        /// </summary>
        static void OnAction(ActionEventArgs args)
        {
            // Генерируем событие о действии над кэшем
            if (Action != null)
            {
                lock (Action)
                {
                    if (Action != null)
                    {
                        try
                        {
                            // The sender is null because the event is static and may be raised
                            // outside any session instance.
                            Action(null, args);
                        }
                        catch (Exception exc)
                        {
                            string message = string.Format(errEventHandlerStringFormat, "Action");
                            OnError(null, new Exception(message, exc));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-Error - ошибка возникшая при работе сервиса
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="error"></param>
        internal static void OnError(object sender, Exception error)
        {
            // Without an Error subscriber, errors are written straight to the log.
            if (Error != null)
            {
                lock (Error)
                {
                    if (Error != null)
                    {
                        try
                        {
                            if (Error != null)
                                Error(sender, new ServiceErrorEventArgs(error));
                        }
                        catch (Exception exc)
                        {
                            // A failure inside an Error handler is logged directly. Passing it
                            // back to OnError would raise the same failing handlers again.
                            Exception outerExc = new Exception(string.Format(errEventHandlerStringFormat, "Error"), exc);
                            WriteErrorToLog(outerExc.GetExceptionStackTrace());
                        }
                    }
                }
            }
            else
            {
                // Each inner exception of an AgregateException gets its own log entry.
                if (error is AgregateException)
                {
                    foreach (Exception exception in ((AgregateException)error).Exceptions)
                        WriteErrorToLog(exception.GetExceptionStackTrace());
                }
                else
                    WriteErrorToLog(error.GetExceptionStackTrace());
            }
        }
        #endregion
    }
}
