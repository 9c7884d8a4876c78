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

        public event Action<TcpClient> ProcessRequest;

        public SslTcpServer(int backlog)
        {
            this.backlog = backlog;
        }

        // Listens on the port in the background and hands each accepted client to ProcessRequest on a pool thread.
        public void RunServer(int port)
        {
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start(this.backlog);
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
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
    }
}
