/*
 * Declares the TruPulse start parameters added to LaserConfig. PropertyTools shows each one under
 * one category, with a label giving its allowed range; the class itself enforces none of these
 * ranges.
 */
using PropertyTools.DataAnnotations;

namespace TalnoTec.Trupulse
{
    public class TruPulseConfig : LaserConfig
    {

        [DisplayName("Wave Form (0~63)")]
        [Category("Default : Program Start Setting Param")]
        public uint WaveForm { get; set; } = 0;

        [DisplayName("Simmer (0~100)")]
        [Category("Default : Program Start Setting Param")]
        public uint Simmer { get; set; } = 50;

        /// <summary>
        /// The label marks 0 as continuous-wave output instead of a burst length.
        /// </summary>
        [DisplayName("Burst Length (0~1,000,000) 0 = CW")]
        [Category("Default : Program Start Setting Param")]
        public uint BurstLength { get; set; } = 0;

        [DisplayName("Pulse Rate (0~500,000) hz")]
        [Category("Default : Program Start Setting Param")]
        public uint PulseRate { get; set; } = 2000;

        [DisplayName("Pump Duty Factor (0~1,000)")]
        [Category("Default : Program Start Setting Param")]
        public uint PumpDutyFactor { get; set; } = 0;
    }
}
