// Stand-in for a compact diode laser on its serial line (ASCII commands and replies, each ended by CR): serial number,
// internal set power in 0.1 %, power / VT100 / control-source switches, and the status, mode and error registers
// (hexadecimal with an 'h' marker), the temperature in degrees C and the error reset, all from the state kept here.
using System;

namespace Devices
{
    public sealed class CompactFake : SerialLineFake
    {
        public CompactFake(string serialNumber) : base('\r', "\r") { SerialNumber = serialNumber; }

        public string SerialNumber { get; set; }
        /// <summary>Set power in 0.1 % (0..1000).</summary>
        public int SetPower { get; private set; }
        public bool PowerOn { get; private set; }
        public bool Vt100On { get; private set; } = true;
        public bool ControlExternal { get; private set; }
        public bool CurrentExternal { get; private set; }
        /// <summary>Error register bits (0 Peltier over temp ... 9 USB broken); cleared by Str.</summary>
        public int Errors { get; set; }
        public bool FatalError { get; set; }
        public int Temperature { get; set; } = 25;
        /// <summary>The laser answers nothing while set (e.g. its cable is pulled).</summary>
        public bool Silent { get; set; }

        private int ModeRegister => (CurrentExternal ? 2 : 0) | (ControlExternal ? 4 : 0) | (Vt100On ? 16 : 0);

        private int StatusRegister
        {
            get
            {
                bool emission = PowerOn && SetPower > 0;
                return (PowerOn ? 1 : 0) | (emission ? 2 | 16 : 0) | (Errors != 0 ? 4 : 0) | (FatalError ? 8 : 0);
            }
        }

        private static string Hex(int register) => register.ToString("X4") + "h";

        protected override string Answer(string line)
        {
            if (Silent) return null;
            switch (line)
            {
                case "Rdn": return SerialNumber;
                case "Rdk": return SetPower.ToString();
                case "Rdm": return Hex(ModeRegister);
                case "Rde": return Hex(Errors);
                case "Rdx": return Hex(StatusRegister);
                case "Rdh": return Temperature.ToString();
                case "Str": Errors = 0; FatalError = false; return "OK";
                case "Stp0": case "Stp1": PowerOn = line.EndsWith("1"); return "OK";
                case "Wrv0": case "Wrv1": Vt100On = line.EndsWith("1"); return "OK";
                case "Wrml0": case "Wrml1": ControlExternal = line.EndsWith("1"); return "OK";
                case "Wrmc0": case "Wrmc1": CurrentExternal = line.EndsWith("1"); return "OK";
            }
            if (line.StartsWith("Sti") && int.TryParse(line.Substring(3), out int value) && value >= 0 && value <= 1000)
            {
                SetPower = value;
                return "OK";
            }
            return "Unknown command";
        }
    }
}
