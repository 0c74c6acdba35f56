/*
 * Backs a laser control panel for one LaserSatsumaDisplay device, which is looked up by id from
 * the Aurora device manager. While the device is activated, a 300 ms dispatcher timer polls its
 * discrete inputs and input registers and copies them into bindable properties; some values are
 * divided by 1000. Commands write coil and holding-register values into the device's write
 * buffers, save its configuration, or open a settings window. The IsActivated property drives
 * activation of the device. Activation and deactivation events filtered to this device's id keep
 * it in step with the device.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.View;

namespace TalnoTec.Amplitude
{
    public class UCLaserControllerViewModel : NotifyPropertyChangedBase
    {
        #region Member variables

        /// <summary>
        /// Backing field for IsActivated. After each change it holds the state the device reports,
        /// not just the state that was requested.
        /// </summary>
        private bool isActivated = false;

        /// <summary>
        /// Holds the settings window opened most recently; each ShowSettingView call replaces it
        /// with a new window.
        /// </summary>
        private WinLaserSettingView m_WinLaserSettingView = null;

        /// <summary>
        /// Null when the id does not resolve to a LaserSatsumaDisplay; the commands and the
        /// monitoring tick that use it check for this.
        /// </summary>
        private readonly LaserSatsumaDisplay m_LaserDevice = null;

        private readonly IDeviceManager m_DeviceManager;
        private readonly IRecipeManager m_RecipeManager;
        private readonly string m_RecipeId;

        internal readonly ISequence TestSeq = null;

        private IAuroraEnvironment Aurora;
        private DispatcherTimer MonitorTimer;

        /// <summary>
        /// Starts as "Laser Off" and changes only through LaserOnOff. The monitoring tick never
        /// writes it, so it shows the last command, not a reading from the device.
        /// </summary>
        private string m_strLaserStatus = "Laser Off";
        private bool m_bInterlock = false;
        private bool m_bSelf_Test = false;
        private bool m_bModelock = false;
        private bool m_bFront_End_Ready = false;
        private bool m_bOscillator_Ready = false;
        private bool m_bAmplifier_Ready = false;
        private bool m_bKey = false;
        private bool m_bStatus = false;
        private bool m_bShutter_Status = false;
        private ushort m_usPulsePicker = 0;
        private ushort m_usExternalModulator = 0;
        private double m_dOutputPower = 0;
        private double m_dAmplifier_Write = 0;
        private ushort m_usOscillator_Value = 0;
        private double m_dOscillator_Temp = 0;
        private ushort m_usOscillator_PowerLD = 0;
        private ushort m_usPreamp1_Value = 0;
        private double m_dPreamp1_Temp = 0;
        private ushort m_usPreamp1_PowerLD = 0;
        private double m_dAmplifier_Value = 0;
        private double m_dAmplifier_Temp = 0;
        private double m_dAmplifier_PowerLD = 0;

        #endregion

        #region Commands

        public ICommand CMD_VisibleChanged { get; }

        public ICommand CMD_SaveRecipes { get; }

        public ICommand CMD_SaveConfigs { get; }

        public ICommand CMD_LaserOnOff { get; }

        public ICommand CMD_SetAmplifier { get; }

        public ICommand CMD_ShowSettingView { get; }

        #endregion CommandStart

        #region Event Handler

        /// <summary>
        /// Setting this from the view activates or deactivates the device. HandleActivationChange
        /// then writes the state the device actually reached back into the field, so the
        /// notification reports that state.
        /// </summary>
        public bool IsActivated
        {
            get => this.isActivated;
            set
            {
                if (this.isActivated != value)
                {
                    this.isActivated = value;
                    this.HandleActivationChange(value);
                    this.NotifyPropertyChanged("IsActivated");
                }
            }
        }
        #endregion

        #region  UI Control
        
        public ICommand CMD_EnterCommand { get; }

        public string LaserStatus
        {
            get => m_strLaserStatus;
            set => this.SetProperty(ref m_strLaserStatus, value);
        }


        public bool IsInterlock
        {
            get => m_bInterlock;
            set => this.SetProperty(ref m_bInterlock, value);
        }

        public bool IsSelfTest
        {
            get => m_bSelf_Test;
            set => this.SetProperty(ref m_bSelf_Test, value);
        }
        public bool IsModelock
        {
            get => m_bModelock; 
            set => this.SetProperty(ref m_bModelock,  value);
        }

        public bool IsFrontEndReady
        {
            get => m_bFront_End_Ready;
            set => this.SetProperty(ref m_bFront_End_Ready, value);
        }

        public bool IsOscillatorReady
        {
            get => m_bOscillator_Ready;
            set => this.SetProperty(ref m_bOscillator_Ready, value);
        }

        public bool IsAmplifierReady
        {
            get => m_bAmplifier_Ready;
            set => this.SetProperty(ref m_bAmplifier_Ready, value);
        }

        public bool IsKey
        {
            get => m_bKey;
            set => this.SetProperty(ref m_bKey, value);
        }

        public bool IsStatus
        {
            get => m_bStatus;
            set => this.SetProperty(ref m_bStatus, value);
        }

        public bool IsShutter
        {
            get => m_bShutter_Status;
            set => this.SetProperty(ref m_bShutter_Status, value);
        }


        public ushort PulsePicker
        {
            get => m_usPulsePicker;
            set => this.SetProperty(ref m_usPulsePicker, value);
        }

        public ushort ExternalModulator 
        {
            get => m_usExternalModulator;
            set => this.SetProperty(ref m_usExternalModulator, value);
        }

        public double OutputPower
        {
            get => m_dOutputPower;
            set => this.SetProperty(ref m_dOutputPower, value);
        }

        /// <summary>
        /// Entered in the view and never refreshed from the device; it reaches the device only when
        /// CMD_SetAmplifier runs.
        /// </summary>
        public double Amplifier_Write
        {
            get => m_dAmplifier_Write;
            set => this.SetProperty(ref m_dAmplifier_Write , value);
        }

        public ushort Oscillator_Value
        {
            get => m_usOscillator_Value;
            set => this.SetProperty(ref m_usOscillator_Value, value);
        }

        public double Oscillator_Temp
        {
            get => m_dOscillator_Temp;
            set => this.SetProperty(ref m_dOscillator_Temp, value);
        }

        public ushort Oscillator_PowerLD
        {
            get => m_usOscillator_PowerLD;
            set => this.SetProperty(ref m_usOscillator_PowerLD, value);
        }

        public ushort Preamp1_Value
        {
            get => m_usPreamp1_Value;
            set => this.SetProperty(ref m_usPreamp1_Value, value);
        }

        public double Preamp1_Temp
        {
            get => m_dPreamp1_Temp;
            set => this.SetProperty(ref m_dPreamp1_Temp, value);
        }

        public ushort Preamp1_PowerLD
        {
            get => m_usPreamp1_PowerLD;
            set => this.SetProperty(ref m_usPreamp1_PowerLD, value);
        }

        public double Amplifier_Value
        {
            get => m_dAmplifier_Value;
            set => this.SetProperty(ref m_dAmplifier_Value, value);
        }

        public double Amplifier_Temp
        {
            get => m_dAmplifier_Temp;
            set => this.SetProperty(ref m_dAmplifier_Temp, value);
        }

        public double Amplifier_PowerLD
        {
            get => m_dAmplifier_PowerLD;
            set => this.SetProperty(ref m_dAmplifier_PowerLD, value);
        }

        #endregion
        /// <summary>
        /// Looked up once in the constructor by recipeId.
        /// </summary>
        public IRecipeItem LaserRecipe { get => m_LaserRecipe; set => SetProperty(ref m_LaserRecipe, value); }
        private IRecipeItem m_LaserRecipe;
        /// <summary>
        /// Resolved from the device manager on every read; null when there is no laser device.
        /// </summary>
        public IDeviceConfig DevConfig => m_LaserDevice == null ? null : m_DeviceManager.GetDeviceConfig(m_LaserDevice.DeviceId);

        /// <summary>
        /// Polling starts inside the constructor, so the timer runs from construction onward, even
        /// before any view becomes visible.
        /// </summary>
        public UCLaserControllerViewModel(IAuroraEnvironment aurora, string deviceId,string recipeId)
        {
            Aurora = aurora;
            m_DeviceManager = aurora.DeviceManager;
            m_RecipeManager = aurora.RecipeManager;
            // The as-cast gives null for an unknown id or for a device of another type. The
            // monitoring tick and the handlers then leave the device alone.
            m_LaserDevice = m_DeviceManager[deviceId] as LaserSatsumaDisplay;
            m_RecipeId = recipeId;
            m_LaserRecipe = aurora.RecipeManager[recipeId];

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_SaveRecipes = new DelegateCommand(SaveRecipes);
            CMD_SaveConfigs = new DelegateCommand(SaveConfigs);
            CMD_SetAmplifier = new DelegateCommand(SetAmplifier);
            CMD_LaserOnOff = new DelegateCommand(LaserOnOff);
            CMD_ShowSettingView = new DelegateCommand(ShowSettingView);
            CMD_EnterCommand = new DelegateCommand(EnterKey);

            // A DispatcherTimer raises Tick on the UI thread, so OnMonitoring can set bound
            // properties directly.
            this.MonitorTimer = new DispatcherTimer();
            this.MonitorTimer.Tick += this.OnMonitoring;
            this.MonitorTimer.Interval = TimeSpan.FromMilliseconds(300);
            StartMonitoring();

            // Merges activated and deactivated events and keeps only those whose parameter equals
            // this device's id. ObserveOnDispatcher uses the dispatcher of the thread running this
            // constructor, so construction is expected on the UI thread.
            aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED")
                .Merge(aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
                .Where(x => x.Param as string == m_LaserDevice?.DeviceId)
                .ObserveOnDispatcher()
                .Subscribe(x => OnActiveChanged());
        }

        /// <summary>
        /// Asks the device to change state, then reloads the field from what the device reports.
        /// For example, setting true with no device leaves isActivated false, and the notification
        /// that follows lets the binding re-read false.
        /// </summary>
        private void HandleActivationChange(bool value)
        {
            if (!value)
                m_LaserDevice?.Deactivate();
            else
                m_LaserDevice?.Activate();
            isActivated = m_LaserDevice?.IsActivated == true;
        }

        #region Private Methods

        /// <summary>
        /// Raises a change notification by name, as SomeConditionalProperty does for itself and
        /// Background.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Save Configs
        /// </summary>
        /// <param name="obj"></param>
        private void SaveConfigs(object obj)
        {
            // Without a device there is no id to save under, so the command does nothing.
            if (m_LaserDevice == null) return;
            this.m_DeviceManager.SaveDeviceConfig(m_LaserDevice.DeviceId);
        }

        private void SetAmplifier(object obj)
        {
            // Only stages the value in the holding-register write buffer at the amplifier
            // set-current index. The cast to short drops the fraction, so 12.7 is written as 12.
            m_LaserDevice?.HoldingRegisteres_For_Write[(int)LaserSatsumaDisplay.e_HOLDING_REGISTER.e_AMPLIFIER_LD_SET_CURRENT] = (short)Amplifier_Write;
        }

        private void EnterKey(object obj)
        {
            // Shows the current Amplifier_Write value in a message box; nothing is sent to the
            // device.
            MessageBox.Show(Amplifier_Write.ToString());
        }

        private void LaserOnOff(object obj)
        {
            if (m_LaserDevice == null) return;
            // The toggle is decided from the status text, not from the device. Because the text
            // starts as "Laser Off", the first press after construction writes 1.
            if (LaserStatus == "Laser On")
            {
                m_LaserDevice.CoilInputs_For_Write[(int)LaserSatsumaDisplay.e_COIL_INPUT.e_LASER_ON_STANDBY] = 0;
                LaserStatus = "Laser Off";
            }
            else {
                m_LaserDevice.CoilInputs_For_Write[(int)LaserSatsumaDisplay.e_COIL_INPUT.e_LASER_ON_STANDBY] = 1;
                LaserStatus = "Laser On";
            }
            
        }

        private void ShowSettingView(object obj)
        {
            // Opens the window only for an activated device and otherwise does nothing. Each call
            // opens another window.
            if (m_LaserDevice?.IsActivated == true)
            {
                m_WinLaserSettingView = new WinLaserSettingView(Aurora, m_LaserDevice.DeviceId);
                m_WinLaserSettingView.Show();
            }
        }

        private void SaveRecipes(object obj)
        {
        }
        #endregion

        #region Monitoring
        /// <summary>
        /// Stops polling; bound values keep their last readings until StartMonitoring runs again.
        /// </summary>
        public void StopMonitoring()
        {
            MonitorTimer.Stop();
        }

        public void StartMonitoring()
        {
            this.MonitorTimer.Start();
        }

        private void OnMonitoring(object sender, EventArgs e)
        {
            // Nothing is read while the device is missing or inactive, so the properties keep
            // their last values.
            if (m_LaserDevice?.IsActivated != true)
            {
                return;
            }

            IsInterlock = m_LaserDevice.DiscreteInputs[(int)LaserSatsumaDisplay.e_DISCRETE_INPUT.e_INTERLOCK];
            IsModelock = m_LaserDevice.DiscreteInputs[(int)LaserSatsumaDisplay.e_DISCRETE_INPUT.e_MODE_LOCK];
            IsFrontEndReady = m_LaserDevice.DiscreteInputs[(int)LaserSatsumaDisplay.e_DISCRETE_INPUT.e_FRONT_END_READY];
            IsOscillatorReady = m_LaserDevice.DiscreteInputs[(int)LaserSatsumaDisplay.e_DISCRETE_INPUT.e_OSCILLATOR_READY];
            IsKey = m_LaserDevice.DiscreteInputs[(int)LaserSatsumaDisplay.e_DISCRETE_INPUT.e_KEY];
            // The guard above has already returned for an inactive device, so this line only ever
            // writes true.
            IsStatus = m_LaserDevice.IsActivated;
            IsShutter = m_LaserDevice.DiscreteInputs[(int)LaserSatsumaDisplay.e_DISCRETE_INPUT.e_SHUTTER];

            // Output power is the raw register divided by 1000; for example, 12345 becomes 12.345.
            OutputPower = m_LaserDevice.InputRegisteres[(int)LaserSatsumaDisplay.e_INPUT_REGISTER.e_OUTPUPT_POWER] / 1000.0;

            // Oscillator, pulse-picker and preamp readings are copied unscaled; temperatures are
            // the raw register values widened to double.
            Oscillator_Value = m_LaserDevice.InputRegisteres[(int)LaserSatsumaDisplay.e_INPUT_REGISTER.e_OSCILLATOR_LD_CURRENT];
            Oscillator_Temp = m_LaserDevice.InputRegisteres[(int)LaserSatsumaDisplay.e_INPUT_REGISTER.e_OSCILLATOR_LD_TEMP];
            Oscillator_PowerLD = m_LaserDevice.InputRegisteres[(int)LaserSatsumaDisplay.e_INPUT_REGISTER.e_OSCILLATOR_LD_POWER];

            PulsePicker = m_LaserDevice.InputRegisteres[(int)LaserSatsumaDisplay.e_INPUT_REGISTER.e_PULSE_PICKER_FREQUENCY];


            Preamp1_Value = m_LaserDevice.InputRegisteres[(int)LaserSatsumaDisplay.e_INPUT_REGISTER.e_PREAMP1_LD_CURRENT];
            Preamp1_Temp = m_LaserDevice.InputRegisteres[(int)LaserSatsumaDisplay.e_INPUT_REGISTER.e_PREAMP1_LD_TEMP];
            Preamp1_PowerLD = m_LaserDevice.InputRegisteres[(int)LaserSatsumaDisplay.e_INPUT_REGISTER.e_PREAMP1_LD_POWER];

            // Amplifier current and power are divided by 1000 like the output power, while the
            // amplifier temperature stays raw.
            Amplifier_Value = m_LaserDevice.InputRegisteres[(int)LaserSatsumaDisplay.e_INPUT_REGISTER.e_AMPLIFIER_LD_CURRENT] / 1000.0;
            Amplifier_Temp = m_LaserDevice.InputRegisteres[(int)LaserSatsumaDisplay.e_INPUT_REGISTER.e_AMPLIFIER_LD_TEMP];
            Amplifier_PowerLD = m_LaserDevice.InputRegisteres[(int)LaserSatsumaDisplay.e_INPUT_REGISTER.e_AMPLIFIER_LD_POWER] / 1000.0;
        }
        #endregion

        #region  System Colors

        /// <summary>
        /// The getter always returns false, so Background always resolves to LightGreen. Setting
        /// the property only raises change notifications for itself and Background, so bindings
        /// re-read both.
        /// </summary>
        public bool SomeConditionalProperty { get { return false; } set { 
                OnPropertyChanged("SomeConditionalProperty");
                OnPropertyChanged("Background"); } }

        public Brush Background
        {
            get => SomeConditionalProperty ? Brushes.Pink : Brushes.LightGreen;
        }
        #endregion

        #region  AsysSeq Events
        private void OnSeqEvent(EventMessage obj)
        {
            int nState = (int)obj.Param;
        }

        /// <summary>
        /// Starts or stops polling with the view's visibility. The command parameter must be a
        /// boxed bool; the cast throws on anything else, including null.
        /// </summary>
        private void VisibleChanged(object obj)
        {
            if((bool)obj)
                MonitorTimer.Start();
            else
                MonitorTimer.Stop();
        }

        #endregion

        /// <summary>
        /// Copies the device's state into IsActivated. When that differs from the current value,
        /// the setter also calls Activate or Deactivate, matching the state the device already
        /// reports.
        /// </summary>
        private void OnActiveChanged()
        {
            IsActivated = m_LaserDevice.IsActivated;
            if (m_LaserDevice.IsActivated)
            {
            }
        }
    }
}
