/*
 * xUnit tests for the cache and parent-id extensions, run on the plugin context that PluginTest
 * prepares. Values written per order id are read back from the in-memory cache. A cache whose
 * observables never emit checks that reads give up and log an error. The parent id is checked
 * through both its IOrder and Guid overloads.
 */
using System.Reactive;
using System.Reactive.Linq;
using Akavache;
using Plugin.EvbeNor.App.Extensions.Order;
using Xunit;

namespace Plugin.EvbeNor.App.Tests
{
    /// <summary>
    /// HangingCache answers no call, so any read against it can only end when the extension stops
    /// waiting.
    /// </summary>
    public class CacheTests : PluginTest
    {
        /// <summary>
        /// Кэш, который не отвечает
        /// </summary>
        private class HangingCache : IBlobCache
        {
            public IObservable<Unit> InsertObject<T>(string key, T value) => Observable.Never<Unit>();
            public IObservable<T> GetObject<T>(string key) => Observable.Never<T>();
            public IObservable<DateTimeOffset?> GetObjectCreatedAt<T>(string key) => Observable.Never<DateTimeOffset?>();
            public IObservable<IEnumerable<string>> GetAllKeys() => Observable.Never<IEnumerable<string>>();
            public IObservable<Unit> Invalidate(string key) => Observable.Never<Unit>();
            public IObservable<Unit> InvalidateAll() => Observable.Never<Unit>();
        }

        [Fact]
        public void CacheInsert_ThenCacheGet_ReadsValueBack_AndMissingKeyGivesDefault()
        {
            var orderId = Guid.NewGuid();
            // Cache keys are built from the key name and the order id, as the key asserted below
            // shows.
            orderId.CacheInsert("Comment", 42, PluginContext.BlobCache);

            Assert.Equal(42, orderId.CacheGet<int>("Comment", PluginContext.BlobCache));
            Assert.Equal(42, orderId.CacheGet<int>("Comment", PluginContext.BlobCache, 1));
            // A fresh order id finds nothing under the same name and gets default(int), 0.
            Assert.Equal(0, Guid.NewGuid().CacheGet<int>("Comment", PluginContext.BlobCache));
            // A missing key with the third argument gives null and writes no ERROR line to the
            // iikoFront log.
            Assert.DoesNotContain("ERROR", CaptureIikoLog(() => Assert.Null(orderId.CacheGet<string>("Missing", PluginContext.BlobCache, 1))));
            // With the cache never answering, the call still returns null and an ERROR line is
            // logged.
            Assert.Contains("ERROR", CaptureIikoLog(() => Assert.Null(orderId.CacheGet<string>("Comment", new HangingCache(), 1))));

            orderId.CacheClear("Comment", PluginContext.BlobCache);
            Assert.Equal(0, orderId.CacheGet<int>("Comment", PluginContext.BlobCache));
        }

        [Fact]
        public void CacheClearOldData_KeepsNewerKeys_AndCacheClearAllRemovesAll()
        {
            var orderId = Guid.NewGuid();
            orderId.CacheInsert("Old", 1, PluginContext.BlobCache);
            // The 600 ms pause puts "Old" past the 300 ms cutoff below while "New" stays within
            // it.
            Thread.Sleep(600);
            orderId.CacheInsert("New", 2, PluginContext.BlobCache);

            PluginContext.BlobCache.CacheClearOldData(TimeSpan.FromMilliseconds(300));

            // Only the newer key survives, stored as "New-" followed by the order id.
            Assert.Equal(new[] { $"New-{orderId}" }, PluginContext.BlobCache.GetAllKeys().Wait());

            PluginContext.BlobCache.CacheClearAll();
            Assert.Empty(PluginContext.BlobCache.GetAllKeys().Wait());
        }

        [Fact]
        public void ParentId_IsSavedOne_OrOrdersOwnId()
        {
            var order = AddOrder();
            var parentId = Guid.NewGuid();
            // With no parent saved, an order is its own parent.
            Assert.Equal(order.Id, order.GetParentId());

            order.SetParentId(parentId);
            Assert.Equal(parentId, order.GetParentId());
            Assert.Equal(parentId, order.Id.GetParentId());

            // After ClearParentIdCache the Guid overload falls back to the order's own id.
            order.ClearParentIdCache();
            Assert.Equal(order.Id, order.Id.GetParentId());
        }
    }
}
