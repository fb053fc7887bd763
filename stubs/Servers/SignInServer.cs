// Stand-in for the OpenID Connect sign-in server: discovery, JWKS, authorize (sign-in form), token, userinfo, end session.
//
// The sign-in page (GET /connect/authorize, and again after a wrong password) is plain HTML of this shape:
//   <title>Sign in</title> <h1>Sign in to Thread</h1> <p>Enter your username and password.</p>
//   <p class="error">Invalid username or password</p>                  (only after a failed attempt)
//   <form method="post" action="/connect/authorize">
//     <input type="hidden" name="(authorize parameter)" value="..">     (one per authorize parameter)
//     <input type="text" name="username" placeholder="Username" value="..">
//     <input type="password" name="password" placeholder="Password" value="">
//     <button type="submit">Sign in</button>
//   </form>
using System;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public class SignInServer
    {
        private record User(string Sub, string DefaultGroup, string Username, string Password, string Name);

        private record Grant(User User, string ClientId, string Scope, string RedirectUri, string Challenge, string Nonce, string SessionState);

        private readonly RSA _key = RSA.Create(2048);
        private readonly string _kid = Guid.NewGuid().ToString("N");
        private readonly User[] _users;
        private readonly int _lifetime = int.TryParse(Environment.GetEnvironmentVariable("TOKEN_LIFETIME_SECONDS"), out var s) ? s : 3600;
        // Codes live in memory only; the refresh tokens issued are kept in the tokens file too, so they outlive a restart.
        private readonly ConcurrentDictionary<string, Grant> _codes = new(), _refreshTokens;
        private readonly string _tokensFile;

        public SignInServer(string usersFile, string tokensFile)
        {
            _users = JsonSerializer.Deserialize<User[]>(File.ReadAllText(usersFile),
                new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower });
            _tokensFile = tokensFile;
            _refreshTokens = File.Exists(tokensFile)
                ? JsonSerializer.Deserialize<ConcurrentDictionary<string, Grant>>(File.ReadAllText(tokensFile)) : new();
        }

        public Task Handle(HttpContext ctx)
        {
            var issuer = "https://" + ctx.Request.Host;
            switch (ctx.Request.Path.Value)
            {
                case "/.well-known/openid-configuration":
                    return ctx.Response.WriteAsJsonAsync(new Dictionary<string, object>
                    {
                        ["issuer"] = issuer,
                        ["authorization_endpoint"] = issuer + "/connect/authorize",
                        ["token_endpoint"] = issuer + "/connect/token",
                        ["userinfo_endpoint"] = issuer + "/connect/userinfo",
                        ["end_session_endpoint"] = issuer + "/connect/endsession",
                        ["jwks_uri"] = issuer + "/.well-known/jwks",
                        ["scopes_supported"] = new[] { "openid", "profile", "offline_access", "ThreadApi", "StitchApi" },
                        ["response_types_supported"] = new[] { "code" },
                        ["grant_types_supported"] = new[] { "authorization_code", "refresh_token" },
                        ["subject_types_supported"] = new[] { "public" },
                        ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                        ["code_challenge_methods_supported"] = new[] { "S256" },
                        ["token_endpoint_auth_methods_supported"] = new[] { "none" }
                    });
                case "/.well-known/jwks":
                    var key = _key.ExportParameters(false);
                    var jwk = new { kty = "RSA", use = "sig", alg = "RS256", kid = _kid, n = B64(key.Modulus), e = B64(key.Exponent) };
                    return ctx.Response.WriteAsJsonAsync(new { keys = new[] { jwk } });
                case "/connect/authorize":
                    return Authorize(ctx);
                case "/connect/token":
                    return Token(ctx, issuer);
                case "/connect/userinfo":
                    return UserInfo(ctx);
                case "/connect/endsession":
                    return EndSession(ctx);
            }
            ctx.Response.StatusCode = 404;
            return Task.CompletedTask;
        }

        private async Task Authorize(HttpContext ctx)
        {
            var post = HttpMethods.IsPost(ctx.Request.Method);
            var p = (post ? (IEnumerable<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>>)await ctx.Request.ReadFormAsync() : ctx.Request.Query)
                .ToDictionary(kv => kv.Key, kv => kv.Value.ToString());
            string P(string name) => p.TryGetValue(name, out var v) ? v : "";
            if (P("response_type") != "code" || P("client_id") == "" || P("redirect_uri") == "" || P("code_challenge") == ""
                || P("code_challenge_method") != "S256")
            {
                ctx.Response.StatusCode = 400;
                await ctx.Response.WriteAsync("Invalid authorize request: response_type=code, client_id, redirect_uri and an S256 code_challenge are required.");
                return;
            }
            if (!post)
            {
                await Form(ctx, p, null);
                return;
            }
            var user = _users.FirstOrDefault(u => u.Username == P("username") && u.Password == P("password"));
            if (user == null)
            {
                await Form(ctx, p, "Invalid username or password");
                return;
            }
            var code = NewId();
            var session = NewId();
            _codes[code] = new Grant(user, P("client_id"), P("scope"), P("redirect_uri"), P("code_challenge"), P("nonce"), session);
            var query = QueryString.Create(new Dictionary<string, string>
            {
                ["code"] = code, ["scope"] = P("scope"), ["state"] = P("state"), ["session_state"] = session
            });
            ctx.Response.Redirect(P("redirect_uri") + (P("redirect_uri").Contains('?') ? "&" : "?") + query.Value[1..]);
        }

        private static Task Form(HttpContext ctx, Dictionary<string, string> p, string error)
        {
            static string E(string text) => WebUtility.HtmlEncode(text);
            var hidden = string.Concat(p.Where(kv => kv.Key != "username" && kv.Key != "password")
                .Select(kv => $"<input type=\"hidden\" name=\"{E(kv.Key)}\" value=\"{E(kv.Value)}\">\n"));
            var html = "<!DOCTYPE html>\n<html>\n<head><title>Sign in</title></head>\n<body>\n<h1>Sign in to Thread</h1>\n"
                + "<p>Enter your username and password.</p>\n"
                + (error == null ? "" : $"<p class=\"error\">{E(error)}</p>\n")
                + "<form method=\"post\" action=\"/connect/authorize\">\n" + hidden
                + $"<input type=\"text\" name=\"username\" placeholder=\"Username\" value=\"{E(p.GetValueOrDefault("username", ""))}\">\n"
                + "<input type=\"password\" name=\"password\" placeholder=\"Password\" value=\"\">\n"
                + "<button type=\"submit\">Sign in</button>\n</form>\n</body>\n</html>\n";
            ctx.Response.ContentType = "text/html; charset=utf-8";
            return ctx.Response.WriteAsync(html);
        }

        private async Task Token(HttpContext ctx, string issuer)
        {
            var form = await ctx.Request.ReadFormAsync();
            Grant grant = null;
            switch (form["grant_type"].ToString())
            {
                case "authorization_code":
                    // One use per code; the PKCE verifier must hash to the authorize request's challenge.
                    if (_codes.TryRemove(form["code"].ToString(), out grant)
                        && (grant.RedirectUri != form["redirect_uri"] || B64(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString()))) != grant.Challenge))
                    {
                        grant = null;
                    }
                    break;
                case "refresh_token":
                    // Rotation: a refresh token works once and is replaced by a new one.
                    if (_refreshTokens.TryRemove(form["refresh_token"].ToString(), out grant))
                    {
                        grant = grant with { Nonce = "" };
                    }
                    break;
                default:
                    ctx.Response.StatusCode = 400;
                    await ctx.Response.WriteAsJsonAsync(new { error = "unsupported_grant_type" });
                    return;
            }
            if (grant == null)
            {
                ctx.Response.StatusCode = 400;
                await ctx.Response.WriteAsJsonAsync(new { error = "invalid_grant" });
                return;
            }
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var user = grant.User;
            var access = Jwt("at+jwt", new Dictionary<string, object>
            {
                ["iss"] = issuer, ["sub"] = user.Sub, ["default_group"] = user.DefaultGroup, ["client_id"] = grant.ClientId,
                ["scope"] = grant.Scope, ["iat"] = now, ["nbf"] = now, ["exp"] = now + _lifetime
            });
            var idClaims = new Dictionary<string, object>
            {
                ["iss"] = issuer, ["aud"] = grant.ClientId, ["sub"] = user.Sub, ["name"] = user.Name,
                ["preferred_username"] = user.Username, ["sid"] = grant.SessionState, ["iat"] = now, ["nbf"] = now, ["exp"] = now + _lifetime
            };
            if (grant.Nonce != "")
            {
                idClaims["nonce"] = grant.Nonce;
            }
            var response = new Dictionary<string, object>
            {
                ["access_token"] = access, ["id_token"] = Jwt("JWT", idClaims), ["token_type"] = "Bearer",
                ["expires_in"] = _lifetime, ["scope"] = grant.Scope
            };
            if (grant.Scope.Split(' ').Contains("offline_access"))
            {
                var refresh = NewId();
                _refreshTokens[refresh] = grant;
                response["refresh_token"] = refresh;
                // Written after every issue, which also follows every use of one.
                lock (_refreshTokens)
                {
                    File.WriteAllText(_tokensFile, JsonSerializer.Serialize(_refreshTokens));
                }
            }
            await ctx.Response.WriteAsJsonAsync(response);
        }

        private Task UserInfo(HttpContext ctx)
        {
            var claims = ReadAccessToken(ctx.Request.Headers.Authorization);
            var user = claims == null ? null : _users.FirstOrDefault(u => u.Sub == claims["sub"].GetString());
            if (user == null)
            {
                ctx.Response.StatusCode = 401;
                ctx.Response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\"";
                return Task.CompletedTask;
            }
            return ctx.Response.WriteAsJsonAsync(new
            {
                sub = user.Sub, name = user.Name, preferred_username = user.Username, default_group = user.DefaultGroup
            });
        }

        private static Task EndSession(HttpContext ctx)
        {
            var uri = ctx.Request.Query["post_logout_redirect_uri"].ToString();
            var state = ctx.Request.Query["state"].ToString();
            if (uri == "")
            {
                ctx.Response.ContentType = "text/html; charset=utf-8";
                return ctx.Response.WriteAsync("<!DOCTYPE html>\n<html>\n<head><title>Signed out</title></head>\n<body>\n<h1>You are signed out</h1>\n</body>\n</html>\n");
            }
            ctx.Response.Redirect(state == "" ? uri : uri + (uri.Contains('?') ? "&" : "?") + "state=" + Uri.EscapeDataString(state));
            return Task.CompletedTask;
        }

        // The claims of an unexpired access token that this server signed, or null.
        public Dictionary<string, JsonElement> ReadAccessToken(string authorization)
        {
            try
            {
                var parts = authorization["Bearer ".Length..].Trim().Split('.');
                var header = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(Base64Url.DecodeFromChars(parts[0]));
                var claims = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(Base64Url.DecodeFromChars(parts[1]));
                var signed = _key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), Base64Url.DecodeFromChars(parts[2]),
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return authorization.StartsWith("Bearer ") && signed && header["typ"].GetString() == "at+jwt"
                    && claims["exp"].GetInt64() > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? claims : null;
            }
            catch (Exception)
            {
                // Missing header, not three parts, bad base64 or JSON, missing claims.
                return null;
            }
        }

        private string Jwt(string type, Dictionary<string, object> claims)
        {
            var head = B64(JsonSerializer.SerializeToUtf8Bytes(new { alg = "RS256", typ = type, kid = _kid }));
            var body = B64(JsonSerializer.SerializeToUtf8Bytes(claims));
            var signature = _key.SignData(Encoding.ASCII.GetBytes(head + "." + body), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return head + "." + body + "." + B64(signature);
        }

        private static string B64(byte[] bytes) => Base64Url.EncodeToString(bytes);

        private static string NewId() => B64(RandomNumberGenerator.GetBytes(32));
    }
}
