// Fake IPG YLP-N fiber laser (stand-in for the device) on a pseudo-terminal: "$code;[value]\r" lines; a query is
// answered "code;value\r", a setting is taken silently. It keeps emission (enable and on), guide laser, power (%),
// pulse repetition rate and its range, temperature and its status word: bits 0-5 alarms, 6 emission ready, 7 warning.
using System.Globalization;

namespace Devices
{
    public sealed class YlpnFake : SerialLineFake
    {
        private const int AlarmBits = 0x3F, ReadyBit = 1 << 6;

        public YlpnFake() : base('\r') { }

        public int Status { get; private set; } = ReadyBit;
        public bool EmissionEnabled { get; private set; }
        public bool Emission { get; private set; }
        public bool GuideLaser { get; private set; }
        public double Power { get; private set; }
        public double RepetitionRate { get; private set; } = 50;
        public double Temperature { get; private set; } = 24.5;
        public double MinRepetitionRate { get; } = 20.5;
        public double MaxRepetitionRate { get; } = 80;

        /// <summary>A cut line: the laser hears nothing and answers nothing.</summary>
        public bool Silent { get; set; }

        /// <summary>Raises a status bit; an alarm (bits 0-5) stops emission and clears emission ready.</summary>
        public void Raise(int bit)
        {
            lock (this)
            {
                Status |= 1 << bit;
                if ((Status & AlarmBits) == 0) return;
                Status &= ~ReadyBit;
                EmissionEnabled = Emission = false;
            }
        }

        protected override string Answer(string line)
        {
            string[] part = line.TrimStart('$').Split(';');
            if (Silent || !line.StartsWith("$") || !int.TryParse(part[0], out int code)) return null;
            string arg = part.Length > 1 ? part[1] : "";
            bool ready = (Status & ReadyBit) != 0;
            switch (code)
            {
                case 4: return Reply(code, Status);
                case 5: return Reply(code, Temperature);
                case 18: return Reply(code, string.Format(CultureInfo.InvariantCulture, "{0};{1}", MinRepetitionRate, MaxRepetitionRate));
                case 29: return Reply(code, RepetitionRate);
                case 34: return Reply(code, Power);
                case 28: RepetitionRate = double.Parse(arg, CultureInfo.InvariantCulture); break;
                case 30: Emission = ready; break;
                case 31: Emission = false; break;
                case 32: Power = double.Parse(arg, CultureInfo.InvariantCulture); break;
                case 40: GuideLaser = true; break;
                case 41: GuideLaser = false; break;
                case 42: EmissionEnabled = ready; break;
                case 43: EmissionEnabled = false; break;
                case 50: Status = Status & ~AlarmBits | ReadyBit; break;
            }
            return null;
        }

        private static string Reply(int code, object value) => code + ";" + string.Format(CultureInfo.InvariantCulture, "{0}", value) + "\r";
    }
}
