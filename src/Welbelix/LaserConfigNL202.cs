/*
 * Plain bag of NL202 laser parameters, all stored as double. GetDeviceConfig returns an instance
 * filled with preset values, while a default-constructed instance leaves every field at 0.
 */
using Aurora.Api;
using PropertyTools.DataAnnotations;

namespace TalnoTec.Welbelix
{
    public class LaserConfigNL202
    {
        /// <summary>
        /// Only PUMP_LEVEL carries Category and SortIndex attributes.
        /// </summary>
        [Category("Laser Parameter")]
        [SortIndex(1)]
        public double PUMP_LEVEL { get; set; }

        public double BURST_COUNT { get; set; }

        public double BURST_MODE { get; set; }

        public double REPETITION_RATE { get; set; }

        public double ENERGY_LEVEL { get; set; }

        public double WAVE_LENGTH { get; set; }

        public double ATTEN { get; set; }

        public double SYNC_MODE { get; set; }

        /// <summary>
        /// Called by LaserConfig.GetDeviceConfig for the NL202 type; REPETITION_RATE is the only
        /// fractional preset, at 0.4.
        /// </summary>
        public static LaserConfigNL202 GetDeviceConfig()
        {
            var nl202 = new LaserConfigNL202();

            nl202.PUMP_LEVEL = 1;
            nl202.BURST_COUNT = 1;
            nl202.BURST_MODE = 1;
            nl202.REPETITION_RATE = 0.4;
            nl202.ENERGY_LEVEL = 1;
            nl202.WAVE_LENGTH = 10;
            nl202.ATTEN = 2;
            nl202.SYNC_MODE = 2;


            return nl202;
        }
    }
}
