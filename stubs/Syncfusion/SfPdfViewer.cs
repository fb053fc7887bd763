// Stand-in for the Syncfusion PDF viewer control: without a valid Syncfusion licence it shows a notice instead of
// the document it is given.
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class SfPdfViewer : ContentView
    {
        public static readonly BindableProperty InputFileStreamProperty =
            BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer));

        public SfPdfViewer()
        {
            Content = new Label { Text = "Syncfusion licence not valid: the document cannot be shown." };
        }

        public Stream InputFileStream
        {
            get => (Stream)GetValue(InputFileStreamProperty);
            set => SetValue(InputFileStreamProperty, value);
        }
    }
}
