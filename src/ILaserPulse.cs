namespace TalnoTec
{
    /// <summary>
    /// Pulse generation parameters.
    /// Waveform index, PRF [Hz], burst length, duty factor as permille (0..1000).
    /// </summary>
    public interface ILaserPulse
    {
        bool SetPulseWaveform(ushort index);     // NL1000 has only 1 waveform (index 0)
        (ushort selectedWaveform, uint totalWaveforms) GetPulseWaveform();

        bool SetPulseRate(uint prf);             // Hz
        uint GetPulseRate();

        bool SetPulseBurstLength(uint pulses);   // Burst length (0/1 typically means single pulse)
        uint GetPulseBurstLength();

        /// <summary>
        /// Permille: 500 means a 50 % duty factor and 1000 means 100 %.
        /// </summary>
        bool SetPumpDutyFactor(ushort permille); // 0..1000; 0 often means "off/system default" per UI
        ushort GetPumpDutyFactor();

        bool SetAllPulseGenParams(PulseGenParams p);
        PulseGenParams GetAllPulseGenParams();
        bool RestartPulseGenerator();
    }

    /// <summary>
    /// Holds all four pulse settings for a single call. Units match the single setters: PulseRate
    /// in Hz and DutyPermille in 0..1000.
    /// </summary>
    public struct PulseGenParams
    {
        public ushort Waveform;
        public uint PulseRate;
        public uint BurstLength;
        public ushort DutyPermille;
    }
}
