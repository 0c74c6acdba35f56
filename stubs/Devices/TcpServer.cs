// The TCP server of the fake lasers on 127.0.0.1: it listens on the given port (0: any free one), hands each connection
// to the fake on its own thread and drops them all when disposed.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Devices
{
    public sealed class TcpServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly Action<TcpClient> _serve;

        /// <param name="serve">Answers one connection until it closes.</param>
        public TcpServer(int port, Action<TcpClient> serve)
        {
            _serve = serve;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    lock (_clients) _clients.Add(client);
                    new Thread(() => _serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // stopped
        }

        /// <summary>Stops listening and drops the open connections.</summary>
        public void Dispose()
        {
            _listener.Stop();
            lock (_clients) _clients.ForEach(c => c.Close());
        }
    }
}
