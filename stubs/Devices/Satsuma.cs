// Stand-in for the Satsuma laser's Modbus TCP interface: a Modbus TCP server on 127.0.0.1 (unit 1, function codes 1-6)
// holding 9 coils, 6 discrete inputs, 11 holding and 19 input registers. The readings follow what is written: the
// pulse-picker and modulator frequencies follow their set points, the shutter opens with laser-on, the amplifier
// current follows its set current while the laser is on, and the output power follows current and efficiency.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Devices
{
    public sealed class Satsuma : IDisposable
    {
        public const byte Unit = 1;
        public readonly bool[] Coils = new bool[9];
        public readonly bool[] DiscreteInputs = { true, true, true, true, true, false };
        public readonly ushort[] HoldingRegisters = new ushort[11];
        public readonly ushort[] InputRegisters = new ushort[19];

        private readonly object _lock = new object();
        private readonly TcpServer _server;

        public Satsuma(int port)
        {
            // Oscillator and pre-amplifier diodes: current (mA), temperature (0.01 degC), power (mW).
            new ushort[] { 0, 1500, 2500, 800, 2000, 2500, 1200 }.CopyTo(InputRegisters, 0);
            InputRegisters[9] = 2500;
            HoldingRegisters[1] = 30000;
            HoldingRegisters[3] = 1000;
            HoldingRegisters[7] = 10000;
            Update();
            _server = new TcpServer(port, Serve);
        }

        public int Port => _server.Port;

        public void Dispose() => _server.Dispose();

        private void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                var header = new byte[7];
                while (true)
                {
                    stream.ReadExactly(header, 0, 7);
                    var pdu = new byte[((header[4] << 8) | header[5]) - 1];
                    stream.ReadExactly(pdu, 0, pdu.Length);
                    byte[] reply = header[6] == Unit ? Answer(pdu) : new byte[] { (byte)(pdu[0] | 0x80), 0x0B };
                    var frame = new byte[7 + reply.Length];
                    Array.Copy(header, frame, 4);
                    frame[5] = (byte)(reply.Length + 1);
                    frame[6] = header[6];
                    reply.CopyTo(frame, 7);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception) { }
            finally { client.Dispose(); }
        }

        /// <summary>Carries out one request and returns the reply's PDU (an exception reply for a bad function or address).</summary>
        private byte[] Answer(byte[] pdu)
        {
            byte function = pdu[0];
            int address = (pdu[1] << 8) | pdu[2], value = (pdu[3] << 8) | pdu[4];
            lock (_lock)
            {
                switch (function)
                {
                    case 1: case 2:
                        bool[] bits = function == 1 ? Coils : DiscreteInputs;
                        if (value < 1 || address + value > bits.Length) break;
                        var bitReply = new byte[2 + (value + 7) / 8];
                        bitReply[0] = function;
                        bitReply[1] = (byte)(bitReply.Length - 2);
                        for (int i = 0; i < value; i++)
                            if (bits[address + i]) bitReply[2 + i / 8] |= (byte)(1 << (i % 8));
                        return bitReply;
                    case 3: case 4:
                        ushort[] words = function == 3 ? HoldingRegisters : InputRegisters;
                        if (value < 1 || address + value > words.Length) break;
                        var wordReply = new byte[2 + 2 * value];
                        wordReply[0] = function;
                        wordReply[1] = (byte)(2 * value);
                        for (int i = 0; i < value; i++)
                        {
                            wordReply[2 + 2 * i] = (byte)(words[address + i] >> 8);
                            wordReply[3 + 2 * i] = (byte)words[address + i];
                        }
                        return wordReply;
                    case 5: case 6:
                        if (address >= (function == 5 ? Coils.Length : HoldingRegisters.Length)) break;
                        if (function == 5) Coils[address] = value == 0xFF00;
                        else HoldingRegisters[address] = (ushort)value;
                        Update();
                        return pdu;
                    default:
                        return new byte[] { (byte)(function | 0x80), 0x01 };
                }
                return new byte[] { (byte)(function | 0x80), 0x02 };
            }
        }

        /// <summary>Derives the readings from the coils and holding registers.</summary>
        private void Update()
        {
            bool on = Coils[1];
            DiscreteInputs[5] = on;
            InputRegisters[7] = on ? HoldingRegisters[1] : (ushort)0;
            InputRegisters[8] = (ushort)(InputRegisters[7] / 3);
            InputRegisters[10] = HoldingRegisters[3];
            InputRegisters[11] = HoldingRegisters[6];
            InputRegisters[12] = (ushort)(InputRegisters[8] * HoldingRegisters[7] / 10000 / 2);
        }

    }
}
