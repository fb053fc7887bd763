// Stand-in for the GraphQL.Client package: sends queries as JSON POSTs over HTTP.
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GraphQL.Client.Serializer.Newtonsoft;

namespace GraphQL.Client.Http
{
    public class GraphQLHttpClient : IDisposable
    {
        private readonly Uri _endPoint;
        private readonly NewtonsoftJsonSerializer _serializer;

        public GraphQLHttpClient(string endPoint, NewtonsoftJsonSerializer serializer)
        {
            _endPoint = new Uri(endPoint);
            _serializer = serializer;
            // Callers may ask for compressed replies through DefaultRequestHeaders.
            HttpClient = new HttpClient(new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            });
        }

        public HttpClient HttpClient { get; }

        public async Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLRequest request)
        {
            var content = new StringContent(_serializer.SerializeToString(request), Encoding.UTF8, "application/json");
            using var response = await HttpClient.PostAsync(_endPoint, content).ConfigureAwait(false);
            // A failed status throws HttpRequestException here, where the real client throws its
            // own GraphQLHttpRequestException.
            response.EnsureSuccessStatusCode();
            return _serializer.DeserializeResponse<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }

        public void Dispose() => HttpClient.Dispose();
    }
}
