/*
 * Tests CrGraphQLClient and UserProxy against GraphQLServer, a local listener that returns one
 * fixed reply and records each request. Client builds the client under test and points it at the
 * server's URL. The assertions check both the parsed result and the raw request the client sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Bramenex.GraphQL.Client;
using Newtonsoft.Json.Linq;
using Thread.DataAccess.Proxies;
using Xunit;

namespace Thread.Tests.Library
{
    public class GraphQLClientTests
    {
        private static CrGraphQLClient Client(string url)
        {
            var client = new CrGraphQLClient();
            client.SetApiUrl(url);
            // Headers are set twice, so the assertions below show that the later call replaces the
            // earlier values.
            client.SetupHeaders("old-token", "old-org");
            client.SetupHeaders("token-1", "org-1");
            return client;
        }

        [Fact]
        public async Task Query_posts_json_with_headers_and_returns_data()
        {
            using var server = new GraphQLServer("{\"data\":{\"answer\":42}}");

            var data = await Client(server.Url).ExecuteQuery<JObject>("query { answer }", new Dictionary<string, string> { ["id"] = "7" });

            Assert.Equal(42, (int)data["answer"]);
            // Exactly one request reached the server, and it is unpacked into its method, headers
            // and body.
            var (method, headers, body) = server.Requests.Single();
            Assert.Equal("POST", method);
            Assert.Equal("Bearer token-1", headers["Authorization"]);
            Assert.Equal("org-1", headers["Organization"]);
            var json = JObject.Parse(body);
            Assert.Equal("query { answer }", (string)json["query"]);
            // Variables are sent as a JSON object beside the query text.
            Assert.Equal("7", (string)json["variables"]["id"]);
        }

        [Fact]
        public async Task GraphQL_errors_become_an_aggregate_exception()
        {
            using var server = new GraphQLServer("{\"data\":null,\"errors\":[{\"message\":\"bad token\"},{\"message\":\"no user\"}]}");

            var error = await Assert.ThrowsAsync<AggregateException>(() => Client(server.Url).ExecuteQuery<JObject>("query { user }"));

            // Each GraphQL error message becomes one inner exception, in the order the server
            // listed them.
            Assert.Equal(new[] { "bad token", "no user" }, error.InnerExceptions.Select(e => e.Message));
        }

        [Fact]
        public async Task A_refused_connection_throws()
        {
            // FreePort releases the port it finds, so nothing is listening there and the
            // connection is refused.
            await Assert.ThrowsAsync<HttpRequestException>(() => Client($"http://127.0.0.1:{GraphQLServer.FreePort()}/").ExecuteQuery<JObject>("query { x }"));
        }

        [Fact]
        public async Task UserProxy_reads_user_id_and_avatar_url()
        {
            var id = Guid.NewGuid();
            using var server = new GraphQLServer($"{{\"data\":{{\"user\":{{\"id\":\"{id}\",\"avatarUrl\":\"https://api.example/a.png\"}}}}}}");

            // The proxy parses the id as a Guid and reads avatarUrl.
            var response = await new UserProxy(Client(server.Url)).GetUser();

            Assert.Equal(id, response.User.Id);
            Assert.Equal("https://api.example/a.png", response.User.AvatarUrl);
            // The query passes the user id as a variable.
            Assert.Contains("user(id: $id)", (string)JObject.Parse(server.Requests.Single().Body)["query"]);
        }
    }
}
