/*
 * A Xamarin.Forms page whose layout is defined in compiled XAML; the code-behind only builds it.
 */
using Thread.Xamarin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Thread.Xamarin.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HiddenConfigPage : ContentPage
    {
        public HiddenConfigPage ()
        {
            // Builds the XAML-defined elements; any named element is null until this call runs.
            InitializeComponent();
        }
    }
}
