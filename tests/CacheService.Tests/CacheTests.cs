/*
 * Exercises the cache service through clients connected to the shared TestService server: writing
 * and saving objects, reading them back, deleting, the search methods, recovery after a restart
 * and removal of expired objects. The last test instead calls CacheObjectManager directly to pin
 * down the matching rules of FindByDescription and FindByCriteria. Tests that record server
 * activity attach an Action handler before the calls that raise the events, then assert on the
 * kind, order and objects of the collected events. Each client-based test connects at its start
 * and disconnects at its end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Allabex.Core.Caching;
using Xunit;

namespace Allabex.WCF.CacheService.Tests
{
    /// <summary>
    /// Действия клиента над кэшем через запущенный сервер
    /// </summary>
    public class CacheTests
    {
        /// <summary>
        /// WriteObject always adds an object, while SaveObject adds or updates depending on whether
        /// the description's ObjectId names a stored object.
        /// </summary>
        [Fact]
        public void WriteAndSaveObjectAddThenUpdateWithTheClientInfo()
        {
            List<ActionEventArgs> actions = new List<ActionEventArgs>();
            // The handler only appends to the list, so the assertions below see the events in the
            // order the server raised them.
            TestService.Server.Action += (sender, e) => actions.Add(e);
            ICacheService client = TestService.Connect();

            Guid id = client.WriteObject(new byte[] { 1 }, new TransferObjectDescription() { ObjectCode = "write" });
            // Reusing the id from WriteObject makes this save an update of that object rather than
            // a new one.
            ObjectDescription updated = new ObjectDescription() { ObjectId = id, ObjectCode = "update" };
            client.SaveObject(new byte[] { 2 }, ref updated);
            // No ObjectId is set, so this save is expected to add a new object and return its id
            // through the ref parameter.
            ObjectDescription added = new ObjectDescription() { ObjectCode = "save" };
            client.SaveObject(new byte[] { 3 }, ref added);

            Assert.NotEqual(Guid.Empty, id);
            Assert.NotEqual(Guid.Empty, added.ObjectId);
            // Three calls give three events: the write adds, the first save updates and the second
            // save adds.
            Assert.Equal("Adding Updating Adding", string.Join(" ", actions.Select(e => e.Action)));
            // Each event carries exactly one object, because Single throws otherwise; the update
            // reports the same id as the write.
            Assert.Equal(new[] { id, id, added.ObjectId }, actions.Select(e => e.Objects.Single().ObjectId));
            // The client info in each event is the one the client sent on connecting, so it holds
            // the current user's name.
            Assert.All(actions, e => Assert.Equal(Environment.UserName, e.ClientInfo.UserName));
            // The update replaced the data, so the object now holds { 2 } instead of the { 1 } it
            // was written with.
            Assert.Equal(new byte[] { 2 }, client.GetObject(id).Data);
            TestService.Disconnect(client);
        }

        /// <summary>
        /// ReadObject returns the transfer form and GetObject the internal form; both must return
        /// null rather than throw for an id that was never stored.
        /// </summary>
        [Fact]
        public void ReadAndGetObjectGiveDataAndDescriptionOrNull()
        {
            ICacheService client = TestService.Connect();
            TransferObjectDescription description = new TransferObjectDescription() { ObjectCode = "read", ObjectPath = "a/b", ObjectTypeName = "T" };
            // A custom property is set so the test can check that Properties survive the round
            // trip through the service.
            description.Properties["key"] = "value";
            Guid id = client.WriteObject(new byte[] { 7, 8 }, description);

            TransferObjectContainer read = client.ReadObject(id);
            ObjectContainer got = client.GetObject(id);

            Assert.Equal(new byte[] { 7, 8 }, read.Data);
            Assert.Equal("a/b", read.Description.ObjectPath);
            Assert.Equal("value", read.Description.Properties["key"]);
            Assert.Equal(new byte[] { 7, 8 }, got.Data);
            Assert.Equal(id, got.Description.ObjectId);
            Assert.Null(client.ReadObject(Guid.NewGuid()));
            Assert.Null(client.GetObject(Guid.NewGuid()));
            TestService.Disconnect(client);
        }

        /// <summary>
        /// Deleting must drop the object from the cache and remove its storage file as well.
        /// </summary>
        [Fact]
        public void DeleteObjectRemovesItAndItsFile()
        {
            ICacheService client = TestService.Connect();
            Guid id = client.WriteObject(new byte[] { 1 }, new TransferObjectDescription());
            Assert.True(client.IsObjectCached(id));

            client.DeleteObject(id);

            // WaitUntil polls instead of checking once, so the object may leave the cache some
            // time after DeleteObject returns.
            Assert.True(TestService.WaitUntil(() => !client.IsObjectCached(id)));
            // The pattern id + "*" matches any file whose name starts with the object's id,
            // whatever its extension.
            Assert.Empty(Directory.GetFiles(TestService.CacheDir, id + "*"));
            TestService.Disconnect(client);
        }

        /// <summary>
        /// Each search method is checked against three objects whose code, path, type and
        /// properties are prefixed with a fresh Guid, so objects left by other tests in the same
        /// cache cannot match.
        /// </summary>
        [Fact]
        public void SearchesFindTheMatchingObjects()
        {
            ICacheService client = TestService.Connect();
            string key = Guid.NewGuid().ToString();
            // The helper stores a property named by the key plus a "size" property, giving a:
            // p1/TA/red/1, b: p1/TB/red/2 and c: p2/TA/blue/1.
            Func<string, string, string, string, string, Guid> write = (code, path, type, value, size) =>
            {
                TransferObjectDescription description = new TransferObjectDescription() { ObjectCode = key + code, ObjectPath = key + path, ObjectTypeName = key + type };
                description.Properties[key] = value;
                description.Properties["size"] = size;
                return client.WriteObject(new byte[0], description);
            };
            Guid a = write("a", "p1", "TA", "red", "1");
            Guid b = write("b", "p1", "TB", "red", "2");
            Guid c = write("c", "p2", "TA", "blue", "1");
            Func<string, string, ObjectSearchCriteria> criteria = (name, value) => new ObjectSearchCriteria() { Name = name, Value = value };
            TransferObjectDescription search = new TransferObjectDescription() { ObjectTypeName = key + "TA" };
            search.Properties[key] = "blue";

            Assert.Equal(Ids(new[] { a }), Ids(client.FindByObjectCode(key + "a").Select(d => d.ObjectId)));
            Assert.Equal(Ids(new[] { a, c }), Ids(client.FindByObjectType(key + "TA").Select(d => d.ObjectId)));
            // Criteria combine with AND: a is also red, but its size is "1", so only b matches.
            Assert.Equal(Ids(new[] { b }), Ids(client.FindByCriteria(new List<ObjectSearchCriteria>() { criteria(key, "red"), criteria("size", "2") }).Select(d => d.ObjectId)));
            Assert.Equal(Ids(new[] { a, b }), Ids(client.FindByPathAndCriteria(key + "p1", new List<ObjectSearchCriteria>() { criteria(key, "red") }).Select(d => d.ObjectId)));
            // Path p2 holds only c, which is blue, so a red criterion leaves nothing.
            Assert.Empty(client.FindByPathAndCriteria(key + "p2", new List<ObjectSearchCriteria>() { criteria(key, "red") }));
            // The description sets type TA and the key property to blue; a has type TA but is red,
            // so only c is found.
            Assert.Equal(Ids(new[] { c }), Ids(client.FindByDescription(search).Select(d => d.ObjectId)));
            Assert.Equal(Ids(new[] { b }), Ids(client.SearchByDescription(new ObjectDescription() { ObjectPath = key + "p1", ObjectTypeName = key + "TB" }).Select(d => d.ObjectId)));
            Assert.Equal(Ids(new[] { b }), Ids(client.SearchByCode(key + "b").Select(d => d.ObjectId)));
            // Red with size "1" picks a; c also has size "1" but is blue.
            Assert.Equal(Ids(new[] { a }), Ids(client.SearchByCriteria(new List<ObjectSearchCriteria>() { criteria(key, "red"), criteria("size", "1") }).Select(d => d.ObjectId)));
            // Only c lies under p2, and its size is "1".
            Assert.Equal(Ids(new[] { c }), Ids(client.SearchByPathAndCriteria(key + "p2", new List<ObjectSearchCriteria>() { criteria("size", "1") }).Select(d => d.ObjectId)));
            TestService.Disconnect(client);
        }

        /// <summary>
        /// Objects written before a restart must be readable afterwards, and a cache file that
        /// cannot be read must be removed with a Removing event.
        /// </summary>
        [Fact]
        public void RestartKeepsObjectsAndDropsADamagedFile()
        {
            ICacheService client = TestService.Connect();
            Guid id = client.WriteObject(new byte[] { 5 }, new TransferObjectDescription() { ObjectCode = "restart" });
            TestService.Disconnect(client);
            // The damaged file follows the "<id>.cache" naming inside the cache directory, so the
            // server treats it as a stored object when it starts.
            Guid damagedId = Guid.NewGuid();
            string damagedPath = Path.Combine(TestService.CacheDir, damagedId + ".cache");
            List<ActionEventArgs> actions = new List<ActionEventArgs>();
            // The handler is attached after the first client has disconnected, so only events from
            // the restart onward are collected.
            TestService.Server.Action += (sender, e) => actions.Add(e);

            TestService.Server.Stop();
            // The file is written while the server is stopped, so it is first seen when Start
            // loads the cache.
            File.WriteAllText(damagedPath, "damaged");
            TestService.Server.Start();

            client = TestService.Connect();
            Assert.Equal(new byte[] { 5 }, client.ReadObject(id).Data);
            // Exactly one Removing event is expected, and it must concern the damaged object.
            Assert.Equal(damagedId, actions.Single(e => e.Action == CacheAction.Removing).Objects.Single().ObjectId);
            Assert.False(File.Exists(damagedPath));
            Assert.False(client.IsObjectCached(damagedId));
            TestService.Disconnect(client);
        }

        /// <summary>
        /// Only objects whose expiration time has passed are removed; objects expiring later or
        /// without an expiration time stay.
        /// </summary>
        [Fact]
        public void ScanRemovesOnlyExpiredObjects()
        {
            // A ConcurrentQueue is used because the test reads the events while the handler may
            // still be adding them from the server's side.
            ConcurrentQueue<ActionEventArgs> actions = new ConcurrentQueue<ActionEventArgs>();
            TestService.Server.Action += (sender, e) => actions.Enqueue(e);
            ICacheService client = TestService.Connect();

            // This object expires one second after being written, so the server's scan should
            // remove it soon after.
            Guid expired = client.WriteObject(new byte[] { 1 }, new TransferObjectDescription() { ExpirationTime = DateTime.Now.AddSeconds(1) });
            // Expires in an hour, well beyond the test's wait, so it must still be cached.
            Guid later = client.WriteObject(new byte[] { 2 }, new TransferObjectDescription() { ExpirationTime = DateTime.Now.AddHours(1) });
            // No expiration time is set, so this object must also stay cached.
            Guid kept = client.WriteObject(new byte[] { 3 }, new TransferObjectDescription());

            // Ждем события, а не опрашиваем сервис: в Mono частые вызовы WCF задерживают таймеры
            Assert.True(TestService.WaitUntil(() => actions.Any(e => e.Action == CacheAction.Removing && e.Objects.Any(objInfo => objInfo.ObjectId == expired))));
            Assert.False(client.IsObjectCached(expired));
            Assert.Empty(Directory.GetFiles(TestService.CacheDir, expired + "*"));
            Assert.True(client.IsObjectCached(later));
            Assert.True(client.IsObjectCached(kept));
            TestService.Disconnect(client);
        }

        /// <summary>
        /// Uses a CacheObjectManager of its own in a "rules" subfolder, so only the three objects
        /// saved here take part in the searches.
        /// </summary>
        [Fact]
        public void SearchByDescriptionMatchesEverySetFieldAndProperty()
        {
            CacheObjectManager manager = new CacheObjectManager(StorageType.File, Directory.CreateDirectory(Path.Combine(TestService.CacheDir, "rules")).FullName);
            // Returns the id that SaveObject assigned to the new object.
            Func<string, string, Dictionary<string, string>, Guid> save = (code, path, properties) =>
                manager.SaveObject(new ObjectContainer(new byte[0], new ObjectDescription() { ObjectCode = code, ObjectPath = path, Properties = properties })).ObjectId;
            Guid x = save("x", "p", new Dictionary<string, string>() { { "a", "1" }, { "b", "2" } });
            Guid y = save("y", "p", new Dictionary<string, string>() { { "a", "1" } });
            // z is saved with Properties set to null to check that such objects can still be
            // matched.
            Guid z = save("z", "q", null);

            // With no field set and Properties null, the description constrains nothing and
            // matches x, y and z, including z with its null Properties.
            Assert.Equal(Ids(new[] { x, y, z }), Ids(manager.FindByDescription(new ObjectDescription() { Properties = null }).Select(objInfo => objInfo.ObjectId)));
            // Path p excludes z, and a = "1" holds for both x and y; the collection initializer
            // adds to the Properties dictionary the description already has.
            Assert.Equal(Ids(new[] { x, y }), Ids(manager.FindByDescription(new ObjectDescription() { ObjectPath = "p", Properties = { { "a", "1" } } }).Select(objInfo => objInfo.ObjectId)));
            // Every listed property must match: y has a = "1" but no b, so only x is found.
            Assert.Equal(new[] { x }, manager.FindByDescription(new ObjectDescription() { Properties = { { "a", "1" }, { "b", "2" } } }).Select(objInfo => objInfo.ObjectId));
            // ObjectId y and code "x" belong to different objects; since every set field must
            // match, nothing is found.
            Assert.Empty(manager.FindByDescription(new ObjectDescription() { ObjectId = y, ObjectCode = "x" }));
            // x and y both have a = "1", so a criterion asking for "2" matches none.
            Assert.Empty(manager.FindByCriteria(new List<ObjectSearchCriteria>() { new ObjectSearchCriteria() { Name = "a", Value = "2" } }));
        }

        /// <summary>
        /// Sorts the ids so results can be compared to the expected sets regardless of the order
        /// the service returns them in.
        /// </summary>
        private static Guid[] Ids(IEnumerable<Guid> ids)
        {
            return ids.OrderBy(id => id).ToArray();
        }
    }
}
