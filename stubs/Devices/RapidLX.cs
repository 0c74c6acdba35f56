// Fake Rapid LX laser (stand-in for the device): a TCP server on 127.0.0.1 that takes one text command per message,
// with or without a line end, echoes it on the first reply line and answers from the state it keeps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Devices
{
    public sealed class RapidLX : IDisposable
    {
        private readonly object _lock = new object();
        private readonly TcpServer _server;

        /// <summary>STATE: 0 ready, 1 emission on, 2 fault.</summary>
        public int State { get; private set; }
        public double Power { get; private set; }
        public int PulseMode { get; private set; }
        public int Burst { get; private set; } = 1;
        public int RepRate { get; private set; } = 100;
        /// <summary>Fault and warning codes, 0 = none.</summary>
        public int FaultCode { get; private set; }
        public int WarningCode { get; private set; }
        public double WaterFlow { get; set; } = 2.5;

        public RapidLX(int port)
        {
            _server = new TcpServer(port, Serve);
        }

        public int Port => _server.Port;

        /// <summary>Stops listening and drops the open connections.</summary>
        public void Dispose() => _server.Dispose();

        /// <summary>The laser trips: emission stops until FACK=1 clears the fault.</summary>
        public void Trip(int code)
        {
            lock (_lock) { FaultCode = code; State = 2; }
        }

        /// <summary>A warning, which leaves emission as it is until FACK=1 clears it.</summary>
        public void Warn(int code)
        {
            lock (_lock) WarningCode = code;
        }

        private void Serve(TcpClient client)
        {
            var buffer = new byte[1024];
            int n;
            try
            {
                using (client)
                using (var stream = client.GetStream())
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        var reply = new StringBuilder();
                        foreach (string cmd in Encoding.ASCII.GetString(buffer, 0, n).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                            reply.Append(cmd).Append("\r\n").Append(Answer(cmd.Trim()));
                        byte[] tx = Encoding.ASCII.GetBytes(reply.ToString());
                        stream.Write(tx, 0, tx.Length);
                    }
            }
            catch (Exception) { } // dropped
        }

        /// <summary>Applies one command; returns the report for ?ALL, "" for an accepted setting, or an error line.</summary>
        private string Answer(string cmd)
        {
            lock (_lock)
            {
                if (cmd == "?ALL")
                    return string.Format(CultureInfo.InvariantCulture,
                        "BURST={0}\r\nF={1}\r\nW={2}\r\nWF={3}\r\nRL={4:0.0}\r\nPOUT={5:0.0}\r\nRRAMPSET={6}\r\nPM={7}\r\nSTATE={8}\r\n",
                        Burst, FaultCode, WarningCode, WaterFlow, Power, State == 1 ? Power : 0, RepRate, PulseMode, State);
                if (cmd == "START") { if (State == 0) State = 1; return ""; }
                if (cmd == "STOP") { if (State == 1) State = 0; return ""; }
                if (cmd == "FACK=1")
                {
                    // Faults clear only while emission is off.
                    if (State != 1) { FaultCode = 0; WarningCode = 0; State = 0; }
                    return "";
                }
                int eq = cmd.IndexOf('=');
                string name = eq > 0 ? cmd.Substring(0, eq) : cmd;
                string value = eq > 0 ? cmd.Substring(eq + 1) : "";
                bool isInt = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i);
                switch (name)
                {
                    case "RL" when double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d):
                        Power = d; return "";
                    case "PM" when isInt: PulseMode = i; return "";
                    case "BURST" when isInt: Burst = i; return "";
                    case "RRAMPSET" when isInt: RepRate = i; return "";
                    default: return "ERROR\r\n";
                }
            }
        }
    }
}
