// Stand-in for the GraphQL.Client.Serializer.Newtonsoft package: (de)serialises GraphQL requests and responses.
using Newtonsoft.Json;

namespace GraphQL.Client.Serializer.Newtonsoft
{
    public class NewtonsoftJsonSerializer
    {
        public string SerializeToString(GraphQLRequest request)
        {
            return JsonConvert.SerializeObject(request);
        }

        public GraphQLResponse<T> DeserializeResponse<T>(string json)
        {
            return JsonConvert.DeserializeObject<GraphQLResponse<T>>(json);
        }
    }
}
