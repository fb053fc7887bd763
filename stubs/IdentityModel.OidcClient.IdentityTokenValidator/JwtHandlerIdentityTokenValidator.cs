// Stand-in for the IdentityModel.OidcClient.IdentityTokenValidator package: identity token validation with JsonWebTokenHandler.
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Results;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace IdentityModel.OidcClient
{
    public class JwtHandlerIdentityTokenValidator : IIdentityTokenValidator
    {
        // Checks the signature against the discovery key set, the issuer, the audience (the client id) and the lifetime.
        public async Task<IdentityTokenValidationResult> ValidateAsync(string identityToken, OidcClientOptions options,
            CancellationToken cancellationToken = default)
        {
            var keys = options.ProviderInformation.KeySet.Keys.Select(k => new JsonWebKey
            {
                Kty = k.Kty, Kid = k.Kid, Alg = k.Alg, Use = k.Use, N = k.N, E = k.E, Crv = k.Crv, X = k.X, Y = k.Y
            });
            var parameters = new TokenValidationParameters
            {
                IssuerSigningKeys = keys,
                ValidIssuer = options.ProviderInformation.IssuerName,
                ValidateIssuer = options.Policy.ValidateTokenIssuerName,
                ValidAudience = options.ClientId,
                ValidAlgorithms = options.Policy.ValidSignatureAlgorithms,
                ClockSkew = options.ClockSkew,
                NameClaimType = "name",
                RoleClaimType = "role"
            };
            var result = await new JsonWebTokenHandler().ValidateTokenAsync(identityToken, parameters);
            if (!result.IsValid)
            {
                return new IdentityTokenValidationResult
                {
                    Error = "invalid_identity_token",
                    ErrorDescription = result.Exception?.Message
                };
            }
            return new IdentityTokenValidationResult
            {
                User = new ClaimsPrincipal(result.ClaimsIdentity),
                SignatureAlgorithm = ((JsonWebToken)result.SecurityToken).Alg
            };
        }
    }
}
