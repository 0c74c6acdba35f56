using AuroraIO;
using TalnoTec;
using System.Windows;
using System.Windows.Controls;

namespace TalnoTec.Coherent
{
    /// <summary>
    /// UCCoherentHyperRapidLaserDevice.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCCoherentHyperRapidLaserDevice : UserControl
    {
        public UCCoherentHyperRapidLaserDevice()
        {
            InitializeComponent();
            // The host sets the DataContext; visibility reaches the base view model's VisibleChanged.
            IsVisibleChanged += (s, e) => (DataContext as UCCoherentHyperRapidLaserDeviceViewModel)?.CMD_VisibleChanged.Execute(e.NewValue);
        }
    }
}
