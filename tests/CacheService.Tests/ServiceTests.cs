/*
 * Checks the cache server's life cycle, client sessions and connection events, calling service
 * methods by name, and how errors reach the client, the server's Error event and the trace log.
 * The tests share TestService.Server: handlers attached to its events copy the event arguments
 * into local lists, which the assertions read after the calls that raise them. ExecuteMethod takes
 * its arguments and returns its result as byte arrays, which the two BinaryFormatter helpers at
 * the end produce and read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using Allabex.Core.Caching;
using Allabex.WCF.CacheService.Configuration;
using Allabex.WCF.Common;
using Allabex.WCF.Services;
using Xunit;

namespace Allabex.WCF.CacheService.Tests
{
    /// <summary>
    /// Сервер, сеансы клиентов, события и общие методы сервиса
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// Walks the server through stop, a failed asynchronous start, recovery, destruction and a
        /// start on a busy port.
        /// </summary>
        [Fact]
        public void ServerStartsAsyncStopsAndIsDestroyedWithItsEndpoint()
        {
            CacheServiceServer server = TestService.Server;
            List<ServiceErrorEventArgs> errors = new List<ServiceErrorEventArgs>();
            server.Error += (sender, e) => errors.Add(e);
            server.Stop();
            Assert.Equal(ServiceState.STOPPED, server.State);
            // With the server stopped the endpoint no longer answers, so connecting from a new
            // channel must throw.
            Assert.ThrowsAny<Exception>(() => TestService.CreateChannel().Connect(ClientInfo.Current));

            // Каталог хранилища пропал: ошибка асинхронного запуска сообщается, сервис запускает следующий клиент
            Directory.Move(TestService.CacheDir, TestService.CacheDir + ".moved");
            CacheServiceSettings.Current.CacheDir = TestService.CacheDir + ".new";
            server.StartAsync();
            // StartAsync reports its failure through the Error event rather than by throwing, so
            // the test waits for the first error.
            Assert.True(TestService.WaitUntil(() => errors.Count > 0));
            Assert.Contains("Ошибка при старте сервиса", errors.Single().Error.Message);
            // The failed start leaves the service not initialized.
            Assert.False(BaseService.Initialized);
            Directory.Move(TestService.CacheDir + ".moved", TestService.CacheDir);
            CacheServiceSettings.Current.CacheDir = TestService.CacheDir;

            // The server state is RUNNING although the service failed to start.
            Assert.Equal(ServiceState.RUNNING, server.State);
            TestService.Disconnect(TestService.Connect());
            // The connection above starts the service, and WaitUntil allows that start to finish
            // after Connect returns.
            Assert.True(TestService.WaitUntil(() => BaseService.Initialized));

            TestService.DestroyServer();
            Assert.Equal(ServiceState.STOPPED, server.State);
            Assert.ThrowsAny<Exception>(() => TestService.CreateChannel().Connect(ClientInfo.Current));

            // Адрес занят: неоткрытый хост прерывается и не остается у сервера, а сервер запускается, когда адрес свободен
            TcpListener busy = new TcpListener(IPAddress.Any, new Uri(TestService.Address).Port);
            busy.Start();
            CacheServiceServer failed = new CacheServiceServer();
            Assert.ThrowsAny<Exception>(() => failed.Start());
            busy.Stop();
            // When Open throws, Start aborts the new host and clears the reference before
            // rethrowing, so Host is null.
            Assert.Null(failed.Host);
            failed.Destroy();
            // The final connect and disconnect expect a working service once the listener has
            // released the port.
            TestService.Disconnect(TestService.Connect());
        }

        /// <summary>
        /// Connecting and disconnecting raise one event each, and the session they share is kept in
        /// CacheService.Sessions only while the client is connected.
        /// </summary>
        [Fact]
        public void ConnectAndDisconnectKeepTheSessionAndReachTheServer()
        {
            List<ConnectionEventArgs> events = new List<ConnectionEventArgs>();
            TestService.Server.ClientConnected += (sender, e) => events.Add(e);
            TestService.Server.ClientDisconnected += (sender, e) => events.Add(e);

            ICacheService client = TestService.Connect();
            // Single requires that exactly one event, the connection, was raised so far.
            string sessionId = events.Single().ClientSessionId;
            Assert.Equal(ConnectionAction.ClientConnect, events[0].Action);
            Assert.Equal(Environment.UserName, events[0].ClientInfo.UserName);
            Assert.Equal(Environment.MachineName, CacheService.Sessions[sessionId].ClientInfo.MachineName);

            TestService.Disconnect(client);
            Assert.Equal(ConnectionAction.ClientDisconnect, events[1].Action);
            Assert.Equal(sessionId, events[1].ClientSessionId);
            // The SessionCollection indexer returns null for an unknown id instead of throwing,
            // which is how the removed session is detected.
            Assert.Null(CacheService.Sessions[sessionId]);
        }

        /// <summary>
        /// ExecuteMethod looks up a service method by name, calls it with the deserialized
        /// arguments and returns the serialized result.
        /// </summary>
        [Fact]
        public void ExecuteMethodCallsAServiceMethodByName()
        {
            ICacheService client = TestService.Connect();
            ObjectDescription description = new ObjectDescription() { ObjectId = Guid.NewGuid(), ExpirationTime = DateTime.Now.AddHours(1) };
            description.Properties["key"] = "value";

            // SaveObject gives no result, so ExecuteMethod returns null for it.
            Assert.Null(client.ExecuteMethod("SaveObject", Serialize(new object[] { new byte[] { 1 }, description })));
            // The name is given in lower case, so the lookup ignores case; the result comes back
            // as a boxed true.
            Assert.Equal(true, Deserialize(client.ExecuteMethod("isobjectcached", Serialize(new object[] { description.ObjectId }))));
            Assert.Equal(client.GetVersion(), Deserialize(client.ExecuteMethod("GetVersion", Serialize(new object[0]))));
            Assert.Equal(StorageType.File, client.GetStorageType());
            TestService.Disconnect(client);
        }

        /// <summary>
        /// An unknown or disallowed call returns the exception to the client as serialized data,
        /// raises the server's Error event and, without a handler, is written to the trace log.
        /// </summary>
        [Fact]
        public void UnknownMethodNameGivesAnExceptionToTheClientTheServerAndTheLog()
        {
            List<ServiceErrorEventArgs> errors = new List<ServiceErrorEventArgs>();
            ServiceErrorEventHandler handler = (sender, e) => errors.Add(e);
            TestService.Server.Error += handler;
            ICacheService client = TestService.Connect();

            // The exception comes back as the result of ExecuteMethod instead of being thrown on
            // the client.
            Exception error = (Exception)Deserialize(client.ExecuteMethod("NoSuchMethod", Serialize(new object[0])));
            Assert.Contains("'NoSuchMethod'", error.Message);
            Assert.Contains("'NoSuchMethod'", errors.Single().Error.Message);
            // Только методы экземпляра сервиса, и в параметрах только его типы данных
            error = (Exception)Deserialize(client.ExecuteMethod("Stop", Serialize(new object[0])));
            Assert.Contains("'Stop'", error.Message);
            Assert.True(BaseService.Initialized);
            // An argument of a type outside the service's own data types is rejected, and the
            // message names the type rather than the method.
            error = (Exception)Deserialize(client.ExecuteMethod("IsObjectCached", Serialize(new object[] { new Version(1, 0) })));
            Assert.Contains("'System.Version'", error.Message);
            Assert.DoesNotContain("'IsObjectCached'", error.Message);

            // After this handler is removed, the test expects the error to reach the trace output,
            // captured by a temporary listener.
            TestService.Server.Error -= handler;
            StringWriter log = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            client.ExecuteMethod("OtherMethod", Serialize(new object[0]));
            Trace.Listeners.Remove(listener);
            Assert.Contains("Allabex CacheService [Error]: Метод 'OtherMethod'", log.ToString());
            TestService.Disconnect(client);
        }

        /// <summary>
        /// An exception thrown by an Action handler is reported through the Error event, while the
        /// cache operation itself still completes.
        /// </summary>
        [Fact]
        public void FailingActionHandlerIsReportedAndTheActionStillDone()
        {
            List<ServiceErrorEventArgs> errors = new List<ServiceErrorEventArgs>();
            EventHandler<ActionEventArgs> failing = (sender, e) => { throw new InvalidOperationException("handler failed"); };
            TestService.Server.Error += (sender, e) => errors.Add(e);
            TestService.Server.Action += failing;
            ICacheService client = TestService.Connect();

            Guid id = client.WriteObject(new byte[] { 1 }, new TransferObjectDescription());
            // The failing handler is removed right after the write, so later cache calls no longer
            // raise errors.
            TestService.Server.Action -= failing;

            Assert.True(client.IsObjectCached(id));
            // The reported error names the event 'Action', and its full message text includes the
            // handler's own message.
            Assert.Contains("'Action'", errors.Single().Error.Message);
            Assert.Contains("handler failed", errors.Single().Error.GetExceptionMessage());
            TestService.Disconnect(client);
        }

        /// <summary>
        /// Packs values in the BinaryFormatter form ExecuteMethod expects; an empty object array
        /// stands for a call without arguments.
        /// </summary>
        private static byte[] Serialize(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads an ExecuteMethod result back into an object, which may be a normal return value or
        /// an exception.
        /// </summary>
        private static object Deserialize(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
                return new BinaryFormatter().Deserialize(stream);
        }
    }
}
