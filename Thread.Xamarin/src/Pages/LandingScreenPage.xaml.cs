/*
 * A Xamarin.Forms page whose content and layout come entirely from its XAML-compiled markup.
 */
using Thread.Xamarin.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Thread.Xamarin.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandingScreenPage : ContentPage
    {
        public LandingScreenPage()
        {
            // Builds the controls declared in the XAML; without this call the page stays empty.
            InitializeComponent();
        }
    }
}
