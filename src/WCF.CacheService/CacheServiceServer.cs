using System;
using System.ServiceModel;
using System.Runtime.CompilerServices;
using Allabex.WCF.Services;
using Allabex.WCF.CacheService.Configuration;
using Allabex.Core.Caching;

namespace Allabex.WCF.CacheService
{
	/// <summary>
	/// Сервер сервиса кэша.
	/// </summary>
	[ServiceDescription(
		Name = "Allabex CacheService",
		DisplayName = "Сервис кэша",
		Description = "Сервис кэша")]
	public sealed class CacheServiceServer : BaseServiceServer, IDisposable
	{
		#region Поля
		private EventHandler<ActionEventArgs> actionEventHandler;
		#endregion
		#region Конструкторы
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public CacheServiceServer()
			: base(typeof(CacheService))
		{
			// Задаем конфигурацию
			ServiceConfigurator.Settings = CacheServiceSettings.Current;
			// Подключаем обработчики событий
			CacheService.ClientConnected += OnClientConnected;
			CacheService.ClientDisconnected += OnClientDisconnected;
			CacheService.Action += OnAction;
			CacheService.Error += OnError;
		}
		#endregion
		#region Переопределенные методы
		/// <summary>
		/// Настройка формы конфигурации
		/// </summary>
		protected override void InitConfigEditForm(Common.Configuration.ConfigEditForm configForm)
		{
			base.InitConfigEditForm(configForm);
			// Заголовок окна конфигурации
			configForm.Text = "Настройки сервиса кэша";
		}
		/// <summary>
		/// Запуск сервера.
		/// </summary>
		public override void Start()
		{
			// Starts only from STOPPED, so a second call while running does nothing. The service
			// starts before the host opens, because a host that cannot open stops the service
			// again.
			if (State == ServiceState.STOPPED)
			{
				// Пытаемся запустить сервис
				CacheService.Start();
				// В случае удачи задаем состояние сервера
				StartHost();
			}
		}
		/// <summary>
		/// Запуск сервера.
		/// </summary>
		public void StartAsync()
		{
			if (State == ServiceState.STOPPED)
			{
				// Пытаемся запустить сервис
				CacheService.StartAsync();
				// В случае удачи задаем состояние сервера
				StartHost();
			}
		}
		/// <summary>
		/// Остановка сервера.
		/// </summary>
		public override void Stop()
		{
			// Stops only from RUNNING. The service stops first, then the host is closed and State
			// becomes STOPPED.
			if (State == ServiceState.RUNNING)
			{
				// Пытаемся остановить сервис
				CacheService.Stop();
				// В случае удачи задаем состояние сервера
				base.Stop();
			}
		}
		/// <summary>
		/// Удаление объекта
		/// </summary>
		public override void Destroy()
		{
			((IDisposable)this).Dispose();
		}
		/// <summary>
		/// Освобождение ресурсов.
		/// </summary>
		/// <param name="disposing">true - освобождение ресурсов,
		/// false - финализация</param>
		/// <param name="immediately">true - немедленное освобождение ресурсов</param>
		protected override void Dispose(bool disposing, bool immediately)
		{
			// The same lock as the Synchronized event accessors, so subscribing cannot overlap
			// disposal. A second call returns at once.
			lock (this)
			{
				if (this.disposed)
				{
					return;
				}
				if (disposing)
				{
					// Dropping the subscribers means later service actions reach no one. The base
					// class then closes the host.
					this.actionEventHandler = null;
					base.Dispose(disposing, immediately);
				}
				disposed = true;
			}
		}
		#endregion
		#region События
		/// <summary>
		/// Получено события экшина 
		/// </summary>
		public event EventHandler<ActionEventArgs> Action
		{
			// Synchronized instance accessors lock on this instance, the same lock Dispose takes.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { this.actionEventHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { this.actionEventHandler -= value; }
		}
		#endregion
		#region Методы
		/// <summary>
		/// Открытие хоста сервера; если хост не открылся, запущенный сервис останавливается.
		/// </summary>
		private void StartHost()
		{
			// Without this rollback, a failed host open would leave the cache service running with
			// no host and State still STOPPED.
			try
			{
				base.Start();
			}
			catch
			{
				CacheService.Stop();
				throw;
			}
		}
		private void OnAction(object sender, ActionEventArgs args)
		{
			// With no subscribers the action is dropped. With a visual container, handlers run on
			// its thread through a blocking Invoke.
			if (this.actionEventHandler != null)
			{
				try
				{
					if (VisualContainer != null)
					{
						if (VisualContainer.InvokeRequired)
							VisualContainer.Invoke(this.actionEventHandler, sender, args);
						else
							this.actionEventHandler(sender, args);
					}
					else
					{
						this.actionEventHandler(sender, args);
					}
				}
				catch (Exception ex)
				{
					// Any handler failure reaches the code that raised the action, wrapped with
					// the event name.
					throw new Exception(string.Format(errEventHandlerStringFormat, "Action"), ex);
				}
			}
		}
		#endregion
	}
}
