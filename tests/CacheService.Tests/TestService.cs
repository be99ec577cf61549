using System;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using Allabex.WCF.CacheService;
using Allabex.WCF.CacheService.Configuration;
using Allabex.WCF.Common;
using Allabex.WCF.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Allabex.WCF.CacheService.Tests
{
    /// <summary>
    /// Сервер сервиса кэша на время тестов (настройки и кэш во временном каталоге) и его клиенты
    /// </summary>
    public class TestService
    {
        /// <summary>
        /// Конечная точка сервиса из App.config тестов
        /// </summary>
        public const string Address = "net.tcp://localhost:8732/CacheService";

        /// <summary>
        /// A unique directory per run keeps the config and cache apart from other runs. Tests share
        /// this static server and settings, so parallel test runs are disabled.
        /// </summary>
        private static readonly string s_TempDir = Path.Combine(Path.GetTempPath(), "CacheServiceTests-" + Guid.NewGuid());
        private static CacheServiceServer s_Server;

        /// <summary>
        /// Конфигурационный файл с настройками сервиса
        /// </summary>
        public static readonly string ConfigPath = Path.Combine(s_TempDir, "service.config");

        /// <summary>
        /// Каталог кэша
        /// </summary>
        public static readonly string CacheDir = Path.Combine(s_TempDir, "Cache");

        /// <summary>
        /// Запущенный сервер (при первом обращении настройки создаются в ConfigPath)
        /// </summary>
        public static CacheServiceServer Server
        {
            get
            {
                if (s_Server == null)
                {
                    // Settings are initialized only once per run. A server recreated after
                    // DestroyServer keeps the current settings, including changes made by tests.
                    if (!Directory.Exists(s_TempDir))
                    {
                        Directory.CreateDirectory(s_TempDir);
                        // The mapped config file need not exist yet. The settings are written
                        // there on save.
                        CacheServiceSettings.Initialize(ConfigurationManager.OpenMappedExeConfiguration(
                            new ExeConfigurationFileMap() { ExeConfigFilename = ConfigPath }, ConfigurationUserLevel.None));
                        CacheServiceSettings.Current.CacheDir = CacheDir;
                    }

                    s_Server = new CacheServiceServer();
                    s_Server.Start();
                }

                return s_Server;
            }
        }

        /// <summary>
        /// Удаляет сервер: следующее обращение к Server создаст новый
        /// </summary>
        public static void DestroyServer()
        {
            s_Server.Stop();
            s_Server.Destroy();
            // Cleared so that the next read of Server starts a new server.
            s_Server = null;
        }

        /// <summary>
        /// Клиент, подключенный к сервису
        /// </summary>
        public static ICacheService Connect()
        {
            Assert.NotNull(Server);
            ICacheService client = CreateChannel();
            // Слушатель net.tcp в Mono изредка оставляет принятое соединение в очереди до следующего подключения,
            // и клиент ждет ответа без тайм-аута: такой канал прерывается и открывается новый
            if (!Task.Run(() => ((IClientChannel)client).Open()).Wait(TimeSpan.FromSeconds(5)))
            {
                ((IClientChannel)client).Abort();
                // The retry uses a fresh channel and a fresh five-second limit.
                return Connect();
            }

            Assert.True(client.Connect(ClientInfo.Current));
            return client;
        }

        /// <summary>
        /// Канал клиента без подключения
        /// </summary>
        public static ICacheService CreateChannel()
        {
            // The contract is duplex, so a callback instance is required even though
            // ActionCallBack has no members.
            InstanceContext callback = new InstanceContext(new ActionCallBack());
            return new DuplexChannelFactory<ICacheService>(callback, new NetTcpBinding(SecurityMode.None), Address).CreateChannel();
        }

        /// <summary>
        /// Отключение клиента; Close дуплексного канала в Mono ждет до тайм-аута, поэтому канал прерывается
        /// </summary>
        public static void Disconnect(ICacheService client)
        {
            client.Disconnect();
            ((IClientChannel)client).Abort();
        }

        /// <summary>
        /// Ждет выполнения условия не дольше 15 секунд
        /// </summary>
        public static bool WaitUntil(Func<bool> condition)
        {
            // Polls every 100 ms, about 150 checks in 15 seconds.
            DateTime deadline = DateTime.Now.AddSeconds(15);
            while (!condition() && DateTime.Now < deadline)
                System.Threading.Thread.Sleep(100);
            // The condition is checked again, so one that becomes true right at the deadline still
            // counts.
            return condition();
        }

        /// <summary>
        /// Обратный вызов клиента
        /// </summary>
        public class ActionCallBack : IActionCallBackService
        {
        }
    }
}
