/*
 * Loads the page's compiled XAML, shows the navigation bar, and binds the page to a new cache
 * viewer view model.
 */
using Thread.Xamarin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Thread.Xamarin.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CacheViewerPage : ContentPage
	{
		public CacheViewerPage()
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, true);
			BindingContext = new CacheViewerViewModel();
		}
	}
}
