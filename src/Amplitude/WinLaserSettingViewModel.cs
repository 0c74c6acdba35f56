/*
 * Backs the laser settings window for one LaserSatsumaDisplay device. At construction, and on each
 * activation or deactivation event for that device, it reads the device's pulse-picker, timing,
 * trigger, gate, alignment and transmission settings into its fields and raises change
 * notifications. Numeric values are edited in the view and reach the device only when their Set
 * command runs. Five of the seven enum selections write to the device as soon as their setter is
 * called. The window calls Dispose when it closes, which ends the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.View;

namespace TalnoTec.Amplitude
{
    public class WinLaserSettingViewModel : NotifyPropertyChangedBase, IDisposable
    {
        private readonly static Logger LOG = new Logger("WinLaserSettingViewModel");
        private IAuroraEnvironment m_AuroraEnv;

        /// <summary>
        /// True only when the device exists and reports itself activated; it decides whether
        /// OnDeviceActiveChanged loads any values.
        /// </summary>
        private bool IsActivated = false;

        private readonly IDisposable m_DeviceEventSubscription;

        public LaserSatsumaDisplay LaserDevice
        {
            get
            {
                return m_LaserDevice; 
            }
        }
        /// <summary>
        /// Null for an unknown id or for a device of another type. The setters and handlers below
        /// then leave the device alone.
        /// </summary>
        private readonly LaserSatsumaDisplay m_LaserDevice = null;

        /// <summary>
        /// Edited in the view and sent with CMD_SetPulsePickerFrequency. On each activation event
        /// it is reloaded from the device, cast to short.
        /// </summary>
        public short WritePulsePickerFrequency
        {
            get => m_WritePulsePickerFrequency;
            set => this.SetProperty(ref m_WritePulsePickerFrequency, value);
        }

        public ICommand CMD_SetPulsePickerFrequency { get; }
        private short m_WritePulsePickerFrequency = 0;

        /// <summary>
        /// Held in whole percent. The device value is divided by 100 on load, so 5000 shows as 50,
        /// and 5050 also shows as 50 because integer division drops the remainder.
        /// </summary>
        public ushort WriteTransmissionPercent
        {
            get => m_WriteTransmissionPercent;
            set => this.SetProperty(ref m_WriteTransmissionPercent, value);
        }

        public ICommand CMD_SetTransmissionPercent { get; }
        private ushort m_WriteTransmissionPercent = 0;

        /// <summary>
        /// Never loaded from the device; it keeps whatever the view last entered.
        /// </summary>
        public ushort WritePulsePickerFrequencyMin
        {
            get => m_WritePulsePickerFrequencyMin;
            set => this.SetProperty(ref m_WritePulsePickerFrequencyMin, value);
        }

        public ICommand CMD_SetPulsePickerFrequencyMin { get; }
        private ushort m_WritePulsePickerFrequencyMin = 0;

        public short WriteWidth
        {
            get => m_WriteWidth;
            set => this.SetProperty(ref m_WriteWidth, value);
        }

        public ICommand CMD_SetWidth { get; }
        private short m_WriteWidth = 0;

        public short WriteDelay
        {
            get => m_WriteDelay;
            set => this.SetProperty(ref m_WriteDelay, value);
        }

        public ICommand CMD_SetDelay { get; }
        private short m_WriteDelay = 0;

        public short WriteFrequency
        {
            get => m_WriteFrequency;
            set => this.SetProperty(ref m_WriteFrequency, value);
        }

        public ICommand CMD_SetFrequency { get; }
        private short m_WriteFrequency = 0;

        /// <summary>
        /// Never loaded from the device; it keeps whatever the view last entered.
        /// </summary>
        public ushort WriteFrequencyMin
        {
            get => m_WriteFrequencyMin;
            set => this.SetProperty(ref m_WriteFrequencyMin, value);
        }

        public ICommand CMD_SetFrequencyMin { get; }
        private ushort m_WriteFrequencyMin = 0;

        public short WriteBurstMode
        {
            get => m_WriteBurstMode;
            set => this.SetProperty(ref m_WriteBurstMode, value);
        }

        public ICommand CMD_SetBurstMode { get; }
        private short m_WriteBurstMode = 0;


        public List<eLaserTrigger> PulsePickerTriggerList { get; set; }
        private eLaserTrigger m_eSelectedPulsePickerTrigger = eLaserTrigger.EXTERNAL;
        /// <summary>
        /// Writes to the device on every set, even when the value is unchanged, and raises no
        /// change notification. OnDeviceActiveChanged sets the backing field directly, so loading
        /// values does not write them back to the device.
        /// </summary>
        public eLaserTrigger SelectedPulsePickerTrigger
        {
            get => m_eSelectedPulsePickerTrigger;
            set
            {
                m_eSelectedPulsePickerTrigger = value;
                m_LaserDevice?.SetPulsePickerTrigger(value);
            }
        }

        public List<eLaserAlignment> PulsePickerAlignmentList { get; set; }
        private eLaserAlignment m_eSelectedPulsePickerAlignment = eLaserAlignment.NO;
        public eLaserAlignment SelectedPulsePickerAlignment
        {
            get => m_eSelectedPulsePickerAlignment;
            set
            {
                m_eSelectedPulsePickerAlignment = value;
                m_LaserDevice?.SetPulsePickerAlignment(value);
            }
        }


        public List<eLaserTrigger> TriggerList { get; set; }
        private eLaserTrigger m_eSelectedTrigger = eLaserTrigger.EXTERNAL;

        /// <summary>
        /// Unlike the other selections, this one writes to the device only when the value actually
        /// changes.
        /// </summary>
        public eLaserTrigger SelectedTrigger
        {
            get => m_eSelectedTrigger;
            set
            {
                if (m_eSelectedTrigger != value)
                {
                    m_eSelectedTrigger = value;
                    m_LaserDevice?.SetTrigger(value);
                }
            }
        }

        public List<eLaserGate> GateList { get; set; }
        private eLaserGate m_eSelectedGate = eLaserGate.EXTERNAL;
        public eLaserGate SelectedGate
        {
            get => m_eSelectedGate;
            set
            {
                m_eSelectedGate = value;
                m_LaserDevice?.SetGate(value);
            }
        }

        public List<eLaserAlignment> AlignmentList { get; set; }
        private eLaserAlignment m_eSelectedAlignment = eLaserAlignment.NO;
        public eLaserAlignment SelectedAlignment
        {
            get => m_eSelectedAlignment;
            set
            {
                m_eSelectedAlignment = value;
                m_LaserDevice?.SetAlignment(value);
            }
        }

        public List<eLaserTransmission> TransmissionList { get; set; }
        private eLaserTransmission m_eSelectedTransmission = eLaserTransmission.Software;
        /// <summary>
        /// Only stores the selection: nothing is sent to the device, and nothing is loaded from it.
        /// </summary>
        public eLaserTransmission SelectedTransmission
        {
            get => m_eSelectedTransmission;
            set
            {
                m_eSelectedTransmission = value;
            }
        }

        public List<eLaserPowerTransmission> PowerTransmissionList { get; set; }
        private eLaserPowerTransmission m_eSelectedPowerTransmission = eLaserPowerTransmission.LASER_POWER;
        /// <summary>
        /// Only stores the selection: nothing is sent to the device, and nothing is loaded from it.
        /// </summary>
        public eLaserPowerTransmission SelectedPowerTransmission
        {
            get => m_eSelectedPowerTransmission;
            set
            {
                m_eSelectedPowerTransmission = value;
            }
        }


        public WinLaserSettingViewModel(IAuroraEnvironment aurora,  string deviceId)
        {
            m_AuroraEnv = aurora;
            m_LaserDevice = aurora.DeviceManager[deviceId] as LaserSatsumaDisplay;

            CMD_SetPulsePickerFrequency = new DelegateCommand(SetPulsePickerFrequency);
            CMD_SetPulsePickerFrequencyMin = new DelegateCommand(SetPulsePickerFrequencyMin);
            CMD_SetTransmissionPercent = new DelegateCommand(SetTransmissionPercent);
            CMD_SetWidth = new DelegateCommand(SetWidth);
            CMD_SetDelay = new DelegateCommand(SetDelay);
            CMD_SetFrequency = new DelegateCommand(SetFrequency);
            CMD_SetFrequencyMin = new DelegateCommand(SetFrequencyMin);
            CMD_SetBurstMode = new DelegateCommand(SetBurstMode);

            Init_PulsePickerTriggerList();
            Init_PulsePickerAlignmentList();
            Init_TriggerList();
            Init_GateList();
            Init_AlignmentList();
            Init_TransmissionList();
            Init_PowerTransmissionList();

            // Events for other devices are dropped. Handling runs on the dispatcher because it
            // updates bound state. The window ends the subscription when it closes.
            m_DeviceEventSubscription = aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED")
                .Merge(aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
                .Select(msg => msg.Param as string)
                .Where(x => x == m_LaserDevice?.DeviceId)
                .ObserveOnDispatcher()
                .Subscribe(x => OnDeviceActiveChanged());

            // Loads the device state at once instead of waiting for the next activation event.
            OnDeviceActiveChanged();

            
        }

        #region Event Handlers

        /// <summary>
        /// When the device is missing or inactive, the fields keep their previous values. Each
        /// value is written to its backing field and then announced by name, bypassing the setters,
        /// so nothing is sent back to the device while loading. Boolean readings map false to
        /// EXTERNAL or NO and true to INTERNAL or YES.
        /// </summary>
        private void OnDeviceActiveChanged()
        {
            IsActivated = m_LaserDevice?.IsActivated == true;
            if (IsActivated)
            {
                m_WritePulsePickerFrequency = (short)m_LaserDevice.GetPulsePickerFrequency();
                OnPropertyChanged("WritePulsePickerFrequency");

                if (!m_LaserDevice.GetPulsePickerTrigger())
                {
                    m_eSelectedPulsePickerTrigger = eLaserTrigger.EXTERNAL;
                }
                else
                {
                    m_eSelectedPulsePickerTrigger = eLaserTrigger.INTERNAL;
                }
                OnPropertyChanged("SelectedPulsePickerTrigger");


                if (!m_LaserDevice.GetPulsePickerAlignment())
                {
                    m_eSelectedPulsePickerAlignment = eLaserAlignment.NO;
                }
                else
                {
                    m_eSelectedPulsePickerAlignment = eLaserAlignment.YES;
                }
                OnPropertyChanged("SelectedPulsePickerAlignment");

                m_WriteBurstMode = (short)m_LaserDevice.GetBurstMode();
                OnPropertyChanged("WriteBurstMode");

                m_WriteWidth = (short)m_LaserDevice.GetWidth();
                OnPropertyChanged("WriteWidth");

                m_WriteDelay = (short)m_LaserDevice.GetDelay();
                OnPropertyChanged("WriteDelay");

                m_WriteFrequency = (short)m_LaserDevice.GetFrequency();
                OnPropertyChanged("WriteFrequency");

                if (!m_LaserDevice.GetTrigger())
                {
                    m_eSelectedTrigger = eLaserTrigger.EXTERNAL;
                }
                else {
                    m_eSelectedTrigger = eLaserTrigger.INTERNAL;
                }
                OnPropertyChanged("SelectedTrigger");

                if (!m_LaserDevice.GetGate())
                {
                    m_eSelectedGate = eLaserGate.EXTERNAL;
                }
                else {
                    m_eSelectedGate = eLaserGate.INTERNAL;
                }
                OnPropertyChanged("SelectedGate");

                if (m_LaserDevice.GetAlignment())
                {
                    m_eSelectedAlignment = eLaserAlignment.YES;
                }
                else {
                    m_eSelectedAlignment = eLaserAlignment.NO;
                }
                OnPropertyChanged("SelectedAlignment");


                m_WriteTransmissionPercent = (ushort)(m_LaserDevice.GetTransmissionPercent() / 100);
                OnPropertyChanged("WriteTransmissionPercent");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Ends the activation-event subscription; the window calls this from its Closed handler.
        /// </summary>
        public void Dispose() => m_DeviceEventSubscription.Dispose();

        /// <summary>
        /// Sends the value last entered in the view; nothing is sent when there is no device.
        /// </summary>
        private void SetWidth(object obj)
        {
            m_LaserDevice?.SetWidth(WriteWidth);
        }

        private void SetDelay(object obj)
        {
            m_LaserDevice?.SetDelay(WriteDelay);
        }

        private void SetFrequency(object obj)
        {
            m_LaserDevice?.SetFrequency(WriteFrequency);
        }

        private void SetPulsePickerFrequency(object obj)
        {
            m_LaserDevice?.SetPulsePickerFrequency(WritePulsePickerFrequency);
        }

        private void SetTransmissionPercent(object obj)
        {
            // Converts whole percent back to device units, so 50 becomes 5000. Inputs above 655
            // exceed the ushort range and wrap in an unchecked context; for example, 700 becomes
            // 4464.
            m_LaserDevice?.SetTransmissionPercent((ushort)(WriteTransmissionPercent * 100));
        }

        private void SetPulsePickerFrequencyMin(object obj)
        {
            m_LaserDevice?.SetPulsePickerFrequencyMin(WritePulsePickerFrequencyMin);
        }

        private void SetFrequencyMin(object obj)
        {
            m_LaserDevice?.SetPulsePickerFrequencyMin(WriteFrequencyMin);
        }

        private void SetBurstMode(object obj)
        {
            m_LaserDevice?.SetBurstMode(WriteBurstMode);
        }


        #endregion Event Handlers

        /// <summary>
        /// Each Init_ method fills its list with every value of its enum through Enum.GetValues,
        /// for the view's selection lists.
        /// </summary>
        private void Init_PulsePickerTriggerList()
        {
            PulsePickerTriggerList = Enum.GetValues(typeof(eLaserTrigger)).Cast<eLaserTrigger>().ToList();
        }

        private void Init_PulsePickerAlignmentList()
        {
            PulsePickerAlignmentList = Enum.GetValues(typeof(eLaserAlignment)).Cast<eLaserAlignment>().ToList();
        }

        private void Init_TriggerList()
        {
            TriggerList = Enum.GetValues(typeof(eLaserTrigger)).Cast<eLaserTrigger>().ToList();
        }

        private void Init_GateList()
        {
            GateList = Enum.GetValues(typeof(eLaserGate)).Cast<eLaserGate>().ToList();
        }

        private void Init_AlignmentList()
        {
            AlignmentList = Enum.GetValues(typeof(eLaserAlignment)).Cast<eLaserAlignment>().ToList();
        }


        private void Init_TransmissionList()
        {
            TransmissionList = Enum.GetValues(typeof(eLaserTransmission)).Cast<eLaserTransmission>().ToList();
        }

        private void Init_PowerTransmissionList()
        {
            PowerTransmissionList = Enum.GetValues(typeof(eLaserPowerTransmission)).Cast<eLaserPowerTransmission>().ToList();
        }

    }
}
