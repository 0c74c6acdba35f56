using System.Windows;
using System.Windows.Controls;

namespace TalnoTec.Welbelix
{
    /// <summary>
    /// Interaction logic for UCLaserMaint.xaml
    /// </summary>
    public partial class UCLaserMaint : UserControl
    {
        /// <summary>
        /// The caller supplies the view model, which becomes the DataContext for all bindings.
        /// </summary>
        public UCLaserMaint(UCLaserMaintViewModel vm)
        {
            InitializeComponent();

            this.DataContext = vm;
            // Becoming visible makes the view model re-read the laser.
            IsVisibleChanged += (s, e) => vm.CMD_VisibleChanged.Execute(e.NewValue);
        }
    }
}
