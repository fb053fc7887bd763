/*
 * Wraps a GraphQL HTTP client that is used in a fixed order. SetApiUrl builds the client,
 * SetupHeaders fills its default headers, and ExecuteQuery sends a query and unwraps the reply.
 * SetApiUrl must run first, because the other two use the client it creates. Calling SetApiUrl
 * again replaces the client, so the headers must then be set again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;

namespace Bramenex.GraphQL.Client
{
    public class CrGraphQLClient: ICRGraphQLClient
    {
        private GraphQLHttpClient GraphQLHttpClient { get; set; }

        public void SetApiUrl(string apiUrl)
        {
            CreateGraphQLHttpClient(apiUrl);
        }

        public void SetupHeaders(string token, string organizationId)
        {
            // Clearing first makes each call replace the earlier headers instead of adding
            // duplicates.
            GraphQLHttpClient.HttpClient.DefaultRequestHeaders.Clear();

            GraphQLHttpClient.HttpClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
            GraphQLHttpClient.HttpClient.DefaultRequestHeaders.Add("Accept-Encoding", "gzip, deflate, br");
            GraphQLHttpClient.HttpClient.DefaultRequestHeaders.Add("Connection", "keep-alive");
            GraphQLHttpClient.HttpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", token);
            // A null organization id is sent as an empty header value.
            GraphQLHttpClient.HttpClient.DefaultRequestHeaders.Add("Organization", organizationId ?? "");
        }

        public async Task<TResponse> ExecuteQuery<TResponse>(string query, Dictionary<string, string> variables = null)
        {
            var request = new GraphQLRequest
            {
                Query = query,
                Variables = variables
            };

            // Any thrown failure reaches the caller, so a failure is told apart from an empty
            // reply.
            var response = await GraphQLHttpClient.SendQueryAsync<TResponse>(request);
            return HandleGraphQLResponse(response);
        }


        private void CreateGraphQLHttpClient(string apiUrl)
        {
            // The previous client is disposed before it is replaced, so changing the URL releases
            // the old one.
            GraphQLHttpClient?.Dispose();
            GraphQLHttpClient = new GraphQLHttpClient(apiUrl, new NewtonsoftJsonSerializer());
        }


        /// <summary>
        /// A null response gives default. Any error list, even one that comes with data, is thrown
        /// as one AggregateException with one Exception per error message, and the data is dropped.
        /// </summary>
        private static TResponse HandleGraphQLResponse<TResponse>(GraphQLResponse<TResponse> response)
        {
            if (response == null)
                return default;
            if (response.Errors == null)
                return response.Data;
            throw new AggregateException(response.Errors.Select(error => new Exception(error.Message)).ToList());
        }
    }
}
