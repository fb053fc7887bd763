/*
 * Fetches a user's id and avatar URL through an injected GraphQL client; GetUser sends one query
 * and returns its result as a UserResponseModel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Bramenex.GraphQL.Client;
using Thread.DataAccess.Responses;
namespace Thread.DataAccess.Proxies
{
    public class UserProxy
    {
        private readonly ICRGraphQLClient _crGraphQlClient;

        public UserProxy(ICRGraphQLClient crGraphQlClient) =>
            _crGraphQlClient = crGraphQlClient;

        public async Task<UserResponseModel> GetUser()
        {
            // The query's root field user and its fields id and avatarUrl match the JsonProperty
            // names on UserResponseModel and User.
            return await _crGraphQlClient
                .ExecuteQuery<UserResponseModel>
                (@"query IUser($id: GUID) 
                                { 
                                    user(id: $id) 
                                    {
                                        id 
                                        avatarUrl
                                    } 
                                 }", new Dictionary<string, string>());
        }
    }
}
