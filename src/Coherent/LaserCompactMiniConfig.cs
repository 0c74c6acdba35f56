/*
 * Holds one laser's settings: the serial link, the simulation flag, the stored serial number, the
 * power-calibration sweep and model parameters, and a power table keyed by percent.
 * GetDefaultConfig fills in serial defaults (port 5, 115200 baud, 8 data bits, no parity, one stop
 * bit, 400 ms read timeout). It also fills the power table with one zero entry for each 0.1 %
 * step.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.Devices;
using System.Collections.Generic;
using System.IO.Ports;

namespace TalnoTec.Coherent
{
    public class LaserCompactMiniConfig : IDeviceConfig
    {
        public IConnConfig ConnConfig { get; set; }

        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.DisplayName("Simulation Mode (this device)")]
        public bool IsSimul { get; set; } = false;
        
        /// <summary>
        /// Logged by LaserCompact when activation saves the config; it is empty by default.
        /// </summary>
        public string SerialNumber { get; set; } = string.Empty;
        /// <summary>
        /// Laser Power Calibration
        /// </summary>
        [System.ComponentModel.Category("Laser Power Calibration")]
        public int StartDelay { get; set; } = 1000;

        /// <summary>
        /// millisecond
        /// </summary>
        public int MeasureDelay { get; set; } = 100;

        /// <summary>
        /// percentage
        /// </summary>
        public double StartPower { get; set; } = 0;

        /// <summary>
        /// The defaults span 0 to 100 in 0.1 steps, which is 1001 values, the same count as the
        /// PowerValue table.
        /// </summary>
        public double EndPower { get; set; } = 100;

        public double StepPerc { get; set; } = 0.1;

        /// <summary>
        /// 0: Linear Model, 1: Gausian Model, 2: Quadratic
        /// </summary>
        public int ModelType { get; set; } = 1;

        /// <summary>
        /// V2Perc(percent, watt) --> Perc = a0*exp(-0.5*((percent-b0)/a1)^2) --> a0, b0
        /// </summary>
        public double ModelParamA0 { get; set; } = 1; // 100%
        public double ModelParamB0 { get; set; } = 1; // 100%
        public double ModelParamA1 { get; set; } = 1;
        public double ModelParamB1 { get; set; } = 1;

        /// <summary>
        /// Hidden from the property grid; its keys are percent values written with one decimal.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Dictionary<string, double> PowerValue { get; set; } = new Dictionary<string, double>(1001);

        public LaserCompactMiniConfig()
        {
            IsSimul = false;
            ConnConfig = new SerialConnConfig();
        }

        public static LaserCompactMiniConfig GetDefaultConfig()
        {
            var cfg = new LaserCompactMiniConfig();

            cfg.IsSimul = false;

            cfg.SerialNumber = string.Empty;

            // conn default
            cfg.ConnConfig = new SerialConnConfig
            {
                PortNum = 5,
                BaudRate = 115200,
                Parity = Parity.None,
                StopBits = StopBits.One,
                DataBits = 8,
                ReadTimeout = 400
            };


            // A fresh config's table is empty, so here it is always filled.
            if (cfg.PowerValue == null || cfg.PowerValue.Count == 0)
            {
                for (var i = 0; i < 1001; i++)
                {
                    // i = 37 gives the key "3.7" and i = 1000 gives "100.0", each with the value
                    // 0.0.
                    cfg.PowerValue.Add((i * 0.1).ToString("F1"), 0.0);
                }
            }

            return cfg;
        }
    }
}
