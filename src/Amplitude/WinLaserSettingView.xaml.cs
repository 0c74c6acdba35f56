/*
 * Hosts the laser settings window for one device id: it sets a new WinLaserSettingViewModel as the
 * data context and disposes it on close, which ends the view model's event subscription.
 */
using Aurora;
using System.Windows;

namespace TalnoTec.Amplitude
{
    /// <summary>
    /// WinLaserSettingView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WinLaserSettingView : Window
    {
        private WinLaserSettingViewModel m_ViewModel;
        public WinLaserSettingView(IAuroraEnvironment auroraEnv, string deviceId)
        {
            InitializeComponent();

            m_ViewModel = new WinLaserSettingViewModel(auroraEnv,  deviceId);
            DataContext = m_ViewModel;
            Closed += (s, e) => m_ViewModel.Dispose();
        }
    }
}
