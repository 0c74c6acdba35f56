// Fake NL202 laser (stand-in for the device) on a pseudo-terminal: "/?EXE/<Command>[/<arg>]" lines change its state
// without an answer, "/?RDVAR/<Var>" lines are answered at once in one short line (at most 31 bytes), a fixed prefix
// before the value and CRLF after it. While running on internal sync without bursts it fires at its repetition rate;
// a burst trigger fires the burst length.
using System;
using System.Diagnostics;
using System.Globalization;

namespace Devices
{
    public sealed class NL202Fake : SerialLineFake
    {
        private readonly Stopwatch _firing = new Stopwatch();
        private long _shots;

        public NL202Fake() : base('\n') { }

        public string State { get; private set; } = "Idle";
        public int FaultCode { get; private set; }
        public string FaultMsg { get; private set; } = "";
        public int PumpLevel { get; private set; } = 50;
        public string Wavelength { get; private set; } = "1064";
        public string EnergyLevel { get; private set; } = "OFF";
        public double TTec1 { get; private set; } = 30.5;
        public string BurstMode { get; private set; } = "OFF";
        public int BurstLength { get; private set; } = 1;
        public int QSWAdjDelay { get; private set; } = 100;
        public string SyncMode { get; private set; } = "Internal";
        public double SH1Temp { get; private set; } = 150;
        public double AttenTrans { get; private set; } = 1;
        public int RepetitionRate { get; private set; } = 1000;

        public long Shots
        {
            get { lock (this) return _shots + (long)(_firing.Elapsed.TotalSeconds * RepetitionRate); }
        }

        /// <summary>A fault of the laser: it stops and reports Error until ResetFAULT.</summary>
        public void Fault(int code, string message)
        {
            lock (this)
            {
                Fire(false);
                State = "Error";
                FaultCode = code;
                FaultMsg = message;
            }
        }

        /// <summary>Starts or stops the internal firing, keeping the shots fired so far.</summary>
        private void Fire(bool on)
        {
            _shots += (long)(_firing.Elapsed.TotalSeconds * RepetitionRate);
            _firing.Reset();
            if (on && State == "Running" && SyncMode == "Internal" && BurstMode == "OFF") _firing.Start();
        }

        protected override string Answer(string line)
        {
            string[] part = line.Split('/');
            if (part.Length < 3 || part[0] != "" || part[1] != "?EXE" && part[1] != "?RDVAR") return null;
            if (part[1] == "?RDVAR") return Read(part[2]);
            string arg = part.Length > 3 ? part[3] : "";
            Fire(false);
            switch (part[2])
            {
                case "Run": if (State == "Idle") State = "Running"; break;
                case "Stop": if (State == "Running") State = "Idle"; break;
                case "ResetFAULT": FaultCode = 0; FaultMsg = ""; if (State == "Error") State = "Idle"; break;
                case "SetOutLev": EnergyLevel = arg; break;
                case "SetPumpLevel": PumpLevel = int.Parse(arg); break;
                case "SetWavelength": Wavelength = arg.Replace("nm", ""); break;
                case "SetBurstMode": BurstMode = arg; break;
                case "SetBurstLength": BurstLength = int.Parse(arg); break;
                case "TriggerBurst": if (State == "Running" && BurstMode == "ON") _shots += BurstLength; break;
                case "SetAdjDelay": QSWAdjDelay = int.Parse(arg); break;
                case "SetTTec1": TTec1 = int.Parse(arg); break;
                case "SetSyncMode": SyncMode = arg; break;
                case "SetSH1Temp": SH1Temp = int.Parse(arg); break;
                case "SetAttnTrans": AttenTrans = double.Parse(arg, CultureInfo.InvariantCulture); break;
                case "SetRepetitionRate": RepetitionRate = int.Parse(arg); break;
            }
            Fire(true);
            return null;
        }

        private string Read(string name)
        {
            string Number(object value) => "= " + Convert.ToString(value, CultureInfo.InvariantCulture) + "\r\n";
            string Word(string value) => "=> " + value + "\r\n";
            switch (name)
            {
                case "State": return "ST: " + State + ";\r\n";
                case "FaultCode": return Number(FaultCode);
                case "FaultMsg": return Number(FaultMsg.Length > 27 ? FaultMsg.Substring(0, 27) : FaultMsg);
                case "PumpLevel": return Number(PumpLevel);
                case "Wavelength": return "= " + Wavelength + "nm\r\n";
                case "EnergyLevel": return Word(EnergyLevel);
                case "Temperature_TTec1": return Number(TTec1);
                case "BurstMode": return Word(BurstMode);
                case "QSWAdjDelay": return Number(QSWAdjDelay);
                case "BurstLength": return Number(BurstLength);
                case "SyncMode": return Word(SyncMode);
                case "SH1Temp": return Number(SH1Temp);
                case "AttenTrans": return Number(AttenTrans);
                case "RepetitionRate": return Number(RepetitionRate);
                case "TotalOpticalShots": return Number(Shots);
            }
            return null;
        }
    }
}
