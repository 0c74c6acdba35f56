/*
 * Shows the laser compact calibration save dialog with a localized title and message, and returns
 * true for every result except Negative. The calibration type chosen in the dialog is then read
 * from ResultCalibType.
 */
using Aurora;
using Aurora.View;
using System;
using System.Windows;

namespace TalnoTec.Views
{
    public class MessageUtilLaserCompact
    {
        public static bool ShowYesNoMessageDialogWireLaserCalib(string title, string message, stPowerModelEnable powerModelEnableInfo)
        {
            string strTitle = Application.Current.FindStrToken(title, true, "뭔가 잘못했어!");
            string strMessage = Application.Current.FindStrToken(message, true, "뭔가 잘못했어!");

            MWLaserCompactCalibSaveDialog.Result ret = MWLaserCompactCalibSaveDialog.Show(Application.Current.MainWindow, strTitle, strMessage, MWLaserCompactCalibSaveDialog.Type.AffirmativeAndNegative, powerModelEnableInfo);
            if (ret == MWLaserCompactCalibSaveDialog.Result.Negative)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads a static value on the dialog type, so read it after
        /// ShowYesNoMessageDialogWireLaserCalib has returned.
        /// </summary>
        public static ePowerModelCalib ResultCalibType { get => MWLaserCompactCalibSaveDialog.ResultCalibType; }
    }
}
