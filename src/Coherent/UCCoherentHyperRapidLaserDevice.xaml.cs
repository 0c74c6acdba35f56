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
        /// <summary>
        /// An empty panel that only loads its XAML, an empty Grid.
        /// </summary>
        public UCCoherentHyperRapidLaserDevice()
        {
            InitializeComponent();
        }
    }
}
