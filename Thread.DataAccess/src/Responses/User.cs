/*
 * Holds a user's id and avatar URL under the JSON names the user query selects.
 */
using System;
using Newtonsoft.Json;

namespace Thread.DataAccess.Responses
{
    public class User
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("avatarUrl")]
        public string AvatarUrl { get; set; }
    }
}
