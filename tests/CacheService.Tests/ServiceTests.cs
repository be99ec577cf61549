using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Allabex.Core.Caching;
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
        [Fact]
        public void ServerStartsAsyncStopsAndIsDestroyedWithItsEndpoint()
        {
            CacheServiceServer server = TestService.Server;
            server.Stop();
            Assert.Equal(ServiceState.STOPPED, server.State);
            Assert.ThrowsAny<Exception>(() => TestService.CreateChannel().Connect(ClientInfo.Current));

            server.StartAsync();
            Assert.True(TestService.WaitUntil(() => BaseService.Initialized));
            Assert.Equal(ServiceState.RUNNING, server.State);
            TestService.Disconnect(TestService.Connect());

            TestService.DestroyServer();
            Assert.Equal(ServiceState.STOPPED, server.State);
            Assert.ThrowsAny<Exception>(() => TestService.CreateChannel().Connect(ClientInfo.Current));
        }

        [Fact]
        public void ConnectAndDisconnectKeepTheSessionAndReachTheServer()
        {
            List<ConnectionEventArgs> events = new List<ConnectionEventArgs>();
            TestService.Server.ClientConnected += (sender, e) => events.Add(e);
            TestService.Server.ClientDisconnected += (sender, e) => events.Add(e);

            ICacheService client = TestService.Connect();
            string sessionId = events.Single().ClientSessionId;
            Assert.Equal(ConnectionAction.ClientConnect, events[0].Action);
            Assert.Equal(Environment.UserName, events[0].ClientInfo.UserName);
            Assert.Equal(Environment.MachineName, CacheService.Sessions[sessionId].ClientInfo.MachineName);

            TestService.Disconnect(client);
            Assert.Equal(ConnectionAction.ClientDisconnect, events[1].Action);
            Assert.Equal(sessionId, events[1].ClientSessionId);
            Assert.Null(CacheService.Sessions[sessionId]);
        }

        [Fact]
        public void ExecuteMethodCallsAServiceMethodByName()
        {
            ICacheService client = TestService.Connect();
            Guid id = client.WriteObject(new byte[] { 1 }, new TransferObjectDescription());

            Assert.Equal(true, Deserialize(client.ExecuteMethod("isobjectcached", Serialize(new object[] { id }))));
            Assert.Equal(client.GetVersion(), Deserialize(client.ExecuteMethod("GetVersion", Serialize(new object[0]))));
            Assert.Equal(StorageType.File, client.GetStorageType());
            TestService.Disconnect(client);
        }

        [Fact]
        public void UnknownMethodNameGivesAnExceptionToTheClientTheServerAndTheLog()
        {
            List<ServiceErrorEventArgs> errors = new List<ServiceErrorEventArgs>();
            ServiceErrorEventHandler handler = (sender, e) => errors.Add(e);
            TestService.Server.Error += handler;
            ICacheService client = TestService.Connect();

            Exception error = (Exception)Deserialize(client.ExecuteMethod("NoSuchMethod", Serialize(new object[0])));
            Assert.Contains("'NoSuchMethod'", error.Message);
            Assert.Contains("'NoSuchMethod'", errors.Single().Error.Message);

            TestService.Server.Error -= handler;
            StringWriter log = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            client.ExecuteMethod("OtherMethod", Serialize(new object[0]));
            Trace.Listeners.Remove(listener);
            Assert.Contains("Allabex CacheService [Error]: Метод 'OtherMethod'", log.ToString());
            TestService.Disconnect(client);
        }

        [Fact]
        public void FailingActionHandlerIsReportedAndTheActionStillDone()
        {
            List<ServiceErrorEventArgs> errors = new List<ServiceErrorEventArgs>();
            EventHandler<ActionEventArgs> failing = (sender, e) => { throw new InvalidOperationException("handler failed"); };
            TestService.Server.Error += (sender, e) => errors.Add(e);
            TestService.Server.Action += failing;
            ICacheService client = TestService.Connect();

            Guid id = client.WriteObject(new byte[] { 1 }, new TransferObjectDescription());
            TestService.Server.Action -= failing;

            Assert.True(client.IsObjectCached(id));
            Assert.Contains("'Action'", errors.Single().Error.Message);
            Assert.Contains("handler failed", errors.Single().Error.GetExceptionMessage());
            TestService.Disconnect(client);
        }

        private static byte[] Serialize(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }

        private static object Deserialize(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
                return new BinaryFormatter().Deserialize(stream);
        }
    }
}
