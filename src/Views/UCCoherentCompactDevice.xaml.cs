using System.Windows;
using System.Windows.Controls;

namespace TalnoTec.Views
{
    /// <summary>
    /// UCCoherentCompactDevice.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCCoherentCompactDevice : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this view has no logic of its own.
        /// </summary>
        public UCCoherentCompactDevice() {
            InitializeComponent();
        }
    }
}
