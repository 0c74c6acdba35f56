using Aurora.Api;
using Microsoft.Win32;
using System.Windows.Controls;

namespace TalnoTec
{
    public partial class UCCoherentHyperRapidResourceMonitoring : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML, so the panel shows an empty grid and binds to nothing.
        /// </summary>
        public UCCoherentHyperRapidResourceMonitoring()
        {
            InitializeComponent();
        }
    }
}
