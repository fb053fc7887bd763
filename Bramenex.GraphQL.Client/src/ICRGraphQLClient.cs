/*
 * Declares the client contract: set the endpoint, then the headers, then run queries typed to the
 * caller's response shape.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Bramenex.GraphQL.Client
{
    public interface ICRGraphQLClient
    {
        void SetApiUrl(string apiUrl);
        void SetupHeaders(string token, string organizationId);
        Task<TResponse> ExecuteQuery<TResponse>(string query, Dictionary<string, string> variables);
    }
}
