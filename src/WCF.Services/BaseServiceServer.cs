using System;
using System.Reflection;
using System.ServiceModel;
using System.Windows.Forms;
using Allabex.WCF.Common;
using Allabex.WCF.Common.Configuration;
using Allabex.WCF.Services.Configuration;

namespace Allabex.WCF.Services
{
    /// <summary>
    /// Базовый класс сервера: размещает WCF-сервис, конечные точки которого заданы в конфигурационном файле программы
    /// </summary>
    public abstract class BaseServiceServer : IDisposable
    {
        #region Поля
        /// <summary>
        /// Формат сообщения об ошибке в обработчике события ({0} - имя события)
        /// </summary>
        protected const string errEventHandlerStringFormat = BaseService.errEventHandlerStringFormat;

        /// <summary>
        /// Признак освобожденных ресурсов
        /// </summary>
        protected bool disposed = false;

        private readonly Type m_ServiceType;
        private ServiceHost m_Host;
        #endregion

        #region Конструктор
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="serviceType">Тип размещаемого сервиса</param>
        protected BaseServiceServer(Type serviceType)
        {
            m_ServiceType = serviceType;
            ServiceConfigurator = new ServiceConfigurator();
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Состояние сервера
        /// </summary>
        public ServiceState State { get; private set; }

        /// <summary>
        /// Элемент управления программы-хоста, через который вызываются события (null - напрямую)
        /// </summary>
        public Control VisualContainer { get; set; }

        /// <summary>
        /// Конфигуратор сервера
        /// </summary>
        public ServiceConfigurator ServiceConfigurator { get; private set; }

        /// <summary>
        /// Хост WCF-сервиса (null - сервер остановлен)
        /// </summary>
        public ServiceHost Host
        {
            get { return m_Host; }
        }
        #endregion

        #region Методы
        /// <summary>
        /// Запуск сервера: открывает хост сервиса
        /// </summary>
        public virtual void Start()
        {
            // Each start makes a new host. A failed Open aborts it, and CloseHost leaves State
            // STOPPED and Host null before the error is rethrown.
            m_Host = new ServiceHost(m_ServiceType);
            try
            {
                m_Host.Open();
            }
            catch
            {
                CloseHost(true);
                throw;
            }
            // RUNNING is set only after Open succeeded.
            State = ServiceState.RUNNING;
        }

        /// <summary>
        /// Остановка сервера: закрывает хост сервиса
        /// </summary>
        public virtual void Stop()
        {
            // Close waits for the host to shut down in an orderly way, while Abort in the failure
            // and immediate paths does not.
            CloseHost(false);
        }

        /// <summary>
        /// Удаление сервера
        /// </summary>
        public abstract void Destroy();

        /// <summary>
        /// Открывает окно настроек; по OK измененные настройки сохраняются
        /// </summary>
        public void ShowConfigEditForm()
        {
            using (ConfigEditForm configForm = new ConfigEditForm())
            {
                InitConfigEditForm(configForm);
                // Settings are written only when the dialog is accepted and something differs from
                // the live settings. Cancel or no change saves nothing.
                if (configForm.ShowDialog() == DialogResult.OK && !configForm.Settings.Equals(ServiceConfigurator.Settings))
                {
                    configForm.Settings.CopyTo(ServiceConfigurator.Settings);
                    ServiceConfigurator.Settings.Save();
                }
            }
        }

        /// <summary>
        /// Настройка формы конфигурации: в нее помещается копия настроек
        /// </summary>
        protected virtual void InitConfigEditForm(ConfigEditForm configForm)
        {
            // The form edits a copy, so the live settings stay untouched until the changes are
            // accepted.
            configForm.Settings = ServiceConfigurator.Settings.Copy();
        }

        private void CloseHost(bool immediately)
        {
            // With no host this is a no-op, apart from setting State to STOPPED.
            if (m_Host != null)
            {
                if (immediately)
                    m_Host.Abort();
                else
                    m_Host.Close();
                // Clearing the field makes Host report a stopped server, and a repeat close does
                // nothing.
                m_Host = null;
            }

            State = ServiceState.STOPPED;
        }
        #endregion

        #region События
        /// <summary>
        /// Подключение клиента к сервису
        /// </summary>
        public event ConnectionEventHandler ClientConnected;

        /// <summary>
        /// Отключение клиента от сервиса
        /// </summary>
        public event ConnectionEventHandler ClientDisconnected;

        /// <summary>
        /// Ошибка во время работы сервиса
        /// </summary>
        public event ServiceErrorEventHandler Error;

        /// <summary>
        /// Re-Action - подключение клиента к сервису
        /// </summary>
        protected void OnClientConnected(object sender, ConnectionEventArgs args)
        {
            RaiseEvent(ClientConnected, "ClientConnected", sender, args);
        }

        /// <summary>
        /// Re-Action - отключение клиента от сервиса
        /// </summary>
        protected void OnClientDisconnected(object sender, ConnectionEventArgs args)
        {
            RaiseEvent(ClientDisconnected, "ClientDisconnected", sender, args);
        }

        /// <summary>
        /// Re-Error - ошибка сервиса; без обработчиков пишется в протокол
        /// </summary>
        protected void OnError(object sender, ServiceErrorEventArgs args)
        {
            // With no subscribers, errors are written to the log instead of being lost.
            if (Error == null)
                Logger.Error(args.Error.GetExceptionStackTrace());
            else
                RaiseEvent(Error, "Error", sender, args);
        }

        /// <summary>
        /// A null handler is ignored. Invoke is used only off the container's thread, otherwise the
        /// handler is called on the current thread.
        /// </summary>
        private void RaiseEvent(Delegate handler, string eventName, object sender, EventArgs args)
        {
            if (handler != null)
            {
                try
                {
                    if (VisualContainer != null && VisualContainer.InvokeRequired)
                        VisualContainer.Invoke(handler, sender, args);
                    else
                        handler.DynamicInvoke(sender, args);
                }
                catch (Exception ex)
                {
                    // DynamicInvoke wraps handler exceptions in TargetInvocationException.
                    // Unwrapping keeps the handler's own exception as the inner one.
                    throw new Exception(string.Format(errEventHandlerStringFormat, eventName), ex is TargetInvocationException ? ex.InnerException : ex);
                }
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Освобождение ресурсов: закрывает хост сервиса
        /// </summary>
        /// <param name="disposing">true - освобождение ресурсов, false - финализация</param>
        /// <param name="immediately">true - хост прерывается, а не закрывается</param>
        protected virtual void Dispose(bool disposing, bool immediately)
        {
            // The host is touched only on explicit disposal, never from finalization.
            if (disposing)
                CloseHost(immediately);

            disposed = true;
        }

        void IDisposable.Dispose()
        {
            // Explicit disposal closes the host gracefully, not immediately.
            Dispose(true, false);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
