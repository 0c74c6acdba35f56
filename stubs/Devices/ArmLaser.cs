// Stands in for the ARM fiber laser on the network (driver: src/LaserArm.cs): UDP, text commands ending in
// CRLF. It keeps init, mains, emission, pilot, control mode, error, alert and the readings, changes them on the "!"
// commands and answers each "?" query from them. A reply echoes the command, then ';', then the answer and CRLF.
//   Devices arm ADDRESS PORT ["ERROR TEXT" [MS]]   (with an error text the laser starts in error; with MS it answers
//   each "!" command that many milliseconds late, as a slow laser; "" for no error)
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Devices
{
    public sealed class ArmLaser : IDisposable
    {
        private readonly UdpClient _udp;
        private readonly object _lock = new object();
        private bool _init = true, _mains, _emission, _pilot, _alert;
        private int _mode = 1;                          // 1 LOCAL, 2 REMOTE
        private string _error;                          // null: no error
        private readonly int _writeDelay;               // ms before a "!" command is answered
        private readonly int[] _flow = { 125, 130, 128 }, _temp = { 235, 231, 238 }, _humidity = { 456, 440, 450 };
        private readonly int _center = 2000, _ring = 1500;  // power monitor, mV while emitting

        public ArmLaser(string address, int port, string error = null, int writeDelay = 0)
        {
            _error = error;
            _writeDelay = writeDelay;
            _udp = new UdpClient(new IPEndPoint(IPAddress.Parse(address), port));
            new Thread(Serve) { IsBackground = true }.Start();
            Console.WriteLine($"arm laser on udp {address}:{port}");
        }

        private void Serve()
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] data;
                try { data = _udp.Receive(ref from); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { continue; }
                string command = Encoding.ASCII.GetString(data).TrimEnd('\r', '\n');
                if (command.StartsWith("!")) Thread.Sleep(_writeDelay);
                byte[] reply = Encoding.ASCII.GetBytes(command + ";" + Answer(command) + "\r\n");
                try { _udp.Send(reply, reply.Length, from); } catch (SocketException) { }
            }
        }

        private static string Bit(bool b) => b ? "1" : "0";

        private static string Three(int[] v) => $"[0] {v[0]} [1] {v[1]} [2] {v[2]} ";

        private string Answer(string command)
        {
            string[] parts = command.Split(' ');
            string arg = parts.Length > 1 ? parts[1] : "";
            lock (_lock)
            {
                switch (parts[0])
                {
                    case "?init": return Bit(_init);
                    case "?mains": return Bit(_mains);
                    case "?ems": return Bit(_emission);
                    case "?abo": return Bit(_pilot);
                    case "?spm": return _mode.ToString();
                    case "?error": return Bit(_error != null);
                    case "?alert": return Bit(_alert);
                    case "?cerr": return _error ?? "NONE";
                    case "?wf": return Three(_flow);
                    case "?wt": return Three(_temp);
                    case "?eh": return Three(_humidity);
                    case "?hw": return $"HW {(_emission ? _center : 0)} {(_emission ? _ring : 0)} ";
                    case "!start":
                        if (_error != null) return "ERROR";
                        _mains = true;
                        return "OK";
                    case "!spo":
                        if (arg == "1" && (!_mains || _mode != 2 || _error != null)) return "ERROR";
                        _emission = arg == "1";
                        return "OK";
                    case "!abo":
                        _pilot = arg == "1";
                        return "OK";
                    case "!spm":
                        if (arg != "1" && arg != "2") return "ERROR";
                        _mode = int.Parse(arg);
                        return "OK";
                    case "!reset":
                        _error = null;
                        _alert = false;
                        return "OK";
                    default: return "ERROR";
                }
            }
        }

        public void Dispose() => _udp.Dispose();
    }
}
