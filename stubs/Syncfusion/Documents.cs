// Stand-in for the Syncfusion document libraries (DocIO, Presentation, PDF and their converters): each refuses to
// run because the Syncfusion licence check never passes.
using System;
using System.IO;
using Syncfusion.Licensing;

namespace Syncfusion.DocIO
{
    public enum FormatType
    {
        Automatic
    }
}

namespace Syncfusion.DocIO.DLS
{
    public class WordDocument : IDisposable
    {
        /// <summary>
        /// Throws from Validate and ignores both arguments, unlike Syncfusion, whose constructor
        /// loads the document from the stream.
        /// </summary>
        public WordDocument(Stream stream, DocIO.FormatType formatType) => SyncfusionLicenseProvider.Validate();

        public void Dispose()
        {
        }
    }
}

namespace Syncfusion.OfficeChart
{
    public enum ExportImageFormat
    {
        Jpeg
    }
}

namespace Syncfusion.Pdf
{
    public class PdfDocument : IDisposable
    {
        internal PdfDocument()
        {
        }

        public void Save(Stream stream) => SyncfusionLicenseProvider.Validate();

        public void Dispose()
        {
        }
    }
}

namespace Syncfusion.DocIORenderer
{
    public class DocIORenderer : IDisposable
    {
        public RendererSettings Settings { get; } = new RendererSettings();

        public Pdf.PdfDocument ConvertToPDF(DocIO.DLS.WordDocument document)
        {
            SyncfusionLicenseProvider.Validate();
            return new Pdf.PdfDocument();
        }

        public void Dispose()
        {
        }
    }

    public class RendererSettings
    {
        public ChartRenderingOptions ChartRenderingOptions { get; } = new ChartRenderingOptions();
    }

    public class ChartRenderingOptions
    {
        public OfficeChart.ExportImageFormat ImageFormat { get; set; }
    }
}

namespace Syncfusion.Presentation
{
    public interface IPresentation : IDisposable
    {
    }

    public static class Presentation
    {
        public static IPresentation Open(Stream stream)
        {
            SyncfusionLicenseProvider.Validate();
            // Validate throws before this null is returned, unlike Syncfusion, whose Open returns
            // the loaded presentation.
            return null;
        }
    }
}

namespace Syncfusion.PresentationToPdfConverter
{
    public static class PresentationToPdfConverter
    {
        public static Pdf.PdfDocument Convert(Presentation.IPresentation presentation)
        {
            SyncfusionLicenseProvider.Validate();
            return new Pdf.PdfDocument();
        }
    }
}
