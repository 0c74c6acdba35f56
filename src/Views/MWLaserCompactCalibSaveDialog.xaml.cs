/*
 * Modal confirmation dialog for saving a compact-laser calibration, opened through static Show
 * overloads that pick a constructor, show the window over a parent with DialogUtil.ShowDlg and
 * return the Result that the button handlers set. Every constructor chains to the title-only one,
 * which hides the message text and the content border and defaults the result to Negative, so each
 * overload reveals only the parts it fills. The power-model overload also enables the three model
 * radio buttons, and the radio check handler writes the chosen model into the static
 * ResultCalibType, which callers read after Show returns.
 */
using Aurora.Api.Control;
using TalnoTec.Coherent;
using MahApps.Metro.Controls;
using MathNet.Numerics.RootFinding;
using System.Windows;
using System.Windows.Controls;

namespace TalnoTec.Views
{
    public partial class MWLaserCompactCalibSaveDialog : MetroWindow
    {
        public enum Result { NAN, Affirmative, Negative }
        public enum Type { Affirmative, AffirmativeAndNegative }

        public string Message { get; private set; }

        public Visibility MessageVisiblility => Message == null ? Visibility.Collapsed : Visibility.Visible;

        public Visibility ControlVisiblility { get; private set; }

        private Result mResult;

        /// <summary>
        /// Static, so it is shared by every dialog instance and keeps its last value after the
        /// window closes; if no radio ends up checked, an earlier dialog's choice remains.
        /// </summary>
        public static ePowerModelCalib ResultCalibType {
            get; private set;
        }

        protected MWLaserCompactCalibSaveDialog(string title, Type dlgType) {
            InitializeComponent();
            mTxtMessage.Visibility = Visibility.Collapsed;
            mBorderControl.Visibility = Visibility.Collapsed;
            // Negative is the default, so closing the window without pressing either button
            // reports Negative.
            mResult = Result.Negative;
            if (dlgType == Type.Affirmative)
                mBtnNagative.Visibility = Visibility.Collapsed;
            mTxtTitle.Text = title;
        }

        protected MWLaserCompactCalibSaveDialog(string title, string message, Type dlgType) : this(title, dlgType) {
            mTxtMessage.Text = message;
            mTxtMessage.Visibility = Visibility.Visible;
            Width = 350;
        }

        protected MWLaserCompactCalibSaveDialog(string title, string message, Type dlgType, stPowerModelEnable powerModelEnableInfo) : this(title, dlgType) {
            mTxtMessage.Text = message;
            mTxtMessage.Visibility = Visibility.Visible;

            rbLUT.IsEnabled = powerModelEnableInfo.IsLUTEnable;
            rbLin1Seg.IsEnabled = powerModelEnableInfo.IsLin1SegEnable;
            rbLin2Seg.IsEnabled = powerModelEnableInfo.IsLin2SegEnable;
            // Preference order is Lin2Seg, then Lin1Seg, then LUT: with all three enabled Lin2Seg
            // is checked, with only LUT enabled LUT is checked, and with none enabled nothing is
            // checked.
            if (rbLin2Seg.IsEnabled) {
                rbLin2Seg.IsChecked = true;
            } else if (rbLin1Seg.IsEnabled) {
                rbLin1Seg.IsChecked = true;
            } else if (rbLUT.IsEnabled) {
                rbLUT.IsChecked = true;
            }
            Width = 350;
        }

        protected MWLaserCompactCalibSaveDialog(string title, ContentControl control, Type dlgType) : this(title, dlgType) {
            mBorderControl.Child = control;
            mBorderControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns whatever mResult holds once ShowDlg returns; the button handlers set it just
        /// before calling Close.
        /// </summary>
        private Result Show(Window parent) {
            DialogUtil.ShowDlg(this, parent);
            return mResult;
        }

        public static Result Show(Window parent, string title, string message, Type dialogType = Type.Affirmative) {
            return new MWLaserCompactCalibSaveDialog(title, message, dialogType).Show(parent);
        }

        public static Result Show(Window parent, string title, string message, Type dialogType , stPowerModelEnable powerModelEnableInfo) {
            return new MWLaserCompactCalibSaveDialog(title, message, dialogType, powerModelEnableInfo).Show(parent);
        }

        /// <summary>
        /// Sizes the window to the hosted control instead of using the fixed 350 width that the
        /// message overloads set.
        /// </summary>
        public static Result Show(Window parent, string title, ContentControl control, Type dialogType = Type.Affirmative) {
            return new MWLaserCompactCalibSaveDialog(title, control, dialogType) { SizeToContent = SizeToContent.WidthAndHeight }.Show(parent);
        }

        private void Click_Nagative(object sender, RoutedEventArgs e) {
            mResult = Result.Negative;
            Close();
        }

        private void Click_Positive(object sender, RoutedEventArgs e) {
            mResult = Result.Affirmative;
            Close();
        }

        private void HandleCalibSelectorCheck(object sender, RoutedEventArgs e)
        {
            // Matches the radio's Content text against the enum member names; the cast requires
            // Content to be a string, and text that matches no name leaves ResultCalibType
            // unchanged.
            string content = (string)(sender as RadioButton).Content;
            if (content == ePowerModelCalib.LUT.ToString()) {
                ResultCalibType = ePowerModelCalib.LUT;
            } else if (content == ePowerModelCalib.Lin1Seg.ToString()) {
                ResultCalibType = ePowerModelCalib.Lin1Seg;
            } else if (content == ePowerModelCalib.Lin2Seg.ToString()) {
                ResultCalibType = ePowerModelCalib.Lin2Seg;
            }
        }
    }
}
