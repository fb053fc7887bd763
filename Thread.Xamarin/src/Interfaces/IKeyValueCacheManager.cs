/*
 * Async contract for a cache of string values stored under string keys as KeyValueCacheModel
 * entries: get, put, remove, list all and clear, plus a check for queued user mutations.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Thread.Mobile.Core.Models;

namespace Thread.Xamarin.Interfaces
{
    public interface IKeyValueCacheManager
    {
        Task Clear();

        Task<IEnumerable<KeyValueCacheModel>> GetAllCacheData();

        Task<KeyValueCacheModel> Get(string key);

        Task Put(string key, string value);

        Task Remove(string key);

        Task<bool> UserHasMutationsQueued();
    }
}
