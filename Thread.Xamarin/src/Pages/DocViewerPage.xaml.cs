using Syncfusion.SfPdfViewer.XForms;
using Thread.Xamarin.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Thread.Xamarin.Pages
{
	/// <summary>
	/// Page that shows the PDF document of its view model
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DocViewerPage : ContentPage
	{
		public DocViewerPage()
		{
			InitializeComponent();

			// Each page gets a new view model; the viewer's InputFileStream and page title bind to
			// it and show nothing until it supplies them.
			BindingContext = new DocViewerViewModel();
		}
	}
}
