using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Valnotec.Tests
{
    /// <summary>
    /// A loopback HTTP server for the tests: the handler sets the status and headers and returns the body.
    /// </summary>
    sealed class LocalServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public string Url { get; }

        public string OtherHostUrl { get; }

        public LocalServer(Func<HttpListenerRequest, HttpListenerResponse, string> answer)
        {
            var port = FreePort();
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            // A second loopback address, for a host other than the one the app was given.
            OtherHostUrl = "http://127.0.0.2:" + port;
            listener.Prefixes.Add(OtherHostUrl + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    var body = Encoding.UTF8.GetBytes(answer(context.Request, context.Response));
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose() => listener.Close();
    }
}
