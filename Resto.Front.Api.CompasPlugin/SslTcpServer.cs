using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Resto.Front.Api.V5;

namespace Resto.Front.Api.CompasPlugin
{
    public class SslTcpServer
    {
        private readonly int backlog;

        private TcpListener listener;

        public event Action<TcpClient> ProcessRequest;

        public SslTcpServer(int backlog)
        {
            this.backlog = backlog;
        }

        // Listens on the port in the background and hands each accepted client to ProcessRequest on a pool thread.
        public void RunServer(int port)
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start(this.backlog);
            new Thread(() =>
            {
                while (true)
                {
                    // Stop closes the listener: a waiting accept fails, a later one finds it not listening.
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (SocketException) { return; }
                    catch (InvalidOperationException) { return; }
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            this.ProcessRequest?.Invoke(client);
                        }
                        catch (Exception ex)
                        {
                            PluginContext.Log.Error(ex.ToString());
                            client.Close();
                        }
                    });
                }
            }) { IsBackground = true }.Start();
        }

        // Closes the listening socket; the background loop ends.
        public void Stop()
        {
            listener?.Stop();
        }
    }
}
