/*
 * Wraps the query's root user object, mapped from the JSON user field.
 */
using Newtonsoft.Json;

namespace Thread.DataAccess.Responses
{
    public class UserResponseModel
    {
        [JsonProperty("user")]
        public User User { get; set; }
    }
}
