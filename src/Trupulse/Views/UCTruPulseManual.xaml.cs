/*
 * Hosts the TruPulse manual-control view and binds it to a new view model built from the
 * environment and device id.
 */
using Aurora;
using System.Windows;
using System.Windows.Controls;

namespace TalnoTec.Trupulse.Views
{
    public partial class UCTruPulseManual : UserControl
    {
        private UCTruPulseManualViewModel _vm;

        public UCTruPulseManual(IAuroraEnvironment env, string deviceId)
        {
            InitializeComponent();

            DataContext = _vm = new UCTruPulseManualViewModel(env, deviceId);
        }

    }
}
