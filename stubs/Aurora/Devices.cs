// Stand-in for the host program's communication classes (namespace Aurora.Api.Devices): connection configs, a TCP
// client (SocketConn), a serial port (SerialConn, SerialPortDevice) through System.IO.Ports, with the members the
// plug-in calls.
using System;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Aurora.Api.Devices
{
    public enum SocketProtocol { Tcp = 0, TCP = Tcp, NonStop = 1 }

    public enum ErrorConst { None = 0, DeviceNotFound = -1000, NetErrorSendCommand = -1001, NetErrorConnect = -1002, NetErrorReceive = -1003 }

    public class IpAddressConfig
    {
        public string IpAddress { get; set; } = "127.0.0.1";
        public int PortNumber { get; set; }
    }

    public class SocketConnConfig : IConnConfig
    {
        public IpAddressConfig Address { get; set; } = new IpAddressConfig();
        public int ConnectTimeout { get; set; } = 3000;
    }

    public class ModbusTcpIpConnConfig : IConnConfig
    {
        public IpAddressConfig Address { get; set; } = new IpAddressConfig();
        public byte Slave { get; set; } = 1;
    }

    public class SerialConnConfig : IConnConfig
    {
        /// <summary>COMn on Windows; PortName, when set, names the port instead (on Linux a device path).</summary>
        public int PortNum { get; set; } = 1;
        public string PortName { get; set; }
        public int BaudRate { get; set; } = 9600;
        public Parity Parity { get; set; } = Parity.None;
        public StopBits StopBits { get; set; } = StopBits.One;
        public int DataBits { get; set; } = 8;
        public int ReadTimeout { get; set; } = 1000;
        public bool DtrEnable { get; set; }
        public bool RtsEnable { get; set; }
        public string NewLine { get; set; } = "\r";

        public string GetPortName() => string.IsNullOrEmpty(PortName) ? "COM" + PortNum : PortName;
    }

    public class AsyncSocketConnectionEventArgs : EventArgs { }

    public class AsyncSocketErrorEventArgs : EventArgs
    {
        public AsyncSocketErrorEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
    }

    /// <summary>A TCP client to the address and port of a SocketConnConfig; 0 = OK for every call.</summary>
    public class SocketConn
    {
        protected Logger Log;
        private TcpClient _client;
        private NetworkStream _stream;
        private readonly object _lock = new object();

        public event Action<object, string> CloseEvent;
        public event Action<object, Exception> ErrorEvent;

        public string DeviceId { get; }
        public bool IsSimul { get; set; }
        public SocketProtocol Protocol { get; }

        public SocketConn(string deviceId, bool isSimul) : this(deviceId, isSimul, SocketProtocol.Tcp) { }

        public SocketConn(string deviceId, bool isSimul, SocketProtocol protocol, object owner = null)
        {
            DeviceId = deviceId;
            IsSimul = isSimul;
            Protocol = protocol;
            Log = new Logger(deviceId ?? GetType().Name);
        }

        public int Connect(SocketConnConfig config)
        {
            try
            {
                Close();
                var client = new TcpClient();
                if (!client.ConnectAsync(config.Address.IpAddress, config.Address.PortNumber).Wait(config.ConnectTimeout))
                {
                    client.Dispose();
                    return (int)ErrorConst.NetErrorConnect;
                }
                _client = client;
                _stream = client.GetStream();
                return 0;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return (int)ErrorConst.NetErrorConnect;
            }
        }

        public bool IsConnected() => _client != null && _client.Connected;

        public int Close()
        {
            _stream?.Dispose();
            _client?.Dispose();
            _stream = null;
            _client = null;
            return 0;
        }

        public int Send(byte[] data)
        {
            try
            {
                if (_stream == null) return (int)ErrorConst.NetErrorSendCommand;
                _stream.Write(data, 0, data.Length);
                return 0;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return (int)ErrorConst.NetErrorSendCommand;
            }
        }

        /// <summary>Waits up to timeoutMs for bytes and returns what has arrived.</summary>
        public int Recieve(out byte[] data, int timeoutMs)
        {
            data = new byte[0];
            try
            {
                if (_stream == null) return (int)ErrorConst.NetErrorReceive;
                if (!_client.Client.Poll(timeoutMs * 1000, SelectMode.SelectRead)) return (int)ErrorConst.NetErrorReceive;
                var buffer = new byte[4096];
                int n = _stream.Read(buffer, 0, buffer.Length);
                if (n == 0)
                {
                    Close();
                    CloseEvent?.Invoke(this, "closed by the remote side");
                    OnClose(this, new AsyncSocketConnectionEventArgs());
                    return (int)ErrorConst.NetErrorReceive;
                }
                Array.Resize(ref buffer, n);
                data = buffer;
                return 0;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return (int)ErrorConst.NetErrorReceive;
            }
        }

        public int SendAndRecieve(string text, out byte[] reply, int timeoutMs)
        {
            return SendAndRecieve(Encoding.ASCII.GetBytes(text), out reply, timeoutMs);
        }

        public int SendAndRecieve(byte[] tx, ref byte[] rx)
        {
            int ret = SendAndRecieve(tx, out byte[] reply, 2000);
            rx = ret == 0 ? reply : null;
            return ret;
        }

        private int SendAndRecieve(byte[] tx, out byte[] reply, int timeoutMs)
        {
            lock (_lock)
            {
                reply = new byte[0];
                while (_client != null && _client.Available > 0) _stream.Read(new byte[_client.Available], 0, _client.Available);
                int ret = Send(tx);
                return ret != 0 ? ret : Recieve(out reply, timeoutMs);
            }
        }

        private void RaiseError(Exception ex)
        {
            Log.E(ex.Message, "SocketConn");
            ErrorEvent?.Invoke(this, ex);
            OnError(this, new AsyncSocketErrorEventArgs(ex));
        }

        protected virtual void OnClose(object sender, AsyncSocketConnectionEventArgs e) { }

        protected virtual void OnError(object sender, AsyncSocketErrorEventArgs e) { }
    }

    /// <summary>A serial port opened from a SerialConnConfig; Open and Close return 0 = OK.</summary>
    public class SerialConn
    {
        protected Logger Log;
        protected SerialPort _port;
        private readonly object _lock = new object();

        public string DeviceId { get; }
        public bool IsSimul { get; set; }

        public SerialConn(string deviceId, bool isSimul, object owner)
        {
            DeviceId = deviceId;
            IsSimul = isSimul;
            Log = new Logger(deviceId ?? GetType().Name);
        }

        public int Open(SerialConnConfig config)
        {
            try
            {
                Close();
                _port = new SerialPort(config.GetPortName(), config.BaudRate, config.Parity, config.DataBits, config.StopBits)
                {
                    ReadTimeout = config.ReadTimeout,
                    WriteTimeout = config.ReadTimeout,
                    NewLine = config.NewLine ?? "\r",
                    Encoding = Encoding.ASCII,
                };
                _port.Open();
                // The modem lines once open: a port without them (a pseudo-terminal) works all the same.
                try { if (config.DtrEnable) _port.DtrEnable = true; if (config.RtsEnable) _port.RtsEnable = true; }
                catch (System.IO.IOException ex) { Log.W(ex.Message, "Open"); }
                return 0;
            }
            catch (Exception ex)
            {
                Log.E(ex.Message, "Open");
                _port = null;
                return (int)ErrorConst.DeviceNotFound;
            }
        }

        public bool IsConnected() => _port != null && _port.IsOpen;

        public bool IsPortOpen() => IsConnected();

        public int Close()
        {
            try { _port?.Close(); } catch (Exception ex) { Log.E(ex.Message, "Close"); }
            _port = null;
            return 0;
        }

        public bool Write(string text)
        {
            lock (_lock)
            {
                try { _port.Write(text); return true; }
                catch (Exception ex) { Log.E(ex.Message, "Write"); return false; }
            }
        }

        public bool Write(byte[] buffer, int length)
        {
            lock (_lock)
            {
                try { _port.Write(buffer, 0, length); return true; }
                catch (Exception ex) { Log.E(ex.Message, "Write"); return false; }
            }
        }

        /// <summary>Waits up to the read timeout for input, then returns all bytes that arrive until the line is quiet.</summary>
        public int Read(byte[] buffer)
        {
            try
            {
                int count = 0;
                int deadline = Environment.TickCount + _port.ReadTimeout;
                while (count == 0 && Environment.TickCount < deadline && _port.BytesToRead == 0) Thread.Sleep(2);
                while (_port.BytesToRead > 0 && count < buffer.Length)
                {
                    count += _port.Read(buffer, count, Math.Min(_port.BytesToRead, buffer.Length - count));
                    Thread.Sleep(5);
                }
                return count;
            }
            catch (Exception ex)
            {
                Log.E(ex.Message, "Read");
                return -1;
            }
        }

        /// <summary>Discards stale input, writes the text and returns one reply line, or null on timeout.</summary>
        public string WriteAndReadLine(string text)
        {
            lock (_lock)
            {
                try
                {
                    _port.DiscardInBuffer();
                    _port.Write(text);
                    return _port.ReadLine();
                }
                catch (Exception ex)
                {
                    Log.E(ex.Message, "WriteAndReadLine");
                    return null;
                }
            }
        }

        /// <summary>Writes the text and reads until the terminator; false on timeout.</summary>
        public bool ReadExisting(string send, out string reply, char terminator)
        {
            lock (_lock)
            {
                reply = "";
                try
                {
                    _port.DiscardInBuffer();
                    _port.Write(send);
                    var sb = new StringBuilder();
                    int c;
                    while ((c = _port.ReadChar()) != terminator) sb.Append((char)c);
                    reply = sb.ToString();
                    return true;
                }
                catch (Exception ex)
                {
                    Log.E(ex.Message, "ReadExisting");
                    return false;
                }
            }
        }
    }

    /// <summary>A host device that owns a serial port.</summary>
    public abstract class SerialPortDevice : Device
    {
        private readonly SerialConn _conn;
        protected Logger Log;

        protected SerialPortDevice(string deviceId, bool isSimul)
        {
            DeviceId = deviceId;
            IsSimul = isSimul;
            CommType = CommunicationType.Serial;
            Log = new Logger(deviceId ?? GetType().Name);
            _conn = new SerialConn(deviceId, isSimul, null);
        }

        public int Open(SerialConnConfig config) => _conn.Open(config);
        public int Close() => _conn.Close();
        public bool IsPortOpen() => _conn.IsPortOpen();
        public int Read(byte[] buffer) => _conn.Read(buffer);
        public string WriteAndReadLine(string text) => _conn.WriteAndReadLine(text);
    }
}
