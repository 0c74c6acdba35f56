// Stand-in for the host program's Modbus device (namespace AuroraDeviceCommon): a Modbus TCP master to the address,
// port and unit of its ModbusTcpIpConnConfig (function codes 1-6), with the members the plug-in calls.
using System;
using System.Net.Sockets;
using Aurora.Api;
using Aurora.Api.Devices;

namespace AuroraDeviceCommon
{
    public abstract class ModbusDevice : Device
    {
        private TcpClient _client;
        private NetworkStream _stream;
        private byte _unit;
        private ushort _transaction;
        private readonly object _lock = new object();

        protected ModbusDevice(bool isSimul)
        {
            IsSimul = isSimul;
            CommType = CommunicationType.Modbus;
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            var conn = (ModbusTcpIpConnConfig)config.ConnConfig;
            try
            {
                var client = new TcpClient();
                if (!client.ConnectAsync(conn.Address.IpAddress, conn.Address.PortNumber).Wait(3000))
                {
                    client.Dispose();
                    return (int)ErrorConst.NetErrorConnect;
                }
                client.ReceiveTimeout = 1000;
                _client = client;
                _stream = client.GetStream();
                _unit = conn.Slave;
                IsActivated = true; // connected: a scan loop started by the subclass's DoActivate already sees it
                return 0;
            }
            catch (Exception)
            {
                return (int)ErrorConst.NetErrorConnect;
            }
        }

        protected override int DoDeactivate()
        {
            _stream?.Dispose();
            _client?.Dispose();
            _stream = null;
            _client = null;
            return 0;
        }

        public (bool[] buffers, int nRet) ReadBitBlock(ushort start, ushort count) => ReadBits(1, start, count);
        public (bool[] buffers, int nRet) ReadInputBitBlock(ushort start, ushort count) => ReadBits(2, start, count);
        public (ushort[] buffers, int nRet) ReadWordBlock(ushort start, ushort count) => ReadWords(3, start, count);
        public (ushort[] buffers, int nRet) ReadInputWordBlock(ushort start, ushort count) => ReadWords(4, start, count);

        public int WriteBit(ushort address, bool value) => Request(5, address, (ushort)(value ? 0xFF00 : 0), out _);

        public int WriteWord(ushort address, short value) => Request(6, address, unchecked((ushort)value), out _);

        private (bool[], int) ReadBits(byte function, ushort start, ushort count)
        {
            var bits = new bool[count];
            int ret = Request(function, start, count, out byte[] data);
            if (ret == 0)
                for (int i = 0; i < count; i++) bits[i] = (data[1 + i / 8] & (1 << (i % 8))) != 0;
            return (bits, ret);
        }

        private (ushort[], int) ReadWords(byte function, ushort start, ushort count)
        {
            var words = new ushort[count];
            int ret = Request(function, start, count, out byte[] data);
            if (ret == 0)
                for (int i = 0; i < count; i++) words[i] = (ushort)((data[1 + 2 * i] << 8) | data[2 + 2 * i]);
            return (words, ret);
        }

        /// <summary>Sends one request (function, address, count or value) and returns the reply's data after the function code.</summary>
        private int Request(byte function, ushort address, ushort value, out byte[] data)
        {
            data = null;
            lock (_lock)
            {
                try
                {
                    if (_stream == null) return (int)ErrorConst.NetErrorSendCommand;
                    ushort id = ++_transaction;
                    byte[] frame = { (byte)(id >> 8), (byte)id, 0, 0, 0, 6, _unit, function,
                                     (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value };
                    _stream.Write(frame, 0, frame.Length);
                    byte[] header = ReadExactly(7);
                    int length = (header[4] << 8) | header[5];
                    byte[] body = ReadExactly(length - 1);
                    if (body[0] != function) return (int)ErrorConst.NetErrorReceive;
                    data = new byte[body.Length - 1];
                    Array.Copy(body, 1, data, 0, data.Length);
                    return 0;
                }
                catch (Exception)
                {
                    return (int)ErrorConst.NetErrorReceive;
                }
            }
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            _stream.ReadExactly(buffer, 0, count);
            return buffer;
        }
    }
}
