/*
 * Stored entity pairing the inherited Id with a string Value, which is serialized third.
 */
using Newtonsoft.Json;
using Thread.Mobile.Core.Database;

namespace Thread.Mobile.Core.Models
{
    public class KeyValueCacheModel : DatabaseEntity
    {
        [JsonProperty(Order = 3)] public string Value { get; set; }
    }
}
