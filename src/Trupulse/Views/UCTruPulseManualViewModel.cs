/*
 * Backs a manual control panel for a TruPulse laser core. Each property setter sends a new value
 * or on/off state to the core and logs the result, or logs the exception text. The commands read
 * values from the core and log them, and all output is appended to LogText as time-stamped lines.
 * The core reference is taken through the device manager and replaced whenever the laser raises
 * updateCore. Every setter and command reads that reference at the moment it runs.
 */
using System;
using Aurora;
using Aurora.Api;
using Aurora.View;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

namespace TalnoTec.Trupulse.Views
{
    public class UCTruPulseManualViewModel : NotifyPropertyChangedBase
    {
        #region Delegate

        /// <summary>
        /// One getter signature per return type, so a core read method can be passed as a method
        /// group to the matching fnGetParameter helper, which logs it under the method's own name.
        /// </summary>
        public delegate byte GetParamByte();
        public delegate uint GetParamInt();
        public delegate ushort GetParamShort();
        public delegate double GetParamDouble();
        public delegate string GetParamString();

        #endregion

        #region Field
        private Laser _laser;
        /// <summary>
        /// Null when the current core is not a TruPulse; the updateCore handler set up in the
        /// constructor reassigns it.
        /// </summary>
        private TruPulse _laserCore;

        private readonly DispatcherTimer _monitorTimer;

        /// <summary>
        /// Grows by one line per log call until CMD_LogClear sets it to an empty string.
        /// </summary>
        private string _logText;

        private int _Mode;
        private int _WaveForm;
        private bool _CwPulse;
        private bool _LaserDisable;
        private bool _LaserEnable;
        private bool _PilotLaser;

        private int _ActiveCurrent;
        private int _SimmerCurrent;

        private int _PulseRate;
        private int _PulseBurstLength;
        private int _PumpDutyFactor;

        #endregion

        #region Command
        public ICommand CMD_RestartPulseGenerator { get; }
        public ICommand CMD_LogClear { get; }
        public ICommand CMD_GetStatusLines { get; }
        public ICommand CMD_GetInterfaceMode { get; }
        public ICommand CMD_GetBurstLength { get; }
        public ICommand CMD_GetPumpDutyFactor { get; }
        public ICommand CMD_GetAnalogSig { get; }
        public ICommand CMD_GetTemperatures { get; }
        public ICommand CMD_GetCurrents { get; }
        public ICommand CMD_GetOperatingHours { get; }
        public ICommand CMD_GetFirmware { get; }
        public ICommand CMD_GetExternalTriggerRate { get; }
        #endregion

        #region Process
        /// <summary>
        /// The log helper appends "[HH:mm:ss] message" plus CR LF through this setter, so each
        /// entry replaces the whole text, for example a line ending in "] LaserOn".
        /// </summary>
        public string LogText
        {
            get => _logText;
            set => SetProperty(ref _logText, value);
        }

        public int Mode
        {
            get => _Mode;
            set
            {
                // As in every setter below, the device call runs only when SetProperty returns
                // true, and exceptions from the call are logged, not rethrown.
                if (SetProperty(ref _Mode, value))
                {
                    try
                    {
                        // The byte cast keeps the low 8 bits, so 256 is sent as 0; the mode is
                        // then read back from the core for the log.
                        _laserCore.SetInterfaceMode((byte)_Mode);
                        Log($"interfaceMode: {_laserCore.GetInterfaceMode()}");
                    }
                    catch (Exception ex)
                    {
                        Log($"InterfaceMode error: {ex.Message}");
                    }
                }
            }
        }

        public int WaveForm
        {
            get => _WaveForm;
            set
            {
                if (SetProperty(ref _WaveForm, value))
                {
                    try
                    {
                        // The same byte cast and read-back as Mode, using the waveform calls.
                        _laserCore.SetPulseWaveform((byte)_WaveForm);
                        Log($"waveForm: {_laserCore.GetPulseWaveform()}");
                    }
                    catch (Exception ex)
                    {
                        Log($"waveForm error: {ex.Message}");
                    }
                }
            }
        }

        public bool CwPulse
        {
            get => _CwPulse;
            set
            {
                if (SetProperty(ref _CwPulse, value))
                {
                    try
                    {
                        // true turns CW pulse on and false turns it off; each branch logs only
                        // after its call returns.
                        if (_CwPulse) { _laserCore.CwPulseOn(); Log("CwPulseOn"); }
                        else { _laserCore.CwPulseOff(); Log("CwPulseOff"); }
                    }
                    catch (Exception ex)
                    {
                        Log($"CwPulse error: {ex.Message}");
                    }
                }
            }
        }

        public bool LaserDisable
        {
            get => _LaserDisable;
            set
            {
                if (SetProperty(ref _LaserDisable, value))
                {
                    try
                    {
                        // The flag goes straight to LaserDisableFunc instead of choosing between
                        // two calls as the other switches do.
                        _laserCore.LaserDisableFunc(_LaserDisable);
                        
                        Log($"Laser Disable {_LaserDisable}");
                    }
                    catch (Exception ex) { 
                        Log($"Laser error: {ex.Message}"); 
                    }
                }
            }
        }
        public bool LaserEnable
        {
            get => _LaserEnable;
            set
            {
                if (SetProperty(ref _LaserEnable, value))
                {
                    try
                    {
                        // true calls LaserOn and false calls LaserOff; PilotLaser follows the same
                        // pattern with the pilot calls.
                        if (_LaserEnable) { _laserCore.LaserOn(); Log("LaserOn"); }
                        else { _laserCore.LaserOff(); Log("LaserOff"); }
                    }
                    catch (Exception ex) { Log($"Laser error: {ex.Message}"); }
                }
            }
        }

        public bool PilotLaser
        {
            get => _PilotLaser;
            set
            {
                if (SetProperty(ref _PilotLaser, value))
                {
                    try
                    {
                        if (_PilotLaser) { _laserCore.PilotLaserOn(); Log("PilotOn"); }
                        else { _laserCore.PilotLaserOff(); Log("PilotOff"); }
                    }
                    catch (Exception ex) { Log($"Pilot error: {ex.Message}"); }
                }
            }
        }

        public int ActiveCurrent
        {
            get => _ActiveCurrent;
            set
            {
                if (SetProperty(ref _ActiveCurrent, value))
                {
                    try
                    {
                        // Active current is set-point channel 0 and simmer current is channel 1;
                        // the ushort cast turns -1 into 65535.
                        _laserCore.SetAnalogueSetPoint(0, (ushort)_ActiveCurrent);
                        // After the set, every current the core reports is logged with one
                        // decimal, so 2.46 shows as 2.5 A.
                        var currents = _laserCore.GetLaserCurrents();
                        foreach (var kv in currents)
                            Log($"{kv.Key}: {kv.Value:F1} A");
                    }
                    catch (Exception ex) { Log($"Apply currents error: {ex.Message}"); }
                }
            }
        }

        public int SimmerCurrent
        {
            get => _SimmerCurrent;
            set
            {
                if (SetProperty(ref _SimmerCurrent, value))
                {
                    try
                    {
                        _laserCore.SetAnalogueSetPoint(1, (ushort)_SimmerCurrent);
                        // Logs the requested value, not a read-back.
                        Log($"Applied: Simmer={_SimmerCurrent} mA");
                    }
                    catch (Exception ex) { Log($"Apply currents error: {ex.Message}"); }
                }
            }
        }
        public int PulseRate
        {
            get => _PulseRate;
            set
            {
                if (SetProperty(ref _PulseRate, value))
                {
                    try
                    {
                        // The rate and burst length are sent as 32-bit values; the duty factor
                        // is narrowed to ushort before sending.
                        _laserCore.SetPulseRate((uint)_PulseRate);
                        Log($"Applied: PulseRate={_PulseRate} ");
                    }
                    catch (Exception ex) { Log($"Apply PulseRate error: {ex.Message}"); }
                }
            }
        }
        public int PulseBurstLength
        {
            get => _PulseBurstLength;
            set
            {
                if (SetProperty(ref _PulseBurstLength, value))
                {
                    try
                    {
                        // The uint cast turns a negative value such as -1 into 4294967295.
                        _laserCore.SetPulseBurstLength((uint)_PulseBurstLength);
                        Log($"Applied: _PulseBurstLength={_PulseBurstLength} ");
                    }
                    catch (Exception ex) { Log($"Apply _PulseBurstLength error: {ex.Message}"); }
                }
            }
        }

        public int PumpDutyFactor
        {
            get => _PumpDutyFactor;
            set
            {
                if (SetProperty(ref _PumpDutyFactor, value))
                {
                    try
                    {
                        // Values above 65535 wrap: 65536 is sent as 0.
                        _laserCore.SetPumpDutyFactor((ushort)_PumpDutyFactor);
                        Log($"Applied: PumpDutyFactor={_PumpDutyFactor} ");
                    }
                    catch (Exception ex) { Log($"Apply PumpDutyFactor error: {ex.Message}"); }
                }
            }
        }
        #endregion

        #region Method

        public UCTruPulseManualViewModel(Aurora.IAuroraEnvironment env, string deviceId)
        {
            // 레이저 인스턴스 획득
            _laser = env.DeviceManager[deviceId] as Laser;
            // The "as" cast leaves _laserCore null when the core is not a TruPulse. A read command
            // cannot run in that state; any other command throws inside its try and is logged as
            // an error.
            _laserCore = _laser.getCore() as TruPulse;

            // 코어가 교체(연결) 될 때마다 변수를 다시 할당
            _laser.updateCore += (s, e) => { _laserCore = _laser.getCore() as TruPulse; };

            // Each wrapper forwards a typed getter to its helper. The getter is built from
            // _laserCore only when the command executes, so it uses the core that is current at
            // that moment.
            Action<GetParamByte> fnGetParamByte = delegate (GetParamByte getFunc) { fnGetParameterB(getFunc); };
            Action<GetParamInt> fnGetParamInt = delegate (GetParamInt getFunc) { fnGetParameterI(getFunc); };
            Action<GetParamShort> fnGetParamShort = delegate (GetParamShort getFunc) { fnGetParameterShort(getFunc); };
            Action<GetParamDouble> fnGetParamDouble = delegate (GetParamDouble getFunc) { fnGetParameterD(getFunc); };
            Action<GetParamString> fnGetParamString = delegate (GetParamString getFunc) { fnGetParameterS(getFunc); };
            // Can-execute check for the commands that build a delegate from a core method, which
            // needs a core that is not null; the other commands catch failures in their own
            // handlers.
            Func<object, bool> hasCore = obj => _laserCore != null;

            // 커맨드 바인딩
            CMD_RestartPulseGenerator = new DelegateCommand(OnResetPulseGenerator);
            // Clears the whole log.
            CMD_LogClear = new DelegateCommand(obj => LogText = "");
            CMD_GetStatusLines = new DelegateCommand(OnGetStatusLines);
            CMD_GetBurstLength = new DelegateCommand(obj => fnGetParamInt(_laserCore.GetPulseBurstLength), hasCore);
            CMD_GetPumpDutyFactor = new DelegateCommand(obj => fnGetParamShort(_laserCore.GetPumpDutyFactor), hasCore);
            CMD_GetAnalogSig = new DelegateCommand(OnGetAnalogSig);
            
            CMD_GetInterfaceMode = new DelegateCommand(obj => { fnGetParamByte(_laserCore.GetInterfaceMode); }, hasCore);
            CMD_GetTemperatures = new DelegateCommand(OnGetTemperatures);
            CMD_GetCurrents = new DelegateCommand(OnGetCurrents);
            CMD_GetOperatingHours = new DelegateCommand(obj => { fnGetParamDouble(_laserCore.GetOperatingHours); }, hasCore);
            CMD_GetFirmware = new DelegateCommand(obj => { fnGetParamString(_laserCore.GetFirmwareDetails); }, hasCore);
            CMD_GetExternalTriggerRate = new DelegateCommand(obj => { fnGetParamInt(_laserCore.GetExternalTriggerRateHz); }, hasCore);
        }
        private void OnGetAnalogSig(object obj)
        {
            try
            {
                // Reads analogue signal 0. A selector of 0 is labeled active and any other value
                // simmer, and the raw value is logged unscaled.
                var (selector, rawValue) = _laserCore.GetAnalogueSignal(0);
                string ampType = (selector == 0) ? "active" : "simmer";
                Log($"{ampType} Current: {rawValue} ");
            }
            catch (Exception ex) { Log($"Temp error: {ex.Message}"); }
        }
        private void OnResetPulseGenerator(object obj)
        {
            try
            {
                _laserCore.RestartPulseGenerator();
                Log($"Pulse Generator restarted");
            }
            catch (Exception ex) { Log($"RestartPG error: {ex.Message}"); }
        }
        private void OnGetStatusLines(object obj)
        {
            try
            {
                // Logs one line per alarm reason; an empty list logs nothing.
                foreach (var Status in _laserCore.AlarmReasons)
                {
                    Log($"AlarmReason={Status}");
                }
            }
            catch (Exception ex) { Log($"StatusLines error: {ex.Message}"); }
        }

        // 온도 읽기
        private void OnGetTemperatures(object obj)
        {
            try
            {
                var temps = _laserCore.GetLaserTemperatures();
                
                // A null result is logged as a failed query instead of reaching the loop below.
                if (temps == null)
                {
                    Log("Temp query failed");
                    return;
                }
                // Each temperature is shown with one decimal, so 36.74 shows as 36.7 °C.
                foreach (var kvp in temps)
                    Log($"{kvp.Key}: {kvp.Value:F1} °C");
            }
            catch (Exception ex) 
            { 
                Log($"Temp error: {ex.Message}"); 
            }
        }
        private void OnGetCurrents(object obj)
        {
            try
            {
                var currents = _laserCore.GetLaserCurrents();

                // Unlike the temperature read, a null result is skipped without any log line.
                if (currents != null)
                {
                    foreach (var kvp in currents)
                        Log($"{kvp.Key}: {kvp.Value:F1} ");
                }
            }
            catch (Exception ex)
            {
                Log($"Temp error: {ex.Message}");
            }
        }

        // 로그 헬퍼
        private void Log(string msg) => LogText += $"[{DateTime.Now:HH:mm:ss}] {msg}\r\n";


        /// <summary>
        /// Calls the getter and logs "Name: value", where Name is the delegate's method name. For a
        /// method group such as _laserCore.GetPulseBurstLength that is the core method's name, for
        /// example "GetPulseBurstLength: 10". An exception from the getter is logged under the same
        /// name.
        /// </summary>
        public void fnGetParameterI(GetParamInt getFunc)
        {
            try
            {
                uint rt = getFunc();
                Log($"{getFunc.Method.Name}: {rt}");
                
            }
            catch (Exception ex) { Log($"{getFunc.Method.Name} error: {ex.Message}"); }
        }
        /// <summary>
        /// Works like fnGetParameterI, for ushort getters such as GetPumpDutyFactor.
        /// </summary>
        public void fnGetParameterShort(GetParamShort getFunc)
        {
            try
            {
                ushort rt = getFunc();
                Log($"{getFunc.Method.Name}: {rt}");
            }
            catch (Exception ex) { Log($"{getFunc.Method.Name} error: {ex.Message}"); }
        }
        /// <summary>
        /// For double getters; the value is formatted with the current culture's default format.
        /// </summary>
        public void fnGetParameterD(GetParamDouble getFunc)
        {
            try
            {
                double rt = getFunc();
                Log($"{getFunc.Method.Name}: {rt}");
            }
            catch (Exception ex) { Log($"{getFunc.Method.Name} error: {ex.Message}"); }
        }
        /// <summary>
        /// For string getters; a null result logs the name followed by nothing.
        /// </summary>
        public void fnGetParameterS(GetParamString getFunc)
        {
            try
            {
                string rt = getFunc();
                Log($"{getFunc.Method.Name}: {rt}");
            }
            catch (Exception ex) { Log($"{getFunc.Method.Name} error: {ex.Message}"); }
        }
        /// <summary>
        /// For byte getters such as GetInterfaceMode.
        /// </summary>
        public void fnGetParameterB(GetParamByte getFunc)
        {
            try
            {
                byte rt = getFunc();
                Log($"{getFunc.Method.Name}: {rt}");
            }
            catch (Exception ex) { Log($"{getFunc.Method.Name} error: {ex.Message}"); }
        }

        #endregion
    }
}
