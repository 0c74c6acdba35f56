/*
 * Code-behind that creates the laser controller view model for a device and recipe, makes it the
 * data context, and limits typed text to digits in text boxes that use its input handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace TalnoTec.Amplitude
{
    using Aurora;
    using Aurora.Api;
    using Aurora.View;

    /// <summary>
    /// UCLaserController.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCLaserController : UserControl
    {
        UCLaserControllerViewModel m_ViewModel = null;
        
        public UCLaserController(IAuroraEnvironment auroraEnv, string deviceId, string recipeId)
        {
            InitializeComponent();

            m_ViewModel = new UCLaserControllerViewModel(auroraEnv, deviceId, recipeId);
            this.DataContext = m_ViewModel;
            // Visibility pauses and resumes the view model's monitoring timer.
            IsVisibleChanged += (s, e) => m_ViewModel.CMD_VisibleChanged.Execute(e.NewValue);
        }
        
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any run of non-digits matches, and a match sets Handled, which drops that input: "7"
            // is kept, while "-" or "." is rejected.
            Regex re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }

    }
}
