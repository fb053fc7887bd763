/*
 * Shows its XAML-defined content, and pressing back logs the user out and restarts the app instead
 * of navigating back.
 */
using System.Threading.Tasks;
using Thread.Xamarin.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Thread.Xamarin.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinCodePage : ContentPage
    {
        public PinCodePage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            Task.Run(async () => await RestartAppHelper.LogoutAndRestartApplication(false));
            // Returns true at once to cancel default back navigation while the restart task runs
            // unawaited.
            return true;
        }
    }
}
