// Stand-in for the analytics collector that BigQueryExporter posts to: an HTTP receiver on
// 127.0.0.1 that keeps and prints every request it gets and answers 204.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace AnalyticsCollector
{
    public record CollectedRequest(string Method, string Path, string ContentType, string Body);

    public sealed class Collector : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        readonly TextWriter m_Log;

        public ConcurrentQueue<CollectedRequest> Requests { get; } = new ConcurrentQueue<CollectedRequest>();
        public string Url { get; }

        public Collector(int port = 0, TextWriter log = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            m_Log = log;
            Url = $"http://127.0.0.1:{port}/";
            m_Listener.Prefixes.Add(Url);
            m_Listener.Start();
            _ = Task.Run(Loop);
        }

        async Task Loop()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await m_Listener.GetContextAsync(); }
                catch (Exception) { return; }

                var request = context.Request;
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                {
                    var collected = new CollectedRequest(request.HttpMethod, request.Url.AbsolutePath, request.ContentType, await reader.ReadToEndAsync());
                    Requests.Enqueue(collected);
                    m_Log?.WriteLine($"{collected.Method} {collected.Path} ({collected.ContentType})\n{collected.Body}");
                }
                context.Response.StatusCode = 204;
                context.Response.Close();
            }
        }

        public void Dispose() => m_Listener.Close();
    }

    static class Program
    {
        // Usage: dotnet run --project stubs/AnalyticsCollector [-- PORT]
        static void Main(string[] args)
        {
            using var collector = new Collector(args.Length > 0 ? int.Parse(args[0]) : 5080, Console.Out);
            Console.WriteLine($"Collecting on {collector.Url}, Ctrl+C to stop");
            Task.Delay(-1).Wait();
        }
    }
}
