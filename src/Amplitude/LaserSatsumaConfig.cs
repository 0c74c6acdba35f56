/*
 * Holds the laser device's settings: a Modbus TCP connection to the local loopback address on port
 * 502 with slave 1, a retry limit of 5 and a 100 ms scan interval.
 */
using Aurora.Api;
using Aurora.Api.Devices;

namespace TalnoTec.Amplitude
{
    public class LaserSatsumaConfig : IDeviceConfig
    {
        public IConnConfig ConnConfig { get; set; }

        /// <summary>
        /// The number of failed scans in a row that the display allows before it sets its comm
        /// error.
        /// </summary>
        public int RetryCount { get; set; } = 5;
        public int ScanIntervalMS { get; set; } = 100;

        public LaserSatsumaConfig()
        {
            ConnConfig = new ModbusTcpIpConnConfig();
            ((ModbusTcpIpConnConfig)ConnConfig).Address.IpAddress = "127.0.0.1";
            ((ModbusTcpIpConnConfig)ConnConfig).Address.PortNumber = 502;
            ((ModbusTcpIpConnConfig)ConnConfig).Slave = 1;
        }

        public static LaserSatsumaConfig GetDefaultConfig()
        {
            return new LaserSatsumaConfig();
        }
    }
}
