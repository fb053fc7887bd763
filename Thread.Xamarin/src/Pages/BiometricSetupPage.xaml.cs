/*
 * A Xamarin.Forms page whose layout is defined in XAML that is compiled at build time.
 */
using FFImageLoading.Forms;
using Thread.Xamarin.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Thread.Xamarin.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BiometricSetupPage : ContentPage
    {
        public BiometricSetupPage()
        {
            // Builds the controls declared in XAML, so they exist only after this call returns.
            InitializeComponent();
        }
    }
}
