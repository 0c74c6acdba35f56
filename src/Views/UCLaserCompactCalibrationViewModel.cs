/*
 * A WPF view model for a laser power calibration screen. It loads the selected laser's stored
 * percent-to-watt table, measures a new table by stepping the laser output while reading a power
 * meter, fits one- or two-segment linear models over a watt threshold, plots everything through
 * four LiveCharts scatter series and writes the result back into the laser's configuration. A
 * single DispatcherTimer drives the work: each tick reads the laser, then the meter, then advances
 * the measurement state machine, in that order. VisibleChanged starts and stops that timer and the
 * meter. IsXAxisWatt records whether every plotted point currently has watts on X, and each method
 * that adds points first forces the orientation its points are built for.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;

using TalnoTec.Coherent;
using AuroraPowerMeter;

using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;

using MathNet.Numerics;

using SkiaSharp;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace TalnoTec.Views {
    /// <summary>
    /// Device references, plot collections and UI flags live in fields shared by the commands, the
    /// timer callback and the device-event handlers. All of them touch the same point lists and
    /// flags.
    /// </summary>
    public class UCLaserCompactCalibrationViewModel : NotifyPropertyChangedBase {


        #region ICommand

        /// <summary>
        /// Bound with a bool parameter; VisibleChanged casts it directly, so any other argument
        /// type throws.
        /// </summary>
        public ICommand CMD_VisibleChanged { get; }

        public ICommand CMD_CopyFromCurrent2New { get; }

        public ICommand CMD_PowerMeterSetZero { get; }

        public ICommand CMD_LaserTargetPowerSet { get; }

        public ICommand CMD_LaserTargetPowerWattSet { get; }

        public ICommand CMD_PlotZoomReset { get; }

        public ICommand CMD_AxesSwitch { get; }

        public ICommand CMD_LaserPowerMeasureStart { get; }

        public ICommand CMD_LaserPowerMeasureStop { get; }

        public ICommand CMD_SaveApply { get; }

        public ICommand CMD_SaveAsCSV { get; }

        public ICommand CMD_SolveModel { get; }

        public ICommand CMD_SetROI { get; }

        #endregion

        #region Enable

        private bool _isUCViewEnabled = true;
        public bool IsUCViewEnabled {
            get => _isUCViewEnabled;
            set => SetProperty(ref _isUCViewEnabled, value);
        }

        private bool _isEnabled = true;
        /// <summary>
        /// Follows the laser's activation state in OnLaserDeviceActiveChanged and stays true while
        /// the laser is active.
        /// </summary>
        public bool IsEnabled {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }
        /// <summary>
        /// Written only by VisibleChanged. It decides whether a laser activation event rebuilds the
        /// graph or, when hidden, clears the data.
        /// </summary>
        public bool IsVisible { get; private set; }

        private bool _isLaserDeviceSwitchEnabled;
        public bool IsLaserDeviceSwitchEnabled {
            get => _isLaserDeviceSwitchEnabled;
            set => SetProperty(ref _isLaserDeviceSwitchEnabled, value);
        }

        /// <summary>
        /// IsLaser1 picks one of these two device IDs. True selects index 1 and false selects index
        /// 0, which is also the constructor's default.
        /// </summary>
        private List<string> laserIDs = new List<string> { "LASER1", "LASER2" };
        private const string powerMeterID = "PM30";
        private bool _isLaser1;
        /// <summary>
        /// Swaps _laser and reloads the graph and tables for it. When the timer is running it is
        /// stopped around the swap and restarted afterwards. When it is stopped it stays stopped.
        /// The backing field is set only after InitByLaserChange, so during the reload the old
        /// value is still visible.
        /// </summary>
        public bool IsLaser1 {
            get => _isLaser1;
            set {
                if (_isLaser1 != value) {
                    if (MonitorTimer.IsEnabled) {
                        Log.V($"IsLaser1: {value}, MonitorTimer is enabled", nameof(IsLaser1));
                        MonitorTimer.Stop();
                        // Points every later call, including the config-event filter in the
                        // constructor, at the newly chosen laser. The shared radio-button laser is
                        // updated later, by UpdateCalibModelSelector.
                        _laser = value == true ? _aurora.DeviceManager.GetDevice(laserIDs[1]) as LaserCompact : _aurora.DeviceManager.GetDevice(laserIDs[0]) as LaserCompact;
                        InitByLaserChange();
                        MonitorTimer.Start();
                    } 
                    else {
                        Log.V($"IsLaser1: {value}, MonitorTimer is disabled", nameof(IsLaser1));
                        _laser = value == true ? _aurora.DeviceManager.GetDevice(laserIDs[1]) as LaserCompact : _aurora.DeviceManager.GetDevice(laserIDs[0]) as LaserCompact;
                        InitByLaserChange();
                    }
                    SetProperty(ref _isLaser1, value);
                }
            }
        }

        private string _powerMeterInfo;
        public string PowerMeterInfo {
            get => _powerMeterInfo;
            set => SetProperty(ref _powerMeterInfo, value);
        }

        private double _powerMeterWatt = 0.0;
        /// <summary>
        /// The meter reading is stored rounded to 4 decimals. The measurement loop rounds it again
        /// to 3 decimals before recording it.
        /// </summary>
        public double PowerMeterWatt {
            get => _powerMeterWatt;
            set {
                SetProperty(ref _powerMeterWatt, Math.Round(value, precision4));
            }
        }

        private bool _isPowerMeterZeroEnabled;
        public bool IsPowerMeterZeroEnabled {
            get => _isPowerMeterZeroEnabled;
            set => SetProperty(ref _isPowerMeterZeroEnabled, value);
        }

        /// <summary>
        /// A zero request is only remembered here. UpdatePowerMeter applies it on the next tick
        /// where the meter is active and has no comm error, so nothing happens while the timer is
        /// stopped.
        /// </summary>
        private bool _setPowerMeterZero;
        private void PowerMeterSetZero(object obj) {
            _setPowerMeterZero = true;
        }


        private double _laserActualPower;
        public double LaserActualPower {
            get => _laserActualPower;
            set => SetProperty(ref _laserActualPower, value);
        }
        private int _startDelay;
        public int StartDelay {
            get => _startDelay;
            set => SetProperty(ref _startDelay, value);
        }
        private int _measurementDelay;
        /// <summary>
        /// While a measurement runs, a new value changes the timer interval at once. Otherwise it
        /// is only stored and is applied by the next LaserPowerMeasureStart.
        /// </summary>
        public int MeasurementDelay {
            get => _measurementDelay;
            set {
                if ((IsLaserPowerMeasuring == true) && (_measurementDelay != value)) {
                    MonitorTimer.Interval = TimeSpan.FromMilliseconds(value);
                }
                SetProperty(ref _measurementDelay, value);
            }
        }
        private double _beginPowerPerc;
        /// <summary>
        /// Start of the measured sweep in percent. The constructor sets 0 and DrawCalibrationData
        /// overwrites it from the laser config.
        /// </summary>
        public double BeginPowerPerc {
            get => _beginPowerPerc;
            set => SetProperty(ref _beginPowerPerc, value);
        }
        private double _endPowerPerc;
        /// <summary>
        /// The sweep stops once the rounded target reaches this value. Because the check comes
        /// after a sample is taken, the last target can exceed it: 0 to 100 with a step of 30
        /// records 0, 30, 60, 90 and 120.
        /// </summary>
        public double EndPowerPerc {
            get => _endPowerPerc;
            set => SetProperty(ref _endPowerPerc, value);
        }
        private double _measurementStepPerc;
        /// <summary>
        /// Percent added to the target before each new sample. From 0 to 100, a step of 10 gives 11
        /// samples and a step of 2 gives 51.
        /// </summary>
        public double MeasurementStepPerc {
            get => _measurementStepPerc;
            set {
                SetProperty(ref _measurementStepPerc, value);
            }
        }
        private double _laserTargetPowerWatt;
        /// <summary>
        /// Entered in watts and converted to percent through the laser's own Watt2Power before it
        /// is sent.
        /// </summary>
        public double LaserTargetPowerWatt {
            get => _laserTargetPowerWatt;
            set => SetProperty(ref _laserTargetPowerWatt, value);
        }
        private bool _isLaserTargetPowerWattSetEnabled;
        public bool IsLaserTargetPowerWattSetEnabled {
            get => _isLaserTargetPowerWattSetEnabled;
            set => SetProperty(ref _isLaserTargetPowerWattSetEnabled, value);
        }
        private double _laserTargetPower;
        /// <summary>
        /// The output percent last sent to the laser. During a measurement it is the percent
        /// recorded with each sample.
        /// </summary>
        public double LaserTargetPower {
            get => _laserTargetPower;
            set => SetProperty(ref _laserTargetPower, value);
        }
        private bool _isLaserTargetPowerSetEnabled;
        public bool IsLaserTargetPowerSetEnabled {
            get => _isLaserTargetPowerSetEnabled;
            set => SetProperty(ref _isLaserTargetPowerSetEnabled, value);
        }

        /// <summary>
        /// Measurement state, advanced once per timer tick. The order is Init, then Collecting and
        /// LaserPowerSet alternating, then Finish, then Idle. Whenever no measurement is flagged,
        /// the tick forces it back to Idle.
        /// </summary>
        private ePowerCalibPhase powerCalibPhase;

        private bool _isLaserPowerMeasureStartEnabled;
        public bool IsLaserPowerMeasureStartEnabled {
            get => _isLaserPowerMeasureStartEnabled;
            set => SetProperty(ref _isLaserPowerMeasureStartEnabled, value);
        }

        private bool _isLaserPowerMeasureStopEnabled;
        public bool IsLaserPowerMeasureStopEnabled {
            get => _isLaserPowerMeasureStopEnabled;
            set => SetProperty(ref _isLaserPowerMeasureStopEnabled, value);
        }
        private double _threshold;
        /// <summary>
        /// Watt cut-off for the fit region. SetROI keeps only samples whose measured watts are
        /// strictly greater than this value.
        /// </summary>
        public double Threshold {
            get => _threshold;
            set => SetProperty(ref _threshold, value);
        }
        private bool _isThresholdSetEnabled;
        public bool IsThresholdSetEnabled {
            get => _isThresholdSetEnabled;
            set => SetProperty(ref _isThresholdSetEnabled, value);
        }

        /// <summary>
        /// Percent boundary between the two fitted segments. Points below 50 % go to the lower fit,
        /// and points at or above it go to the upper fit and its plotted line.
        /// </summary>
        private const double _beginPercFor2ndSegmentMethod = 50.0;
        /// <summary>
        /// In two-segment mode, the first region point must be at or below this percent for
        /// estimation to be allowed.
        /// </summary>
        private const double _warningPercFor2ndSegmentMethod = 25.0;
        /// <summary>
        /// Tolerance added when comparing the rounded target with EndPowerPerc, so a sum such as
        /// 0.1 steps landing just under the end still ends the sweep.
        /// </summary>
        private const double EPS5 = 1e-5;
        private const int precision1 = 1;
        private const int precision3 = 3;
        private const int precision4 = 4;

        private bool _isTwoSegment;
        /// <summary>
        /// Every assignment clears IsModelSolved, even when the value is unchanged. An actual
        /// change also re-checks whether estimation is possible.
        /// </summary>
        public bool IsTwoSegment {
            get => _isTwoSegment;
            set {
                IsModelSolved = false;
                if (_isTwoSegment != value) {
                    SetProperty(ref _isTwoSegment, value);
                    CheckTwoSegmentIsValid();
                }
            }
        }
        private bool _isSegmentToggleSwitchEnabled;
        public bool IsSegmentToggleSwitchEnabled {
            get => _isSegmentToggleSwitchEnabled;
            set => SetProperty(ref _isSegmentToggleSwitchEnabled, value);
        }

        private bool _canEstimation;
        public bool CanEstimation {
            get => _canEstimation;
            set => SetProperty(ref _canEstimation, value);
        }

        /// <summary>
        /// Set by SetROI. SolveModel builds the region itself when this is still false.
        /// </summary>
        public bool IsROIConfigured { get; private set; }

        private string _model1Result;
        /// <summary>
        /// Text of the single or lower-segment fit, or "NA" before any solve.
        /// </summary>
        public string Model1Result {
            get => _model1Result;
            set => SetProperty(ref _model1Result, value);
        }

        private string _model2Result;
        public string Model2Result {
            get => _model2Result;
            set => SetProperty(ref _model2Result, value);
        }

        /// <summary>
        /// Fit results. Index 0 holds the single or lower segment and index 1 the upper one. A
        /// holds the slope and B the intercept of percent as a function of watts. SaveApply writes
        /// them rounded to 3 decimals.
        /// </summary>
        private double[] _estModelParamA = new double[2];
        private double[] _estModelParamB = new double[2];

        private bool _isCopyFromCurrent2NewEnabled;
        public bool IsCopyFromCurrent2NewEnabled {
            get => _isCopyFromCurrent2NewEnabled;
            set => SetProperty(ref _isCopyFromCurrent2NewEnabled, value);
        }

        private bool _isSaveApplyEnabled;
        public bool IsSaveApplyEnabled {
            get => _isSaveApplyEnabled;
            set => SetProperty(ref _isSaveApplyEnabled, value);
        }

        private bool _isSaveAsCSVEnabled;
        public bool IsSaveAsCSVEnabled {
            get => _isSaveAsCSVEnabled;
            set => SetProperty(ref _isSaveAsCSVEnabled, value);
        }

        /// <summary>
        /// Decides which calibration types SaveApply offers. Cleared whenever the data behind the
        /// fit is replaced or the segment mode is assigned.
        /// </summary>
        public bool IsModelSolved {
            get; set;
        }
        /// <summary>
        /// True from the end of LaserPowerMeasureStart until Finish or LaserPowerMeasureStop clears
        /// it. The state machine does nothing while it is false.
        /// </summary>
        public bool IsLaserPowerMeasuring {
            get; set;
        }

        /// <summary>
        /// Incremented once per collected sample and exposed for binding.
        /// </summary>
        public int _newSelectedIndex = 0;
        public int NewSelectedIndex {
            get { return _newSelectedIndex; }
            set {
                SetProperty(ref _newSelectedIndex, value);
            }
        }
        private bool _isXAxisWatt;
        /// <summary>
        /// True while every point in all series has watts on X. Only PlotAxesSwitch toggles it, and
        /// it swaps the points at the same time.
        /// </summary>
        public bool IsXAxisWatt {
            get => _isXAxisWatt;
            set => SetProperty(ref _isXAxisWatt, value);
        }

        private bool _isAxesSwitchEnabled;
        public bool IsAxesSwitchEnabled {
            get => _isAxesSwitchEnabled;
            set => SetProperty(ref _isAxesSwitchEnabled, value);
        }

        #endregion

        #region Plot

        /// <summary>
        /// The laser's stored table as loaded from the device, with watts rounded to 3 decimals.
        /// </summary>
        public ObservableCollection<PowerCalibData> CurrentCalibData { get; set; }
        /// <summary>
        /// The freshly measured or copied table. It feeds the region selection, the CSV export and
        /// SaveApply.
        /// </summary>
        public ObservableCollection<PowerCalibData> NewCalibData {
            get; set;
        }

        /// <summary>
        /// These four lists back Series[0] to Series[3] in order: current table, new table,
        /// processed region and estimated model. PlotAxesSwitch mutates their points in place.
        /// </summary>
        private ObservableCollection<ObservablePoint> observableValuesCurrent;
        private ObservableCollection<ObservablePoint> observableValuesNew;
        private ObservableCollection<ObservablePoint> observableValuesPreProcessing;

        private ObservableCollection<ObservablePoint> observableValuesEstimatedModel;

        public ObservableCollection<ISeries> Series {
            get;
            set;
        }

        public Axis[] XAxes { get; set; }

        public Axis[] YAxes { get; set; }

        public SolidColorPaint LegendTextPaint { get; set; }

        /// <summary>
        /// Each entry wraps the series at the same index. The code selects entries by position (0
        /// current, 1 new, 2 processed, 3 model), so the order must match Series.
        /// </summary>
        public List<PlotCheckBox> PlotList {
            get; set;
        }


        /// <summary>
        /// These two label strings trade places on the axes when PlotAxesSwitch runs.
        /// </summary>
        private const string AxisXLabel = "Power [%]";
        private const string AxisYLabel = "Power [W]";
        /// <summary>
        /// The three entries are fixed in the order Lin1Seg, Lin2Seg, LUT. UpdateCalibModelSelector
        /// enables and disables them by these indices.
        /// </summary>
        public List<CalibRadioButton> CalibModelList { get; set; }

        private CalibRadioButton _selectedCalibModelItem;

        /// <summary>
        /// The setter stores the item without raising a change notification.
        /// </summary>
        public CalibRadioButton SelectedCalibModelItem {
            get { return _selectedCalibModelItem; }
            set {
                _selectedCalibModelItem = value;
            }
        }
        #endregion

        #region Aurora

        private IAuroraEnvironment _aurora;
        private LaserCompact _laser;
        private PowerMeter _pm30;

        private const int delayMSForGraph = 200;
        /// <summary>
        /// Drives all polling and the measurement. It ticks every delayForTimer ms when idle and
        /// every MeasurementDelay ms during a measurement. It runs only while the view is visible.
        /// </summary>
        private readonly DispatcherTimer MonitorTimer;

        /// <summary>
        /// Time since the last good meter read or the last reconnect attempt. UpdatePowerMeter
        /// retries the meter once this reaches 4000 ms.
        /// </summary>
        private Stopwatch _swMonitor;

        /// <summary>
        /// Idle timer interval in ms. LaserPowerMeasureStop also uses it as its polling step.
        /// </summary>
        private int delayForTimer;

        /// <summary>
        /// Meter watts rounded to 3 decimals and recorded with each sample. It is -1 until the
        /// first reading during a measurement.
        /// </summary>
        private double fPowerMeterValue;

        #endregion

        #region TEST

        private Stopwatch _swTest;
        private static readonly Logger Log = new Logger("Laser Calib");
        /// <summary>
        /// When true, each tick writes the time since the previous tick to the debug output.
        /// </summary>
        private bool _isLUKASTEST_TimerInterval = false;
        /// <summary>
        /// Added to the CSV file name and incremented per export. It starts at 0 for each instance,
        /// so an older file with the same name is replaced.
        /// </summary>
        private int _fileIndex = 0;

        #endregion

        /// <summary>
        /// Binds the first laser ID and the meter at construction. It subscribes to config-updated
        /// events for both devices and builds the empty chart, lists and commands. The timer is
        /// created here but not started.
        /// </summary>
        public UCLaserCompactCalibrationViewModel() {
            _aurora = System.Windows.Application.Current.AuroraEnv();
            _laser = _aurora.DeviceManager.GetDevice(laserIDs[0]) as LaserCompact;
            _pm30 = _aurora.DeviceManager.GetDevice(powerMeterID) as PowerMeter;

            // The Where lambda reads the _laser field on each message, so after a laser switch
            // only the new laser's events pass.
            _aurora.EventPublisher.ReceiveAsync<string>("AURORA_UPDATED_CURRENT_MODEL_CONFIG").Select(msg => msg.Param as string).Where(x => x == _laser.DeviceId).Do(x => OnLaserDeviceActiveChanged()).Subscribe();
            _aurora.EventPublisher.ReceiveAsync<string>("AURORA_UPDATED_CURRENT_MODEL_CONFIG").Select(msg => msg.Param as string).Where(x => x == _pm30.DeviceId).Do(x => OnPowerMeterDeviceActiveChanged()).Subscribe();


            /// Graph
            Series = new ObservableCollection<ISeries>();

            XAxes = new Axis[] {
                new Axis {
                    // The X labeler formats ticks as whole numbers, which also applies when watts
                    // are moved onto X.
                    Name = AxisXLabel,
                    NameTextSize = 20,
                    TextSize = 24,
                    LabelsPaint = new SolidColorPaint(SKColors.DarkSlateGray),
                    Labeler = value => value.ToString("0"),
                }
            };
            YAxes = new Axis[] {
                new Axis {
                    Name = AxisYLabel,
                    NameTextSize = 20,
                    TextSize = 24,
                    LabelsPaint = new SolidColorPaint(SKColors.DarkSlateGray),
                }
            };

            LegendTextPaint = new SolidColorPaint
            {
                Color = SKColors.Black,
                SKTypeface = SKTypeface.FromFamilyName("Courier New"),
                SKFontStyle = new SKFontStyle(SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright)
            };

            observableValuesCurrent = new ObservableCollection<ObservablePoint>();
            observableValuesNew = new ObservableCollection<ObservablePoint>();
            observableValuesPreProcessing = new ObservableCollection<ObservablePoint>();
            observableValuesEstimatedModel = new ObservableCollection<ObservablePoint>();

            // The order of these Add calls fixes the indices that PlotList and the rest of the
            // class rely on.
            Series.Add(
                new ScatterSeries<ObservablePoint> {
                    Name = "Current Training",
                    Values = observableValuesCurrent,
                    YToolTipLabelFormatter = (chartPoint) => $"X: {chartPoint.Coordinate.SecondaryValue}, Y: {chartPoint.Coordinate.PrimaryValue:F3}",
                    GeometrySize = 15,
                    Stroke = new SolidColorPaint(SKColors.Red, 4),
                });
            Series.Add(
                new ScatterSeries<ObservablePoint> {
                    Name = "New Training",
                    Values = observableValuesNew,
                    YToolTipLabelFormatter = (chartPoint) => $"X: {chartPoint.Coordinate.SecondaryValue}, Y: {chartPoint.Coordinate.PrimaryValue:F3}",
                    GeometrySize = 15,
                    Stroke = new SolidColorPaint(SKColors.Blue, 4),
                });

            Series.Add(
                new ScatterSeries<ObservablePoint> {
                    Name = "Train Data (Processed)",
                    Values = observableValuesPreProcessing,
                    YToolTipLabelFormatter = (chartPoint) => $"X: {chartPoint.Coordinate.SecondaryValue}, Y: {chartPoint.Coordinate.PrimaryValue:F3}",
                    GeometrySize = 15,
                    Stroke = new SolidColorPaint(SKColors.Blue, 4),
                    Fill = new SolidColorPaint(SKColors.Green),
                });

            Series.Add(
                new ScatterSeries<ObservablePoint> {
                    Name = "Estimated Model",
                    Values = observableValuesEstimatedModel,
                    YToolTipLabelFormatter = (chartPoint) => $"X: {chartPoint.Coordinate.SecondaryValue}, Y: {chartPoint.Coordinate.PrimaryValue:F3}",
                    GeometrySize = 5,
                    Stroke = new SolidColorPaint(SKColors.Black, 2),
                    Fill = new SolidColorPaint(SKColors.Pink),
                });
            // All series start hidden. PlotList selections later decide what is shown.
            for (var i = 0; i < Series.Count; i++) {
                Series[i].IsVisible = false;
            }
            PlotList = new List<PlotCheckBox> {
                new PlotCheckBox(0, "Current", Series[0]) { IsSelected = false },
                new PlotCheckBox(1, "New", Series[1]) { IsSelected = false },
                new PlotCheckBox(2, "Train Data (Processed)", Series[2]) { IsSelected = false },
                new PlotCheckBox(3, "Estimated Model", Series[3]) { IsSelected = false },
            };

            // The radio buttons receive the default laser. UpdateCalibModelSelector re-points
            // their shared laser reference when another laser is selected.
            CalibModelList = new List<CalibRadioButton> {
                new CalibRadioButton ("Lin1Seg", "Linear (1-Segment)", _laser, _pm30),
                new CalibRadioButton ("Lin2Seg", "Linear (2-Segment)", _laser, _pm30),
                new CalibRadioButton ("LUT", "LUT", _laser, _pm30),
            };

            NewCalibData = new ObservableCollection<PowerCalibData>();
            CurrentCalibData = new ObservableCollection<PowerCalibData>();

            IsUCViewEnabled = false;
            IsEnabled = true;
            IsVisible = false;
            IsLaserDeviceSwitchEnabled = false;

            IsXAxisWatt = false;
            IsAxesSwitchEnabled = false;

            // The backing field is written directly, so no laser swap or reload runs during
            // construction.
            _isLaser1 = false;
            _powerMeterInfo = "Not activated";
            IsPowerMeterZeroEnabled = false;

            _setPowerMeterZero = false;

            // Backing fields are set directly, so these initial values raise no change
            // notification.
            _isLaserPowerMeasureStartEnabled = false;
            _isLaserPowerMeasureStopEnabled = false;

            powerCalibPhase = ePowerCalibPhase.Idle;
            // Tick events run OnMonitoring on the dispatcher thread. The timer is started by
            // VisibleChanged.
            MonitorTimer = new System.Windows.Threading.DispatcherTimer();
            MonitorTimer.Tick += OnMonitoring;
            delayForTimer = 1000;
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(delayForTimer);
            _swMonitor = new Stopwatch();


            Threshold = 0.0;
            IsThresholdSetEnabled = false;
            // The value equals the default, so the setter only clears IsModelSolved here.
            IsTwoSegment = false;
            IsSegmentToggleSwitchEnabled = false;
            CanEstimation = false;
            Model1Result = "NA";
            Model2Result = "NA";

            LaserActualPower = 0.0;
            StartDelay = 0;
            // Nothing is being measured yet, so this only stores the value and leaves the timer
            // interval as set above.
            MeasurementDelay = delayForTimer;
            BeginPowerPerc = 0;
            EndPowerPerc = 100;
            MeasurementStepPerc = 10;

            LaserTargetPowerWatt = 0;
            LaserTargetPower = 0;
            IsLaserTargetPowerSetEnabled = false;
            IsLaserTargetPowerWattSetEnabled = false;

            IsCopyFromCurrent2NewEnabled = false;
            IsSaveApplyEnabled = false;
            IsSaveAsCSVEnabled = false;
            IsModelSolved = false;
            IsLaserPowerMeasuring = false;

            // A negative value marks that no meter reading has been taken yet.
            fPowerMeterValue = -1.0;

            _swTest = new Stopwatch();

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);

            CMD_CopyFromCurrent2New = new DelegateCommand(CopyFromCurrent2New);
            CMD_PowerMeterSetZero = new DelegateCommand(PowerMeterSetZero);

            CMD_LaserTargetPowerSet = new DelegateCommand(LaserTargetPowerSet);
            CMD_LaserTargetPowerWattSet = new DelegateCommand(LaserTargetPowerWattSet);
            CMD_LaserPowerMeasureStart = new DelegateCommand(LaserPowerMeasureStart);
            CMD_LaserPowerMeasureStop = new DelegateCommand(LaserPowerMeasureStop);

            CMD_AxesSwitch = new DelegateCommand(PlotAxesSwitch);
            CMD_PlotZoomReset = new DelegateCommand(PlotZoomReset);

            CMD_SetROI = new DelegateCommand(SetROI);
            CMD_SolveModel = new DelegateCommand(SolveModel);

            CMD_SaveApply = new DelegateCommand(SaveApply);
            CMD_SaveAsCSV = new DelegateCommand(SaveAsCSV);
        }

        /// <summary>
        /// After confirmation, discards the measured data, region and fit, and resets the axes to
        /// percent on X so the copied points match. It then copies the current table into the new
        /// one, keeping percent as is and watts rounded to 3 decimals. Estimation stays off until a
        /// region is set again.
        /// </summary>
        private void CopyFromCurrent2New(object obj) {
            Log.V("CopyFromCurrent2New is clicked", nameof(CopyFromCurrent2New));
            if (MessageUtil.ShowYesNoMessageDialog("Test Mode: Copy (⇒ new)", "Would you like to copy Current to New?")) {
                int plotIndex = 0;
                foreach (var plot in PlotList) {
                    // Entries at indices 2 and 3, the processed region and the model, are
                    // deselected. The current and new plots keep their state.
                    if (plotIndex > 1) plot.IsSelected = false;
                    plotIndex++;
                }
                observableValuesNew.Clear();
                observableValuesPreProcessing.Clear();
                observableValuesEstimatedModel.Clear();
                // New data: the fit of the old data is no longer offered or saved.
                IsModelSolved = false;
                Array.Clear(_estModelParamA);
                Array.Clear(_estModelParamB);
                if (IsXAxisWatt) {
                    PlotAxesSwitch(null);
                }
                // Blocks the dispatcher thread for delayMSForGraph ms between clearing the plots
                // and refilling them.
                Thread.Sleep(delayMSForGraph);

                NewCalibData.Clear();
                PlotList[1].IsSelected = true;
                foreach (var item in CurrentCalibData) {
                    var percent = item.PowerPerc;
                    var watt = Math.Round(item.PowerWatt, precision3);
                    NewCalibData.Add(new PowerCalibData { PowerPerc = percent, PowerWatt = watt, Use = true });
                    observableValuesNew.Add(new ObservablePoint(percent, watt));
                }
                SetControlEnable();
                CanEstimation = false;
            }
            else {
                Log.V("CopyFromCurrent2New is cancled", nameof(CopyFromCurrent2New));
            }
        }

        /// <summary>
        /// Exports NewCalibData as a CSV under the DATA_PATH app setting, in External\Laser, named
        /// with the device ID and a running index. Each row holds percent with one decimal and
        /// watts with three, and lines end with CRLF.
        /// </summary>
        private void SaveAsCSV(object obj) {
            string dataPath = ConfigurationManager.AppSettings["DATA_PATH"];
            string filePath = string.Format($"{dataPath}\\External\\Laser\\LaserCalData_{_laser.DeviceId}_{_fileIndex++}.csv");
            // The old file is deleted first because AppendAllText would otherwise add to it.
            if (File.Exists(filePath)) File.Delete(filePath);
            string total = "Laser Power[%], Power Meter[W]\r\n";
            string[] temp = new string[2];

            for (int i = 0; i < NewCalibData.Count; i++) {
                temp[0] = NewCalibData[i].PowerPerc.ToString("F1");
                temp[1] = NewCalibData[i].PowerWatt.ToString("F3");
                total = $"{total}{temp[0]},{temp[1]}\r\n";
            }
            File.AppendAllText(filePath, total);
            MessageUtil.ShowSaveSuccessDialog();
            Log.V("Save as CSV is success", nameof(SaveAsCSV));
        }

        /// <summary>
        /// Asks which calibration type to store. The three flags passed to the dialog depend on
        /// whether a model is solved and on the segment mode. The method then writes the sweep
        /// settings, the chosen type, the fit parameters and the new table into the laser config
        /// and saves it. Afterwards the laser reloads its calibration and the view refreshes from
        /// it.
        /// </summary>
        private void SaveApply(object obj) {
            stPowerModelEnable enable;
            if (IsModelSolved) {
                if (IsTwoSegment) enable = new stPowerModelEnable(true, false, true);
                else enable = new stPowerModelEnable(true, true, false);
            }
            else enable = new stPowerModelEnable(true, false, false);

            // Returning here on a declined dialog skips the try, so nothing is saved, reloaded or
            // restarted.
            if (MessageUtilLaserCompact.ShowYesNoMessageDialogWireLaserCalib("Save & Apply", "Please select the Power Calib. type.", enable) == false) return;

            Stopwatch sw = new Stopwatch();
            string log = "";
            try {
                sw.Restart();
                IsSaveApplyEnabled = false;
                // Fewer than 50 samples ends the save without writing. The finally block still
                // runs, so the laser reloads, the view refreshes, the button is re-enabled and the
                // timer is started.
                if (NewCalibData.Count < 50) return;

                // The timer stays stopped while the config is written. It is restarted in finally
                // on every path through the try.
                MonitorTimer.Stop();


                _laser._rawConfig.StartDelay = StartDelay;
                _laser._rawConfig.MeasureDelay = MeasurementDelay;

                _laser._rawConfig.StartPower = Math.Round(BeginPowerPerc, precision1);
                _laser._rawConfig.EndPower = Math.Round(EndPowerPerc, precision1);
                _laser._rawConfig.StepPerc = Math.Round(MeasurementStepPerc, precision1);

                // The type chosen in the dialog is read from the dialog helper's static result.
                _laser._rawConfig.ModelType = (int)MessageUtilLaserCompact.ResultCalibType;
                _laser._rawConfig.ModelParamA0 = Math.Round(_estModelParamA[0], precision3);
                _laser._rawConfig.ModelParamB0 = Math.Round(_estModelParamB[0], precision3);
                _laser._rawConfig.ModelParamA1 = Math.Round(_estModelParamA[1], precision3);
                _laser._rawConfig.ModelParamB1 = Math.Round(_estModelParamB[1], precision3);

                log = sw.ElapsedMilliseconds.ToString();

                _laser._rawConfig.PowerValue.Clear();
                foreach (var item in NewCalibData) {
                    // Each sample is keyed by its percent formatted with one decimal, so 10.04 and
                    // 10.0 share the key "10.0".
                    _laser._rawConfig.PowerValue.Add(item.PowerPerc.ToString("F1"), item.PowerWatt);
                }
                _aurora.DeviceManager.SaveDeviceConfig(_laser.DeviceId);
                Log.I($"[{_laser.DeviceId}] [LASER{_laser.Index}] Calibration Data Saved", "SaveApply");
                log += "," + sw.ElapsedMilliseconds.ToString();
                MessageUtil.ShowSaveSuccessDialog();
            }
            catch (Exception e) {
                Log.E("Exception: " + e.Message, nameof(SaveApply));
                MessageUtil.ShowSaveFailedDialog();
            }
            finally {
                _laser.LoadLaserCalibrationData();
                RefreshCalibrationData();
                IsSaveApplyEnabled = true;
                // The log records three elapsed times: after the parameters, after the save, and
                // after the reload.
                log += "," + sw.ElapsedMilliseconds.ToString();
                MonitorTimer.Start();
                Log.V("Save elasped time: " + log + " [ms]", nameof(SaveApply));
            }
        }

        /// <summary>
        /// Sets CanEstimation from the processed training data. Its points hold power percent in Y
        /// while the axes are watt-on-X, and in X after a switch back. Two-segment fitting needs
        /// the first point to be at or below 25 %, so the lower segment has points. In one-segment
        /// mode CanEstimation is only ever set true, and only once an ROI exists.
        /// </summary>
        private void CheckTwoSegmentIsValid() {
            // With no region points it returns without touching CanEstimation, so the previous
            // value stays.
            if (observableValuesPreProcessing == null || observableValuesPreProcessing.Count == 0) {
                Log.W("No Train data", nameof(CheckTwoSegmentIsValid));
                return;
            }
            if (IsTwoSegment == true) {
                // Example with watts on X: if the first kept point has Y = 30 %, then 30 > 25 and
                // estimation is refused. With a first point at 20 %, estimation is allowed.
                if ((IsXAxisWatt ? observableValuesPreProcessing[0].Y : observableValuesPreProcessing[0].X) > _warningPercFor2ndSegmentMethod) {
                    Log.W("ROI for 2nd Segment method is too small", nameof(CheckTwoSegmentIsValid));
                    CanEstimation = false;
                }
                else {
                    CanEstimation = true;
                }
            }
            else {
                if (IsROIConfigured) CanEstimation = true;
            }
        }

        /// <summary>
        /// Builds the fit region from NewCalibData. It first forces watts onto X so the existing
        /// points and the new ones share one orientation, then keeps only samples above Threshold
        /// as (watts, percent) points. Example: with Threshold 0.5 and samples (10 %, 0.3 W) and
        /// (20 %, 0.8 W), only (0.8, 20) is kept. If every sample is filtered out, the region is
        /// empty but still marked as configured.
        /// </summary>
        private void SetROI(object obj) {
            if (NewCalibData == null || NewCalibData.Count == 0) {
                Log.W("No New Calibration data", nameof(SetROI));
                return;
            }

            if (IsXAxisWatt == false) PlotAxesSwitch(null);
            PlotList[2].IsSelected = true;
            observableValuesPreProcessing.Clear();

            var list = NewCalibData
                .Where(item => item.PowerWatt > Threshold)
                .Select(item => (X: item.PowerWatt, Y: item.PowerPerc));

            foreach (var item in list) {
                observableValuesPreProcessing.Add(new ObservablePoint(item.X, item.Y));
            }
            IsROIConfigured = true;
            // Re-evaluates CanEstimation against the new region and the current segment mode.
            CheckTwoSegmentIsValid();
        }

        /// <summary>
        /// Fits percent as a linear function of measured watts over the region points. It stores
        /// slope and intercept, shows the formula and plots the inverse curve. For the curve,
        /// percent runs from 0 to 100 in 0.1 steps (1001 points), and each step gives watts =
        /// (percent − intercept) / slope, clamped at 0.
        /// </summary>
        private void SolveModel(object obj) {
            // At least two region points are needed. This check runs before SetROI, so a region
            // that was never built counts as empty here.
            if (observableValuesPreProcessing.Count < 2) {
                Log.E("No Train Data", nameof(SolveModel));
                CanEstimation = false;
                return;
            }

            if (IsROIConfigured == false) SetROI(null);

            // Fitting reads X as watts and Y as percent, so the axes must be in watt orientation
            // before the points are read.
            if (IsXAxisWatt == false) PlotAxesSwitch(null);
            PlotList[3].IsSelected = true;

            if (IsTwoSegment == false) {
                // ObservablePoint coordinates are nullable. Cast<double> turns them into plain
                // doubles and would throw on a null coordinate.
                var x = observableValuesPreProcessing
                    .Select(p => p.X)
                    .Cast<double>()
                    .ToArray();
                var y = observableValuesPreProcessing
                    .Select(p => p.Y)
                    .Cast<double>()
                    .ToArray();
                (double A, double B) line = Fit.Line(x, y);
                Model1Result = $"Y [%] = {line.B:f3} * X + {line.A:f3}";
                _estModelParamA[0] = line.B;
                _estModelParamB[0] = line.A;

                observableValuesEstimatedModel.Clear();
                var spotRange = 1000;
                for (int k = 0; k <= spotRange; k++) {
                    // Example: with slope 2 %/W and intercept 1 %, s = 51 gives (51 − 1) / 2 = 25
                    // W, plotted at (25, 51).
                    double s = k * 0.1;
                    double power = (s - line.A) / line.B;
                    if (power < 0) power = 0;
                    observableValuesEstimatedModel.Add(new ObservablePoint(Math.Round(power, precision3), s));
                }
            }
            else {
                // Points are split at 50 % on their percent value (Y). The lower set gets Y < 50
                // and the upper set gets Y ≥ 50.
                var x1 = observableValuesPreProcessing
                    .Where(x => x.Y < _beginPercFor2ndSegmentMethod)
                    .Select(x => x.X)
                    .Cast<double>()
                    .ToArray();
                var x2 = observableValuesPreProcessing
                    .Where(x => x.Y >= _beginPercFor2ndSegmentMethod)
                    .Select(x => x.X)
                    .Cast<double>()
                    .ToArray();
                var y1 = observableValuesPreProcessing
                    .Where(x => x.Y < _beginPercFor2ndSegmentMethod)
                    .Select(x => x.Y)
                    .Cast<double>()
                    .ToArray();
                var y2 = observableValuesPreProcessing
                    .Where(x => x.Y >= _beginPercFor2ndSegmentMethod)
                    .Select(x => x.Y)
                    .Cast<double>()
                    .ToArray();
                Log.I($"Total size: {observableValuesPreProcessing.Count}, x1: {x1.Length}, x2: {x2.Length}", nameof(SolveModel));
                // Each segment needs two points to define a line. Otherwise it returns before any
                // result, parameter or IsModelSolved is changed.
                if (x1.Length < 2 || x2.Length < 2) {
                    Log.E("Each segment needs 2 Train Data at least", nameof(SolveModel));
                    return;
                }
                (double A, double B) line1 = Fit.Line(x1, y1);
                (double A, double B) line2 = Fit.Line(x2, y2);
                Model1Result = $"Y [%] = {line1.B:f3} * X + {line1.A:f3}";
                Model2Result = $"Y [%] = {line2.B:f3} * X + {line2.A:f3}";

                _estModelParamA[0] = line1.B;
                _estModelParamB[0] = line1.A;

                _estModelParamA[1] = line2.B;
                _estModelParamB[1] = line2.A;

                observableValuesEstimatedModel.Clear();
                var spotRange = 1000;
                double power = 0;
                for (int k = 0; k <= spotRange; k++) {
                    double s = k * 0.1;
                    // The plotted curve switches from the lower to the upper fit at the same 50 %
                    // boundary used to split the data.
                    if (s < _beginPercFor2ndSegmentMethod) {
                        power = (s - line1.A) / line1.B;
                    }
                    else {
                        power = (s - line2.A) / line2.B;
                    }
                    if (power < 0) power = 0;
                    observableValuesEstimatedModel.Add(new ObservablePoint(Math.Round(power, precision3), s));
                }
            }
            IsModelSolved = true;
        }


        /// <summary>
        /// Swaps X and Y of every point in every series in place, flips IsXAxisWatt and swaps the
        /// axis titles. Calling it twice restores the original layout. On empty lists it only
        /// changes the flag and the titles.
        /// </summary>
        private void PlotAxesSwitch(object obj) {

            foreach (var series in Series) {
                if (series == null || series.Values == null) continue;
                foreach (ObservablePoint point in series.Values) {
                    // Swap X and Y values
                    (point.Y, point.X) = (point.X, point.Y);
                }
            }

            IsXAxisWatt = !IsXAxisWatt;

            if (IsXAxisWatt) {
                XAxes[0].Name = AxisYLabel;
                YAxes[0].Name = AxisXLabel;
            }
            else {
                XAxes[0].Name = AxisXLabel;
                YAxes[0].Name = AxisYLabel;
            }
        }

        /// <summary>
        /// Null limits let the chart fit its axes to the data again.
        /// </summary>
        private void PlotZoomReset(object obj) {
            XAxes[0].MaxLimit = null;
            XAxes[0].MinLimit = null;
            YAxes[0].MaxLimit = null;
            YAxes[0].MinLimit = null;
        }



        /// <summary>
        /// Copies the sweep settings from the laser config and refreshes the model selector. It
        /// then reloads and plots the laser's stored table as (percent, watts). It does not clear
        /// observableValuesCurrent itself: for activation and laser change InitGraph has already
        /// cleared it and reset percent onto X. The visible-change path calls it only when no table
        /// is loaded. An exception is logged and leaves whatever was filled so far.
        /// </summary>
        private void DrawCalibrationData(eInitBy condition) {
            try {
                StartDelay = _laser._rawConfig.StartDelay;
                MeasurementDelay = _laser._rawConfig.MeasureDelay;

                BeginPowerPerc = _laser._rawConfig.StartPower;
                EndPowerPerc = _laser._rawConfig.EndPower;
                MeasurementStepPerc = _laser._rawConfig.StepPerc;
                UpdateCalibModelSelector();

                CurrentCalibData.Clear();

                List<(double PowerPerc, double PowerWatt)> CurrentCalib;

                switch (condition) {
                    case eInitBy.LaserActivate: {
                            // On reactivation, a new table of more than 50 samples kept from
                            // before is plotted again and the controls are enabled.
                            if (NewCalibData.Count > 50) {
                                PlotList[1].IsSelected = true;
                                foreach (var item in NewCalibData) {
                                    observableValuesNew.Add(new ObservablePoint(item.PowerPerc, item.PowerWatt));
                                }
                                SetControlEnable();
                            }
                        }
                        break;

                    case eInitBy.LaserChange: {
                            // A different laser makes the previous new table meaningless. It is
                            // dropped, and estimation, threshold and saving are switched off.
                            NewCalibData.Clear();
                            CanEstimation = IsThresholdSetEnabled = IsSaveAsCSVEnabled = IsSaveApplyEnabled = false;
                        }
                        break;
                    default:
                        break;
                }

                PlotList[0].IsSelected = true;
                // Percent is rounded to one decimal and watts to three before being stored and
                // plotted.
                CurrentCalib = _laser.GetPowerCalData();
                foreach (var item in CurrentCalib) {
                    double percent = Math.Round(item.PowerPerc, precision1);
                    double watt = Math.Round(item.PowerWatt, precision3);
                    CurrentCalibData.Add(new PowerCalibData { PowerPerc = percent, PowerWatt = watt, Use = true });
                    observableValuesCurrent.Add(new ObservablePoint(percent, watt));
                }
            }
            catch (Exception e) {
                Log.E("Exception: " + e.Message, nameof(DrawCalibrationData));
            }
        }

        /// <summary>
        /// Marks the laser's current calibration method in the radio list and limits which options
        /// may be picked next. LUT disables both linear options. Each linear option enables LUT and
        /// disables the other linear option. If the method matches no Id, the list is left
        /// unchanged.
        /// </summary>
        private void UpdateCalibModelSelector() {
            // The laser reference is static on CalibRadioButton and shared by every entry, so it
            // is updated once here when the laser changed.
            if (!string.Equals(CalibRadioButton._laser.DeviceId, _laser.DeviceId)) {
                CalibRadioButton._laser = _laser;
            }
            string calibMethod = _laser.GetLaserPowerCalibMethod();

            foreach (var Calib in CalibModelList) {
                if (string.Equals(Calib.Id, calibMethod)) {
                    Calib.IsEnabledRadio = true;
                    Calib.IsSelected = true;
                    switch (Calib.Id) {
                        case "LUT":
                            CalibModelList[0].IsEnabledRadio = false;
                            CalibModelList[1].IsEnabledRadio = false;
                            break;
                        case "Lin1Seg":
                            CalibModelList[2].IsEnabledRadio = true;
                            CalibModelList[1].IsEnabledRadio = false;
                            break;
                        case "Lin2Seg":
                            CalibModelList[2].IsEnabledRadio = true;
                            CalibModelList[0].IsEnabledRadio = false;
                            break;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Reloads after SaveApply. It refreshes the sweep settings and the selector, then replots
        /// the stored table with watts on X as (watts, percent). Unlike DrawCalibrationData,
        /// percent is not rounded here. The switch also swaps every other series, so the new,
        /// processed and model points keep their relation to the reloaded table.
        /// </summary>
        private void RefreshCalibrationData() {
            try {
                StartDelay = _laser._rawConfig.StartDelay;
                MeasurementDelay = _laser._rawConfig.MeasureDelay;
                BeginPowerPerc = _laser._rawConfig.StartPower;
                EndPowerPerc = _laser._rawConfig.EndPower;
                MeasurementStepPerc = _laser._rawConfig.StepPerc;
                UpdateCalibModelSelector();

                observableValuesCurrent.Clear();
                CurrentCalibData.Clear();

                if (IsXAxisWatt == false) {
                    PlotAxesSwitch(null);
                }
                // Blocks the dispatcher thread for delayMSForGraph ms before the points are
                // refilled.
                Thread.Sleep(delayMSForGraph);

                List<(double PowerPerc, double PowerWatt)> CurrentCalib = _laser.GetPowerCalData();
                foreach (var item in CurrentCalib) {
                    var power = item.PowerPerc;
                    var watt = Math.Round(item.PowerWatt, precision3);

                    CurrentCalibData.Add(new PowerCalibData {
                        PowerPerc = power,
                        PowerWatt = watt,
                        Use = true,
                    });
                    observableValuesCurrent.Add(new ObservablePoint(watt, power));
                }
            }
            catch (Exception e) {
                Log.E("Exception: " + e.Message, nameof(RefreshCalibrationData));
            }
        }

        /// <summary>
        /// Runs only while the laser is active. It rebuilds the graph, reloads the table and makes
        /// sure the meter is active. Controls are re-enabled unless a measurement is still flagged
        /// as running.
        /// </summary>
        private void InitByLaserActivate() {
            if (_laser.IsActivated == true) {
                InitGraph(eInitBy.LaserActivate);
                DrawCalibrationData(eInitBy.LaserActivate);
                if (_pm30.IsActivated == false) {
                    _pm30.Activate();
                    PowerMeterInfo = "Activated";
                }
                if (IsLaserPowerMeasuring == false) SetControlEnable();
            }
        }

        /// <summary>
        /// Rebuilds the graph and the tables for the newly selected laser and activates the meter
        /// if needed. When that laser is inactive nothing is reloaded, and only IsModelSolved is
        /// cleared.
        /// </summary>
        private void InitByLaserChange() {
            if (_laser.IsActivated == true) {
                InitGraph(eInitBy.LaserChange);
                DrawCalibrationData(eInitBy.LaserChange);
                if (_pm30.IsActivated == false) {
                    _pm30.Activate();
                    PowerMeterInfo = "Activated";
                }
            }
            IsModelSolved = false;
        }

        /// <summary>
        /// Leaves the graph as it is and loads the stored table only if none is loaded yet. It
        /// activates the meter and, when no measurement is running, enables the controls.
        /// </summary>
        private void InitByVisibleChange() {
            InitGraph(eInitBy.VisibleChange);
            if (CurrentCalibData.Count == 0) {
                DrawCalibrationData(eInitBy.VisibleChange);
            }

            if (_pm30.IsActivated == false) {
                _pm30.Activate();
                PowerMeterInfo = "Activated";
            }
            if (IsLaserPowerMeasuring == false) SetControlEnable();
        }

        /// <summary>
        /// For activation and laser change, deselects every plot and empties all four point lists.
        /// It then resets to percent on X; because the lists are already empty, only the flag and
        /// titles change. The visible-change case does nothing.
        /// </summary>
        private void InitGraph(eInitBy condition) {
            switch (condition) {
                case eInitBy.LaserActivate:
                case eInitBy.LaserChange:
                    foreach (var item in PlotList) item.IsSelected = false;
                    observableValuesCurrent.Clear();
                    observableValuesNew.Clear();
                    observableValuesPreProcessing.Clear();
                    observableValuesEstimatedModel.Clear();
                    if (IsXAxisWatt) {
                        PlotAxesSwitch(null);
                    }
                    Log.V("Graph is cleared", nameof(InitGraph));
                    Thread.Sleep(delayMSForGraph);
                    break;

                case eInitBy.VisibleChange:
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Handles a config update for the bound laser. Active: enables the view and rebuilds it if
        /// visible. Inactive: disables the view, and only when hidden also clears the graph and
        /// both tables.
        /// </summary>
        private void OnLaserDeviceActiveChanged() {
            if (_laser.IsActivated == true) {
                IsEnabled = true;
                if (IsVisible == true) {
                    InitByLaserActivate();
                }
            }
            else {
                IsEnabled = false;
                if (IsVisible == false) {
                    InitGraph(eInitBy.LaserActivate);
                    if (NewCalibData.Count != 0) NewCalibData.Clear();
                    if (CurrentCalibData.Count != 0) CurrentCalibData.Clear();
                }
            }
        }

        private void OnPowerMeterDeviceActiveChanged() {
            if (_pm30.IsActivated == true) {
                PowerMeterInfo = "Activated";
            }
            else {
                PowerMeterInfo = "Not activated";
            }
        }



        #region MonitorTimer

        /// <summary>
        /// One timer tick. Nothing is polled while the laser is inactive, so a running measurement
        /// pauses as well. The meter is read before the state machine so each sample uses this
        /// tick's reading.
        /// </summary>
        private void OnMonitoring(object sender, EventArgs e) {
            if (_laser.IsActivated == false) {
                return;
            }

            UpdateActualLaserPower();
            UpdatePowerMeter();
            LaserPowerMeasuring();

            if (_isLUKASTEST_TimerInterval == true) {
                System.Diagnostics.Debug.WriteLine($"OnMonitoring: {_swTest.ElapsedMilliseconds} [ms] elapsed"); _swTest.Restart();
            }

        }


        /// <summary>
        /// Runs on the dispatcher and awaits between steps. It locks the controls, clears the new
        /// data and fit, resets percent onto X, sets the timer to MeasurementDelay and drives the
        /// laser to BeginPowerPerc. After StartDelay ms it arms the state machine. Ticks during the
        /// awaits find no measurement flagged and only hold the phase at Idle.
        /// </summary>
        private async void LaserPowerMeasureStart(object obj) {
            // A measurement needs an active meter and a non-empty status text.
            if (_pm30.IsActivated == false || PowerMeterInfo.Length < 1) {
                Log.E("PowerMeter Connection Error", nameof(LaserPowerMeasureStart));
                return;
            }

            SetControlEnable(false);

            int _index = 0;
            foreach (var item in PlotList) {
                if (_index > 1) item.IsSelected = false;
                _index++;
            }
            observableValuesNew.Clear();
            observableValuesPreProcessing.Clear();
            observableValuesEstimatedModel.Clear();
            IsModelSolved = false;
            Array.Clear(_estModelParamA);
            Array.Clear(_estModelParamB);
            if (IsXAxisWatt) {
                PlotAxesSwitch(null);
            }

            MonitorTimer.Interval = TimeSpan.FromMilliseconds(MeasurementDelay);

            await Task.Delay(delayMSForGraph);

            NewCalibData.Clear();

            LaserTargetPower = BeginPowerPerc;
            _laser.SetOutputPower(LaserTargetPower);
            await Task.Delay(StartDelay);

            // From here each step takes two ticks. Init sets the output and the next tick records
            // a sample, so each reading is taken one MeasurementDelay after its output was set.
            powerCalibPhase = ePowerCalibPhase.Init;
            SetMenuEnable(false);
            IsLaserPowerMeasuring = true;
        }
        /// <summary>
        /// Asks the main window, by published event, to enable or disable its menu for the duration
        /// of a measurement.
        /// </summary>
        private void SetMenuEnable(bool IsEnabled) {
            _aurora.EventPublisher.Publish(new EventMessage("", "AURORA_REQ_MAIN_MENU_ENABLE", IsEnabled));
        }

        /// <summary>
        /// Stops a measurement cooperatively. It first polls every delayForTimer ms until a
        /// measurement is flagged as running, so a stop pressed during the start's delays takes
        /// effect once the start finishes. It then clears the flag and waits until a tick has
        /// returned the phase to Idle. Only after that is the output set to zero, so no tick raises
        /// the power afterwards. The wait relies on the timer still ticking.
        /// </summary>
        private async void LaserPowerMeasureStop(object obj) {
            IsLaserPowerMeasureStopEnabled = false;
            while (IsLaserPowerMeasuring == false) await Task.Delay(delayForTimer);

            if (IsLaserPowerMeasuring) {
                IsLaserPowerMeasuring = false;
                while (powerCalibPhase != ePowerCalibPhase.Idle) await Task.Delay(delayForTimer);
                LaserTargetPower = 0.0;
                _laser.SetOutputPower(LaserTargetPower);
                SetMenuEnable(true);
            }

            MonitorTimer.Interval = TimeSpan.FromMilliseconds(delayForTimer);
            IsLaserTargetPowerWattSetEnabled = IsLaserTargetPowerSetEnabled = true;
            IsLaserPowerMeasureStopEnabled = IsLaserPowerMeasureStartEnabled = true;
            // The net result of the previous line and this one is that stop is disabled and start
            // is enabled.
            IsLaserPowerMeasureStopEnabled = false;
            SetControlEnable();

            powerCalibPhase = ePowerCalibPhase.Idle;
        }

        /// <summary>
        /// Advances the measurement one step per tick. Example with Begin 0, End 100 and Step 10:
        /// Init sets 0 %, then Collecting records (0, meter), LaserPowerSet moves to 10 %, and so
        /// on until the sample at 100 % meets the end check. The next tick runs Finish. A meter
        /// that drops out jumps straight to Finish, whatever the phase.
        /// </summary>
        private void LaserPowerMeasuring() {
            if (IsLaserPowerMeasuring == false) {
                powerCalibPhase = ePowerCalibPhase.Idle;
                return;
            }
            if (_pm30.IsActivated == false) {
                Log.E("PowerMeter is not activated", nameof(LaserPowerMeasuring));
                powerCalibPhase = ePowerCalibPhase.Finish;
            }
            else {
                // The sample keeps the meter reading taken earlier in this same tick.
                fPowerMeterValue = Math.Round(PowerMeterWatt, precision3);
            }

            switch (powerCalibPhase) {
                case ePowerCalibPhase.Idle:
                    break;
                case ePowerCalibPhase.Init:
                    PlotList[1].IsSelected = true;
                    LaserTargetPower = BeginPowerPerc;
                    _laser.SetOutputPower(LaserTargetPower);
                    powerCalibPhase = ePowerCalibPhase.Collecting;
                    break;

                case ePowerCalibPhase.Collecting:

                    NewCalibData.Add(new PowerCalibData {
                        PowerPerc = LaserTargetPower,
                        PowerWatt = fPowerMeterValue,
                        Use = true,
                    });
                    NewSelectedIndex++;
                    observableValuesNew.Add(new ObservablePoint(LaserTargetPower, fPowerMeterValue));

                    // The target is rounded to one decimal before the comparison, and EPS5 absorbs
                    // floating error so a value such as 99.99999 still ends the sweep.
                    if (Math.Round(LaserTargetPower, precision1) + EPS5 >= EndPowerPerc) powerCalibPhase = ePowerCalibPhase.Finish;
                    else powerCalibPhase = ePowerCalibPhase.LaserPowerSet;
                    break;

                case ePowerCalibPhase.LaserPowerSet:
                    LaserTargetPower = Math.Round(LaserTargetPower + MeasurementStepPerc, precision1);
                    _laser.SetOutputPower(LaserTargetPower);
                    powerCalibPhase = ePowerCalibPhase.Collecting;
                    break;

                // Turns the laser off, unlocks the controls and restores the idle interval. The
                // flag and menu are handled only if the stop command has not already cleared them.
                case ePowerCalibPhase.Finish:
                    _laser.SetOutputPower(0.0);
                    SetControlEnable();
                    powerCalibPhase = ePowerCalibPhase.Idle;
                    MonitorTimer.Interval = TimeSpan.FromMilliseconds(delayForTimer);
                    if (IsLaserPowerMeasuring == true) {
                        SetMenuEnable(true);
                        IsLaserPowerMeasuring = false;
                    }                    
                    break;
                default:
                    break;
            }
        }

        private void UpdateActualLaserPower() {
            if (!_laser.IsNetworkError()) {
                _laser.Update();
                STRUCT_STATUS_REGISTER status = _laser.GetLaserStatusInfo();
                // The status register value is scaled by 0.1 before display. A network error shows
                // 0 instead of reading the laser.
                LaserActualPower = status.PowerValue * 0.1;
            }
            else {
                LaserActualPower = 0.0;
            }
        }

        /// <summary>
        /// Reads the meter when it is active and has no comm error, applying a pending zero request
        /// first. In simulation it first feeds the meter the watt equivalent of the laser's actual
        /// power. On failure it shows 0 W and a status text. Every 4000 ms since the last good read
        /// or attempt, it activates the meter again or tries a reconnect.
        /// </summary>
        private void UpdatePowerMeter() {
            if (_swMonitor.IsRunning == false) _swMonitor.Restart();
            if (_pm30.IsActivated == true && _pm30.IsCommError == false) {
                // Zeroing is not offered while a measurement runs.
                IsPowerMeterZeroEnabled = (IsLaserPowerMeasuring == true) ? false : true;
                if (_setPowerMeterZero == true) {
                    _pm30.SetZero();
                    _setPowerMeterZero = false;
                }
                if (_pm30.IsSimul) {
                    var target = _laser.Power2Watt(LaserActualPower);
                    _pm30.SimSetActualPowerWatt(target);
                }
                _pm30.Measure(out double measuredWatt);
                PowerMeterWatt = measuredWatt;
                _swMonitor.Restart();
            }
            else {
                PowerMeterWatt = 0.0;
                IsPowerMeterZeroEnabled = false;
                if (_pm30.IsActivated == false) {
                    PowerMeterInfo = "Not activated";
                }
                else {
                    PowerMeterInfo = "ComPort Error";
                }
                // Retries are spaced by the stopwatch, so with 1000 ms ticks an attempt happens
                // about every fourth tick.
                if (_swMonitor.ElapsedMilliseconds >= 4000) {
                    if (_pm30.IsActivated == false) {
                        _pm30.Activate();
                        PowerMeterInfo = "Activated";
                    }
                    else {
                        bool rst = _pm30.Reconnect();
                        if (rst == true) {
                            PowerMeterInfo = "Activated";
                            Log.I("ResetComPortError success", nameof(UpdatePowerMeter));
                        }
                        else {
                            Log.E("ResetComPortError failed", nameof(UpdatePowerMeter));
                        }
                    }
                    _swMonitor.Restart();
                }
            }
        }
        #endregion

        /// <summary>
        /// Showing the view loads data for an active laser and starts the timer. Hiding it stops
        /// the timer and both stopwatches and deactivates the meter. While hidden, a running
        /// measurement does not advance.
        /// </summary>
        private void VisibleChanged(object obj) {
            IsVisible = (bool)obj;
            if (IsVisible == true) {
                Log.D("Visible: True", nameof(VisibleChanged));
                if (_laser.IsActivated == true) {
                    InitByVisibleChange();
                }
                // InitByVisibleChange activates the meter only for an active laser. Otherwise the
                // status text is set here.
                if (_pm30.IsActivated == false) PowerMeterInfo = "Not activated";

                if (MonitorTimer.IsEnabled == false) {
                    MonitorTimer.Start();
                }
            }
            else {
                Log.D("Visible: False", nameof(VisibleChanged));
                if (MonitorTimer.IsEnabled == true) {
                    MonitorTimer.Stop();
                }
                if (_swMonitor.IsRunning == true) _swMonitor.Stop();
                if (_swTest.IsRunning == true) _swTest.Stop();
                if (_pm30.IsActivated == true) {
                    _pm30.Deactivate();
                    PowerMeterInfo = "Not activated";
                    IsPowerMeterZeroEnabled = false;
                }
            }
        }

        private void LaserTargetPowerWattSet(object obj) {
            // Converts the requested watts to percent with the laser's own conversion, so the
            // percent field shows what is actually sent.
            LaserTargetPower = _laser.Watt2Power(LaserTargetPowerWatt);
            _laser.SetOutputPower(LaserTargetPower);
            Log.I($"[{_laser.DeviceId}] : [{LaserTargetPowerWatt:f1} [W] ({LaserTargetPower:f1} [%])]", nameof(LaserTargetPowerWattSet));
        }
        private void LaserTargetPowerSet(object obj) {
            _laser.SetOutputPower(LaserTargetPower);
            Log.I($"[{_laser.DeviceId}] : [{LaserTargetPower:f1}]", nameof(LaserTargetPowerSet));
        }

        /// <summary>
        /// Switches between the idle layout (true) and the measuring layout (false). Only the
        /// measuring layout also clears CanEstimation. Enabling leaves it for the region and
        /// segment checks to set.
        /// </summary>
        private void SetControlEnable(bool IsEnable = true) {
            if (IsEnable) {
                IsLaserTargetPowerSetEnabled = IsLaserTargetPowerWattSetEnabled = true;
                IsLaserPowerMeasureStartEnabled = true;
                IsLaserPowerMeasureStopEnabled = false;
                IsLaserDeviceSwitchEnabled = IsSaveAsCSVEnabled = IsSaveApplyEnabled = IsSegmentToggleSwitchEnabled = IsThresholdSetEnabled = true;
                IsAxesSwitchEnabled = true;
                IsCopyFromCurrent2NewEnabled = true;
            }
            else {
                IsLaserTargetPowerSetEnabled = IsLaserTargetPowerWattSetEnabled = false;
                IsLaserPowerMeasureStartEnabled = false;
                IsLaserPowerMeasureStopEnabled = true;
                IsLaserDeviceSwitchEnabled = IsSaveAsCSVEnabled = IsSaveApplyEnabled = IsSegmentToggleSwitchEnabled = IsThresholdSetEnabled = false;
                IsAxesSwitchEnabled = false;
                IsCopyFromCurrent2NewEnabled = false;
                CanEstimation = false;
            }
        }
    }
}
