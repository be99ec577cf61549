/*
 * Runs the cache service server from the console until Enter is pressed, printing client
 * connections, cache actions and errors while event logging is enabled in the current settings.
 * With "config" as the first argument it only shows the settings window and destroys the server
 * without starting it. Handlers are attached before Start so early events are printed, and Stop
 * runs before Destroy.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Description;
using Allabex.WCF.CacheService;
using Allabex.WCF.CacheService.Configuration;
using Allabex.WCF.Common;
using Allabex.WCF.Services;

namespace CacheServiceHost
{
    /// <summary>
    /// Пример программы-хоста: запускает сервер сервиса кэша до нажатия Enter
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            CacheServiceServer server = new CacheServiceServer();
            // Only the first argument is checked; no arguments or any other value starts the
            // server normally.
            if (args.Length > 0 && args[0] == "config")
            {
                // Только окно настроек
                server.ShowConfigEditForm();
                server.Destroy();
                return;
            }

            server.ClientConnected += (sender, e) => Print("Подключен клиент {0}", ClientName(e.ClientInfo));
            server.ClientDisconnected += (sender, e) => Print("Отключен клиент {0}", ClientName(e.ClientInfo));
            // The object ids from the event are joined with commas, so two objects print as "id1,
            // id2".
            server.Action += (sender, e) => Print("{0}: {1} (клиент {2})", e.Action, string.Join(", ", e.Objects.Select(objInfo => objInfo.ObjectId)), ClientName(e.ClientInfo));
            server.Error += (sender, e) => Print("Ошибка: {0}", e.Error);

            server.Start();
            string serviceName = typeof(CacheServiceServer).GetCustomAttribute<ServiceDescriptionAttribute>().DisplayName;
            foreach (ServiceEndpoint endpoint in server.Host.Description.Endpoints)
                Console.WriteLine("{0} работает: {1}", serviceName, endpoint.Address);
            Console.WriteLine("Enter - остановка.");
            Console.ReadLine();

            server.Stop();
            server.Destroy();
        }

        static string ClientName(ClientInfo clientInfo)
        {
            // A null client prints as "-", otherwise as machine name and user name joined by a
            // backslash.
            return clientInfo == null ? "-" : clientInfo.MachineName + "\\" + clientInfo.UserName;
        }

        static void Print(string format, params object[] args)
        {
            if (CacheServiceSettings.Current.LogEventsEnable)
                Console.WriteLine(format, args);
        }
    }
}
