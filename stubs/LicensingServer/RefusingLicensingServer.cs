// Stand-in for the licensing server and the seats service that the licensing client (005) talks
// to. It answers every HTTP request with 403 and a short reason: it grants no lease, borrow or seat.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LicensingServer;

public sealed class RefusingLicensingServer : IDisposable
{
    private readonly TcpListener m_Listener;
    private readonly CancellationTokenSource m_Stop = new();

    public RefusingLicensingServer(int port = 0)
    {
        m_Listener = new TcpListener(IPAddress.Loopback, port);
        m_Listener.Start();
        Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
        _ = AcceptLoopAsync();
    }

    public int Port { get; }
    public string BaseUrl => $"http://127.0.0.1:{Port}";
    public int RequestCount;

    private async Task AcceptLoopAsync()
    {
        while (!m_Stop.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await m_Listener.AcceptTcpClientAsync(m_Stop.Token);
            }
            catch (Exception)
            {
                return;
            }
            _ = Task.Run(() => RefuseAsync(client));
        }
    }

    private async Task RefuseAsync(TcpClient client)
    {
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var requestLine = await reader.ReadLineAsync() ?? string.Empty;
                string header;
                var contentLength = 0;
                while (!string.IsNullOrEmpty(header = await reader.ReadLineAsync()))
                {
                    if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    {
                        contentLength = int.Parse(header.Substring(15).Trim());
                    }
                }
                // The body is read (and dropped) so that closing the socket does not reset it.
                var buffer = new char[4096];
                for (int read; contentLength > 0 && (read = await reader.ReadAsync(buffer, 0, Math.Min(buffer.Length, contentLength))) > 0;)
                {
                    contentLength -= read;
                }
                Interlocked.Increment(ref RequestCount);
                Console.WriteLine($"Refused: {requestLine}");
                var target = string.Join(' ', requestLine.Split(' ').Take(2));
                var body = Encoding.UTF8.GetBytes($"{target} refused: this stand-in grants no lease, borrow or seat.");
                var head = Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Type: text/plain; charset=utf-8\r\n" +
                                                   $"Content-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(head);
                await stream.WriteAsync(body);
            }
            catch (IOException)
            {
            }
        }
    }

    public void Dispose()
    {
        m_Stop.Cancel();
        m_Listener.Stop();
    }
}
