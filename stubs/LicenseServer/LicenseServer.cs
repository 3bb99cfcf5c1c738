// Stand-in for the licence service, which can't be had here. It always refuses: it listens on a
// loopback port and answers every request with status 403 and the reason as its plain-text body.
// Start it with `dotnet run --project stubs/LicenseServer -- PORT` and set LicenseServerUrl in the
// settings file to http://127.0.0.1:PORT/ (see README.md).
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace LicenseServerStandIn
{
    public sealed class LicenseServer : IDisposable
    {
        public const string Reason = "Refused: this stand-in licence service grants no licence.";

        private readonly HttpListener listener = new HttpListener();

        public LicenseServer(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; private set; }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                byte[] body = Encoding.UTF8.GetBytes(Reason);
                context.Response.StatusCode = 403;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            using (var server = new LicenseServer(args.Length > 0 ? int.Parse(args[0]) : 8790))
            {
                Console.WriteLine("Licence stand-in refusing every request at " + server.Url + " (Ctrl+C stops it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
