// Stand-in for a picosecond laser's serial command line (ASCII lines, CR LF): "?CMD" queries answer the value kept
// here, "CMD=value" sets it, START / STOP switch the laser state (-1 boot, 0 ready, 1 on, 2 fault) and FACK=1 clears
// a fault. Kept: STATE, shutter S, AOM level RL, transmission TATT, pulse mode PM, key switch K and the hour counters.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Devices
{
    public sealed class HyperRapidFake : SerialLineFake
    {
        private static readonly string[] Settable = { "S", "RL", "TATT", "PM" };

        public HyperRapidFake() : base('\r', "\r\n") { }

        /// <summary>The kept values by command name.</summary>
        public Dictionary<string, double> Values { get; } = new Dictionary<string, double>
        {
            ["STATE"] = 0, ["S"] = 0, ["RL"] = 0, ["TATT"] = 100, ["PM"] = 0, ["K"] = 1,
            ["HH"] = 1234.5, ["MOH"] = 2345.5, ["SH"] = 345.5, ["D1H"] = 101, ["D2H"] = 102, ["D3H"] = 103,
        };

        protected override string Answer(string line)
        {
            line = line.Trim();
            if (line.StartsWith("?"))
                return Values.TryGetValue(line.Substring(1), out double v) ? v.ToString(CultureInfo.InvariantCulture) : "Unknown command";
            switch (line)
            {
                case "START":
                    if (Values["STATE"] != 0 || Values["K"] != 1) return "Not ready";
                    Values["STATE"] = 1;
                    return "OK";
                case "STOP":
                    if (Values["STATE"] == 1) Values["STATE"] = 0;
                    return "OK";
                case "FACK=1":
                    if (Values["STATE"] == 2) Values["STATE"] = 0;
                    return "OK";
            }
            string[] set = line.Split('=');
            if (set.Length == 2 && Array.IndexOf(Settable, set[0]) >= 0
                && double.TryParse(set[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                Values[set[0]] = value;
                return "OK";
            }
            return "Unknown command";
        }
    }
}
