/*
 * Code-behind for the laser calibration view, plus the small bindable types it uses:
 * percent-to-watt calibration points with a Use flag, check boxes that show or hide chart series,
 * radio items that switch the laser's power calibration method, and a struct of enable flags for
 * the three power models. The view forwards its visibility changes to the view model's command and
 * keeps a data grid's selected row scrolled into view.
 */
using TalnoTec.Coherent;
using System.Windows.Controls;

namespace TalnoTec.Views
{
    public partial class UCLaserCompactCalibration : UserControl
    {
        public UCLaserCompactCalibration() {
            InitializeComponent();
            // The boxed new visibility value goes to CMD_VisibleChanged; when DataContext is not a
            // UCLaserCompactCalibrationViewModel, nothing runs.
            IsVisibleChanged += (s, e) => (DataContext as UCLaserCompactCalibrationViewModel)?.CMD_VisibleChanged.Execute(e.NewValue);
        }

        private void SelectionItemChanged(object sender, SelectionChangedEventArgs e) {
            DataGrid grid = sender as DataGrid;
            if (grid != null && grid.SelectedItem != null) {
                grid.ScrollIntoView(grid.SelectedItem);
            }
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }

    public class PowerCalibData : Aurora.View.NotifyPropertyChangedBase
    {
        public double PowerPerc { get; set; }
        public double PowerWatt { get; set; }

        private bool _use = true;
        public bool Use {
            get { return _use; }
            set { SetProperty(ref _use, value); }
        }
    }

    public class PlotCheckBox : Aurora.View.NotifyPropertyChangedBase
    {
        private LiveChartsCore.ISeries _plotItem;

        private bool _isSelected = true;
        public bool IsSelected {
            get => _isSelected;
            set
            {
                // The series is touched only on a real change; because the field starts true, the
                // constructor's IsSelected = true leaves the series visibility as it was.
                if (_isSelected != value)
                {
                    _plotItem.IsVisible = value;
                    SetProperty(ref _isSelected, value);
                }
            }
        }

        public string PlotName { get; set; }
        public int      Index { get; set; }

        public PlotCheckBox(int index, string name, LiveChartsCore.ISeries plotItem)
        {
            Index = index;
            PlotName = name;
            _plotItem = plotItem;
            IsSelected = true;
        }
    }

    public class CalibRadioButton : Aurora.View.NotifyPropertyChangedBase
    {
        public string Id { get; set; }

        private bool _isEnabledRadio = false;
        public bool IsEnabledRadio {
            get => _isEnabledRadio;
            set { if (_isEnabledRadio != value) { _isEnabledRadio = value; NotifyPropertyChanged(); } }
        }

        private bool _isSelected;
        public bool IsSelected {
            get => _isSelected;
            set {
                if (_isSelected != value) {
                    _isSelected = value;
                    // Only selecting calls the laser, and clearing a selection sends nothing; the
                    // constructor's false assignment matches the default, so it sends nothing
                    // either.
                    if (_isSelected) {
                        _laser?.SetLaserPowerCalibMethod(Id);
                    }
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Static, so every item talks to the same laser: the last non-null laser passed to the
        /// four-argument constructor.
        /// </summary>
        public static LaserCompact _laser;

        public CalibRadioButton(string id) {
            Id = id;
            IsEnabledRadio = true;
            IsSelected = false;
        }

        public string Name { get; }

        public CalibRadioButton(string id, string name, LaserCompact laser, AuroraPowerMeter.PowerMeter powerMeter) : this(id) {
            Name = name;
            _laser = laser ?? _laser;
        }

    }

    public struct stPowerModelEnable
    {
        public bool IsLUTEnable { get; set; }
        public bool IsLin1SegEnable { get; set; }
        public bool IsLin2SegEnable { get; set; }

        public stPowerModelEnable(bool isLUTEnable, bool isLin1SegEnable, bool isLin2SegEnable) {
            IsLUTEnable  = isLUTEnable;
            IsLin1SegEnable = isLin1SegEnable;
            IsLin2SegEnable = isLin2SegEnable;
        }
    }
}
