/*
 * Base class for stored entities. DbId, a new GUID set at construction, is the primary key. Id is
 * a separate string that is serialized second.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace Thread.Mobile.Core.Database
{
    public class DatabaseEntity
    {
        [PrimaryKey, JsonProperty(Order = 1)] public Guid DbId { get; set; }

        [JsonProperty(Order = 2)] public string Id { get; set; }

        public DatabaseEntity()
        {
            DbId = Guid.NewGuid();
        }
    }
}
