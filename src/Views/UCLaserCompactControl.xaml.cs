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
        }
    }
}
