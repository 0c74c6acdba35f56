// Stand-in for a TruPulse pulsed fibre laser. Its binary protocol over TCP: request 1B N 09 CMD args 0D CS, reply
// 1B N 09 RV CMD data 0D CS (N counts the bytes between N and 0D, CS is the low byte of the sum up to 0D, words are
// big-endian, RV 0 = OK), answered from the state it keeps. Its hardware-interface lines (laser enable, laser disable,
// pilot enable) are wired to the machine: in process through SetLaserEnable/SetLaserDisable/SetPilot, from another
// process as text lines "enable 1", "disable 0", "pilot 1" (answered "ok") on a second port, LinesPort.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Devices
{
    public sealed class TruPulseFake : IDisposable
    {
        private static readonly byte[] Ack = new byte[0], Nak = { 1 };
        private readonly TcpServer _server, _linesServer;
        private readonly object _lock = new object();
        private byte[] _saved;

        public volatile bool LaserEnableLine, LaserDisableLine, PilotLine;
        public byte InterfaceMode = 1;
        public ushort ControlSignal;                                // bit0 laser enable, bit1 pilot, bit2 CW
        public readonly ushort[] SetPoints = { 2500, 100 };         // mA: channel 0 active, channel 1 simmer
        public ushort Waveform, DutyPermille = 500;
        public uint WaveformCount = 32, PulseRate = 20000, BurstLength = 1, ExternalTriggerHz, OperatingHours = 1234;
        private readonly List<ushort> Alarms = new List<ushort>();
        public bool Diagnosis, Shutdown;
        public byte Unanswered;                                     // a command whose replies are lost on the way (0: none)
        public ushort[] Temperatures = { 253, 261, 248, 312 };     // 0.1 °C: module 1, module 2, combiner, controller
        public ushort[] Voltages = { 240, 120 };                   // 0.1 V
        public string SerialNumber = "SN123", PartNumber = "PN-0042", Firmware = "FW 1.2.3", Description = "Fake pulsed fibre laser";

        public int Port => _server.Port;
        public int LinesPort => _linesServer.Port;

        /// <summary>Listens on 127.0.0.1:port (0 = any free port), and for the lines on port + 1 (any free port for 0).</summary>
        public TruPulseFake(int port = 0)
        {
            _saved = PulseGen();
            _server = new TcpServer(port, c => Talk(c, Serve));
            _linesServer = new TcpServer(port == 0 ? 0 : port + 1, c => Talk(c, ServeLines));
        }

        public int SetLaserEnable(bool on) { LaserEnableLine = on; return 0; }
        public int SetLaserDisable(bool on) { LaserDisableLine = on; return 0; }
        public int SetPilot(bool on) { PilotLine = on; return 0; }
        public void RaiseAlarm(ushort code) { lock (_lock) Alarms.Add(code); }

        private bool LaserIsOn => LaserEnableLine && !LaserDisableLine && !Shutdown && !Diagnosis && Alarms.Count == 0;

        private static void Talk(TcpClient c, Action<Stream> serve)
        {
            try { using (c) serve(c.GetStream()); } catch (IOException) { } catch (ObjectDisposedException) { }
        }

        private void ServeLines(Stream s)
        {
            var r = new StreamReader(s);
            var w = new StreamWriter(s) { AutoFlush = true };
            for (string line; (line = r.ReadLine()) != null;)
            {
                var p = line.Trim().Split(' ');
                bool on = p.Length == 2 && p[1] == "1";
                int ret = p[0] == "enable" ? SetLaserEnable(on) : p[0] == "disable" ? SetLaserDisable(on) : p[0] == "pilot" ? SetPilot(on) : -1;
                w.Write(ret == 0 ? "ok\n" : "?\n");
            }
        }

        private void Serve(Stream s)
        {
            var rx = new List<byte>();
            var chunk = new byte[1024];
            for (int n; (n = s.Read(chunk, 0, chunk.Length)) > 0;)
            {
                rx.AddRange(chunk.Take(n));
                while (true)
                {
                    int start = rx.IndexOf(0x1B);
                    rx.RemoveRange(0, start < 0 ? rx.Count : start);
                    if (rx.Count < 2 || rx.Count < rx[1] + 4) break;
                    byte[] f = rx.GetRange(0, rx[1] + 4).ToArray();
                    rx.RemoveRange(0, f.Length);
                    byte cmd = f.Length >= 6 ? f[3] : (byte)0;
                    if (cmd != 0 && cmd == Unanswered) continue;
                    byte[] args = f.Skip(4).Take(f.Length - 6).ToArray();
                    byte rv = Check(f, args.Length - ArgLength(cmd));
                    byte[] data = rv == 0 ? Answer(cmd, args) : Ack;
                    if (data == null) { rv = 2; data = Ack; }
                    var reply = new List<byte> { 0x1B, (byte)(3 + data.Length), 0x09, rv, cmd };
                    reply.AddRange(data);
                    reply.Add(0x0D);
                    reply.Add((byte)reply.Sum(b => (int)b));
                    s.Write(reply.ToArray(), 0, reply.Count);
                }
            }
        }

        // The reply value for a request frame: 2 no 09 after N, 3 bad stop byte, 4 bad checksum, 5 / 6 too many / too few
        // argument bytes (extra = their count against the command's), 0 OK.
        private static byte Check(byte[] f, int extra) =>
            f.Length < 6 || f[2] != 0x09 ? (byte)2 : f[f.Length - 2] != 0x0D ? (byte)3
            : (byte)f.Take(f.Length - 1).Sum(b => (int)b) != f[f.Length - 1] ? (byte)4 : extra > 0 ? (byte)5 : extra < 0 ? (byte)6 : (byte)0;

        private static int ArgLength(byte cmd) => cmd switch
        {
            0x14 => 1, 0x1A or 0x1D or 0x20 or 0x26 => 2, 0x1C or 0x22 or 0x24 => 4, 0x2C => 12, _ => 0
        };

        /// <summary>The reply data for one command, from the state; null for an unknown command. A set whose value is
        /// out of range is refused with a nonzero first data byte.</summary>
        private byte[] Answer(byte cmd, byte[] a)
        {
            lock (_lock)
            {
                bool on = LaserIsOn;
                switch (cmd)
                {
                    case 0x14: InterfaceMode = a[0]; return Ack;
                    case 0x15: return new[] { InterfaceMode };
                    case 0x1A: ControlSignal = U16(a, 0); return Ack;
                    case 0x1B: return new[] { (byte)ControlSignal };
                    case 0x1C: if (U16(a, 0) > 1) return Nak; SetPoints[U16(a, 0)] = U16(a, 2); return Ack;
                    case 0x1D: return U16(a, 0) > 1 ? Nak : Words(U16(a, 0), SetPoints[U16(a, 0)]);
                    case 0x20: if (U16(a, 0) >= WaveformCount) return Nak; Waveform = U16(a, 0); return Ack;
                    case 0x21: return Words(Waveform).Concat(U32(WaveformCount)).ToArray();
                    case 0x22: PulseRate = U32(a, 0); return Ack;
                    case 0x23: return U32(PulseRate);
                    case 0x24: BurstLength = U32(a, 0); return Ack;
                    case 0x25: return U32(BurstLength);
                    case 0x26: if (U16(a, 0) > 1000) return Nak; DutyPermille = U16(a, 0); return Ack;
                    case 0x27: return Words(DutyPermille);
                    case 0x2C: return ApplyPulseGen(a) ? Ack : Nak;
                    case 0x2D: return PulseGen();
                    case 0x2F: return Ack;
                    case 0x50: return Words(new[] { Low() }.Concat(Alarms).ToArray());
                    case 0x51: return Words(Temperatures);
                    case 0x52: case 0x57:
                        ushort pump = (ushort)((on ? SetPoints[0] : SetPoints[1]) / 100);   // mA to 0.1 A
                        return Words(pump, pump, (ushort)(on ? 8 : 0));
                    case 0x53: return Words(Voltages);
                    case 0x54:
                        // High: bit8 task active, bit7 laser on, bit6 emission warning; bits 5..0 are low when active:
                        // deactivated, system alarm, beam delivery, temperature, alarm, monitor.
                        int high = (on ? 0x1C0 : 0) | (LaserDisableLine || Shutdown ? 0 : 0x20) | (Alarms.Count > 0 ? 0 : 0x12)
                            | (Alarms.Any(c => c == 65 || c == 66) ? 0 : 0x08) | (Alarms.Any(c => c == 80 || c == 82) ? 0 : 0x04) | 0x01;
                        return Words((ushort)high, Low(), SetPoints[0], SetPoints[1]);
                    case 0x55: return U32(OperatingHours);
                    case 0x56: return U32(ExternalTriggerHz);
                    case 0x60: case 0x61: Diagnosis = cmd == 0x60; return Ack;
                    case 0x62: return Ascii(SerialNumber);
                    case 0x63: return Ascii(PartNumber);
                    case 0x64: return Ascii(Firmware);
                    case 0x65: return Ascii(Description);
                    case 0x70: Alarms.Clear(); Shutdown = false; return Ack;
                    case 0x71: Shutdown = true; return Ack;
                    case 0x72: ApplyPulseGen(_saved); return Ack;
                    case 0x73: _saved = PulseGen(); return Ack;
                    default: return null;
                }
            }
        }

        // Low: bit11 laser disable, bit10 CW, bit9 pilot enable, bit8 laser enable, bits 7..0 the waveform.
        private ushort Low() => (ushort)((LaserDisableLine ? 0x800 : 0) | ((ControlSignal & 4) != 0 ? 0x400 : 0)
            | (PilotLine ? 0x200 : 0) | (LaserEnableLine ? 0x100 : 0) | (Waveform & 0xFF));

        private byte[] PulseGen() => Words(Waveform).Concat(U32(PulseRate)).Concat(U32(BurstLength)).Concat(Words(DutyPermille)).ToArray();

        private bool ApplyPulseGen(byte[] a)
        {
            if (U16(a, 0) >= WaveformCount || U16(a, 10) > 1000) return false;
            Waveform = U16(a, 0); PulseRate = U32(a, 2); BurstLength = U32(a, 6); DutyPermille = U16(a, 10);
            return true;
        }

        private static ushort U16(byte[] a, int i) => (ushort)(a[i] << 8 | a[i + 1]);
        private static uint U32(byte[] a, int i) => (uint)U16(a, i) << 16 | U16(a, i + 2);
        private static byte[] U32(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        private static byte[] Words(params ushort[] v) => v.SelectMany(w => new[] { (byte)(w >> 8), (byte)w }).ToArray();
        private static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s + "\0");

        public void Dispose()
        {
            _server.Dispose();
            _linesServer.Dispose();
        }
    }
}
