/*
 * Provides a throwaway HTTP endpoint for the GraphQL client tests. The constructor binds to a free
 * loopback port and starts a background loop that answers each request with the fixed reply, after
 * storing its method, headers and body in Requests for the test to inspect. Dispose closes the
 * listener.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Thread.Tests.Library
{
    // A local HTTP endpoint that records each request and answers every one with the same body.
    internal sealed class GraphQLServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public GraphQLServer(string reply)
        {
            // HttpListener requires a prefix that ends in a slash.
            Url = $"http://127.0.0.1:{FreePort()}/Api/GraphQL/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var context = await _listener.GetContextAsync();
                    // The whole body is read before the reply is written, so Requests holds the
                    // full text of each request.
                    using var reader = new StreamReader(context.Request.InputStream);
                    Requests.Add((context.Request.HttpMethod, context.Request.Headers, await reader.ReadToEndAsync()));
                    var bytes = Encoding.UTF8.GetBytes(reply);
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(bytes);
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }

        public List<(string Method, NameValueCollection Headers, string Body)> Requests { get; } = new();

        public static int FreePort()
        {
            // Binding to port 0 lets the system pick a free port, which is read back and released
            // so the caller can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
