/*
 * Stores string values by key in the local database's key-value table, and each call awaits the
 * shared, lazily created database instance. The queued-mutation check used at login is built on
 * the same lookup.
 */
using System.Collections.Generic;
using Thread.Mobile.Core.Database;
using Thread.Mobile.Core.Models;
using System.Threading.Tasks;
using Thread.Xamarin.Interfaces;

namespace Thread.Xamarin.Managers
{
    internal class KeyValueCacheManager : IKeyValueCacheManager
    {
        public async Task Clear()
        {
            var db = await LazyDatabaseProxy.Instance;
            await db.DeleteAllAsync<KeyValueCacheModel>();
        }

        public async Task<IEnumerable<KeyValueCacheModel>> GetAllCacheData()
        {
            var db = await LazyDatabaseProxy.Instance;
            return await db.GetAllAsync<KeyValueCacheModel>();
        }

        public async Task<KeyValueCacheModel> Get(string key)
        {
            var db = await LazyDatabaseProxy.Instance;
            return await db.FirstOrDefaultAsync<KeyValueCacheModel>(kv => kv.Id == key);
        }

        /// <summary>
        /// Works as an upsert: an existing row for the key is updated in place, otherwise a new row
        /// with that key is created. A key therefore never gets two rows through this method.
        /// </summary>
        public async Task Put(string key, string value)
        {
            var db = await LazyDatabaseProxy.Instance;
            var cachedKeyValue = await db.FirstOrDefaultAsync<KeyValueCacheModel>(kv => kv.Id == key);

            if (cachedKeyValue == null)
            {
                cachedKeyValue = new KeyValueCacheModel() { Id = key}; 
            }

            cachedKeyValue.Value = value;
            await db.SaveAsync(cachedKeyValue);
        }

        public async Task Remove(string key)
        {
            var db = await LazyDatabaseProxy.Instance;
            await db.DeleteWhereAsync<KeyValueCacheModel>(kv => kv.Id == key);
        }

        /// <summary>
        /// A stored but empty value counts as nothing queued, the same as a missing key.
        /// </summary>
        public async Task<bool> UserHasMutationsQueued()
        {
            var queuedAttempts = await Get(Constants.OFFLINE_LINK_ATTEMPT_IDS);
            return queuedAttempts != null && !string.IsNullOrEmpty(queuedAttempts.Value);
        }
    }
}
