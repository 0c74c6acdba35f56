using Aurora.Api;
using Microsoft.Win32;
using System.Windows.Controls;

namespace TalnoTec
{
    public partial class UCCoherentHyperRapidResourceMonitoring : UserControl
    {
        public UCCoherentHyperRapidResourceMonitoring()
        {
            InitializeComponent();
            // The host sets the DataContext; visibility reaches the base view model's VisibleChanged.
            IsVisibleChanged += (s, e) => (DataContext as Coherent.UCCoherentHyperRapidResourceMonitoringViewModel)?.CMD_VisibleChanged.Execute(e.NewValue);
        }
    }
}
