// Stand-in for the GraphQL.Client package: a GraphQL request and response.
using Newtonsoft.Json;

namespace GraphQL
{
    /// <summary>
    /// There is no operation name, which the real request also carries.
    /// </summary>
    public class GraphQLRequest
    {
        [JsonProperty("query")] public string Query { get; set; }
        [JsonProperty("variables")] public object Variables { get; set; }
    }

    public class GraphQLResponse<T>
    {
        [JsonProperty("data")] public T Data { get; set; }
        [JsonProperty("errors")] public GraphQLError[] Errors { get; set; }
    }

    public class GraphQLError
    {
        [JsonProperty("message")] public string Message { get; set; }
    }
}
