using System.Windows.Controls;

namespace TalnoTec.Views
{
    /// <summary>
    /// UCLaserCompactControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCLaserCompactControl : UserControl
    {
        /// <summary>
        /// Code-behind only; the view's logic lives in UCLaserCompactControlViewModel.
        /// </summary>
        public UCLaserCompactControl()
        {
            InitializeComponent();
            // The DataContext comes from the host or the device panel; visibility starts and stops its timer.
            IsVisibleChanged += (s, e) => (DataContext as UCLaserCompactControlViewModel)?.CMD_VisibleChanged.Execute(e.NewValue);
        }
    }
}
