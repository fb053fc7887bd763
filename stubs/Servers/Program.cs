// Stand-in for the app's three servers in one process: the sign-in server, the Thread API and the Thread web app.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace Servers
{
    // https 127.0.0.1:443 is routed by host name (names with "sso": sign-in server, with "api": Thread API,
    // others: web app); http localhost:3001 is the web app. Env: SERVERS_CERT_PEM (where the certificate's PEM
    // goes, default /tmp/thread-servers/cert.pem; the sign-in server's refresh-tokens.json is kept beside it),
    // TOKEN_LIFETIME_SECONDS (default 3600).
    public static class Program
    {
        private static readonly string Root = AppContext.BaseDirectory;
        private static readonly string PwaRoot = Path.Combine(Root, "pwa") + Path.DirectorySeparatorChar;
        private static readonly FileExtensionContentTypeProvider ContentTypes = new FileExtensionContentTypeProvider();

        public static void Main(string[] args)
        {
            var cert = MakeCertificate();

            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(cert));
                k.ListenLocalhost(3001);
            });
            var app = builder.Build();
            // The PEM appears once the servers listen, so a waiting script can take it as the ready sign.
            var pem = Path.GetFullPath(Environment.GetEnvironmentVariable("SERVERS_CERT_PEM") ?? "/tmp/thread-servers/cert.pem");
            app.Lifetime.ApplicationStarted.Register(() => WritePem(cert, pem));
            var signIn = new SignInServer(Path.Combine(Root, "users.json"), Path.Combine(Path.GetDirectoryName(pem), "refresh-tokens.json"));
            app.Run(ctx =>
            {
                var host = ctx.Request.Host.Host;
                if (ctx.Connection.LocalPort != 3001 && host.Contains("sso"))
                {
                    return signIn.Handle(ctx);
                }
                if (ctx.Connection.LocalPort != 3001 && host.Contains("api"))
                {
                    return Api(ctx, signIn);
                }
                return WebApp(ctx);
            });
            app.Run();
        }

        // One self-signed certificate for localhost and every *.example host named in the app's ConfigUrlHelper.
        private static X509Certificate2 MakeCertificate()
        {
            using var list = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("ConfigUrlHelper.cs"));
            var names = Regex.Matches(list.ReadToEnd(), @"https?://([A-Za-z0-9.-]+\.example)\b")
                .Select(m => m.Groups[1].Value).Append("localhost").Distinct();
            var san = new SubjectAlternativeNameBuilder();
            foreach (var name in names)
            {
                san.AddDnsName(name);
            }
            var request = new CertificateRequest("CN=Thread stand-in servers", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(san.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        }

        // The certificate first, then the machine's CA bundle, so a process using this file as SSL_CERT_FILE
        // still trusts everything else it did.
        private static void WritePem(X509Certificate2 cert, string path)
        {
            var bundle = Environment.GetEnvironmentVariable("SSL_CERT_FILE");
            if (bundle == null || Path.GetFullPath(bundle) == Path.GetFullPath(path))
            {
                bundle = "/etc/ssl/certs/ca-certificates.crt";
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path + ".tmp", cert.ExportCertificatePem() + "\n" + (File.Exists(bundle) ? File.ReadAllText(bundle) : ""));
            File.Move(path + ".tmp", path, true);
        }

        // Thread API: the GraphQL user query for the bearer token's user, and the avatar it names.
        private static async Task Api(HttpContext ctx, SignInServer signIn)
        {
            var path = ctx.Request.Path.Value;
            if (HttpMethods.IsGet(ctx.Request.Method) && path.StartsWith("/avatars/") && path.EndsWith(".png"))
            {
                ctx.Response.ContentType = "image/png";
                await ctx.Response.SendFileAsync(Path.Combine(Root, "avatar.png"));
                return;
            }
            if (!HttpMethods.IsPost(ctx.Request.Method) || path != "/Api/GraphQL")
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            using var body = await JsonDocument.ParseAsync(ctx.Request.Body);
            var query = body.RootElement.TryGetProperty("query", out var q) ? q.GetString() ?? "" : "";
            var claims = signIn.ReadAccessToken(ctx.Request.Headers.Authorization);
            if (claims == null)
            {
                await ctx.Response.WriteAsJsonAsync(Errors("Not authorized: the access token is missing, invalid or expired."));
            }
            else if (!Regex.IsMatch(query, @"\buser\b"))
            {
                await ctx.Response.WriteAsJsonAsync(Errors("Unknown query: this server answers the user query only."));
            }
            else
            {
                var sub = claims["sub"].GetString();
                var avatarUrl = $"https://{ctx.Request.Host}/avatars/{sub}.png";
                await ctx.Response.WriteAsJsonAsync(new { data = new { user = new { id = sub, avatarUrl } } });
            }
        }

        private static object Errors(string message) => new { errors = new[] { new { message } } };

        // Web app: files under pwa/ with their exact content type; any other path is a page of the
        // single-page app and gets index.html, which starts a session cookie.
        private static Task WebApp(HttpContext ctx)
        {
            var file = Path.GetFullPath(Path.Combine(PwaRoot, ctx.Request.Path.Value.TrimStart('/')));
            if (file.StartsWith(PwaRoot) && File.Exists(file) && ContentTypes.TryGetContentType(file, out var type)
                && Path.GetFileName(file) != "index.html")
            {
                ctx.Response.ContentType = type;
                return ctx.Response.SendFileAsync(file);
            }
            if (!ctx.Request.Cookies.ContainsKey("thread_session"))
            {
                ctx.Response.Cookies.Append("thread_session", Guid.NewGuid().ToString("N"));
            }
            ctx.Response.ContentType = "text/html; charset=utf-8";
            return ctx.Response.SendFileAsync(PwaRoot + "index.html");
        }
    }
}
