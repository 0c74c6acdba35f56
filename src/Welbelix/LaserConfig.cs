/*
 * Holds the settings for one laser device: a simulation flag, a hidden device type, the serial
 * connection and an NL202 parameter block that the property grid shows only when IsNL202 is true.
 * The constructor fills generic defaults. GetDeviceConfig(type) builds a config for a given type
 * and, for NL202 only, turns on the NL202 block and loads its preset values.
 */
using Aurora.Api.Devices;
using Aurora.Api;
using System.ComponentModel;
using System;

namespace TalnoTec.Welbelix
{
    public class LaserConfig : IDeviceConfig
    {
        [PropertyTools.DataAnnotations.DisplayName("Simulation Mode (this device)")]
        [PropertyTools.DataAnnotations.Category("Common")]
        [PropertyTools.DataAnnotations.SortIndex(0)]
        public bool IsSimul { get; set; }

        /// <summary>
        /// Hidden and read-only in the grid; the constructor leaves it UNKNOWN and only
        /// GetDeviceConfig sets a real type.
        /// </summary>
        [PropertyTools.DataAnnotations.DisplayName("Device Type")]
        [PropertyTools.DataAnnotations.ReadOnly(true)]
        [PropertyTools.DataAnnotations.Browsable(false)]
        public eLaserDeviceType LaserType { get; set; }

        [PropertyTools.DataAnnotations.DisplayName("Serial Connection")]
        [PropertyTools.DataAnnotations.Category("Serial Connection")]
        [PropertyTools.DataAnnotations.SortIndex(1)]
        public IConnConfig ConnConfig { get; set; }

        /// <summary>
        /// Hidden from the grid, so users cannot toggle it; its value drives the VisibleBy rule on
        /// NL202Config below.
        /// </summary>
        [PropertyTools.DataAnnotations.DisplayName("Is NL202 Device")]
        [PropertyTools.DataAnnotations.Category("Laser Parameters")]
        [PropertyTools.DataAnnotations.SortIndex(2)]
        [PropertyTools.DataAnnotations.Browsable(false)]
        public bool IsNL202 { get; set; }

        [PropertyTools.DataAnnotations.DisplayName("NL202 Configs")]
        [PropertyTools.DataAnnotations.VisibleBy("IsNL202")]
        public LaserConfigNL202 NL202Config { get; set; }

        public LaserConfig()
        {
            IsSimul = false;
            LaserType = eLaserDeviceType.UNKNOWN;
            // Default link: port 11, 115200 baud, 8 data bits, no parity, one stop bit, read
            // timeout 1000, with DTR and RTS enabled.
            ConnConfig = new Aurora.Api.Devices.SerialConnConfig
            {
                PortNum = 11,
                BaudRate = 115200,
                Parity = System.IO.Ports.Parity.None,
                StopBits = System.IO.Ports.StopBits.One,
                DataBits = 8,
                ReadTimeout = 1000,
                DtrEnable = true,
                RtsEnable = true
            };

            IsNL202 = false;
            NL202Config = new LaserConfigNL202();
        }

        public static LaserConfig GetDeviceConfig(eLaserDeviceType type)
        {
            var config = new LaserConfig();
            config.IsSimul = false;
            config.LaserType = type;
            // Replaces the constructor's serial object with a new one holding identical values.
            config.ConnConfig = new SerialConnConfig
            {
                PortNum = 11,
                BaudRate = 115200,
                Parity = System.IO.Ports.Parity.None,
                StopBits = System.IO.Ports.StopBits.One,
                DataBits = 8,
                ReadTimeout = 1000,
                DtrEnable = true,
                RtsEnable = true
            };

            // For any other type, IsNL202 stays false and NL202Config keeps the all-zero instance
            // created by the constructor.
            if (type == eLaserDeviceType.NL202)
            {
                config.IsNL202 = true;
                config.NL202Config = LaserConfigNL202.GetDeviceConfig();
            }

            return config;
        }
    }
}
