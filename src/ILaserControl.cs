namespace TalnoTec
{
    /// <summary>
    /// Control parameters. Set LaserEnable=true to fire, CWPulse=false for pulsed mode.
    /// </summary>
    public interface ILaserControl
    {
        bool SetInterfaceMode(byte mode);           // Interface mode control (1=IPG mode, 2=EoT mode, 3=no interlocks)
        byte GetInterfaceMode();                    // Interface mode readout (Idle=0,IPG=1,EoT=2,NoInterlocks=3)
        /// <summary>
        /// All three signals are sent together, so changing one needs the current values of the
        /// others, e.g. from GetControlSignal.
        /// </summary>
        bool SetControlSignal(bool laserEnable, bool pilotEnable, bool cwPulse);
        (bool laserEnable, bool pilotEnable, bool cwPulse) GetControlSignal();
        bool SetAnalogueSetPoint(ushort channel, ushort value);
        (ushort channel, ushort value) GetAnalogueSignal(ushort channel);
    }
}
