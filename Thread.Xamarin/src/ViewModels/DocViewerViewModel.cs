/*
 * Turns a remote document into a PDF stream for display and holds the title and stream that the
 * viewer page binds to. DownloadAndConvert fetches the file with authorization and organization
 * headers and buffers the body into memory. It then picks a path from the response Content-Type:
 * PDFs are returned as they are, word-processing formats go through the DocIO renderer and
 * presentation formats go through the presentation converter. Init only reads a message's
 * description and stream and downloads nothing itself.
 */
using FreshMvvm;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIORenderer;
using Syncfusion.OfficeChart;
using Syncfusion.Pdf;
using Syncfusion.Presentation;
using Syncfusion.PresentationToPdfConverter;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace Thread.Xamarin.ViewModels
{
    internal class DocViewerViewModel : FreshBasePageModel
    {
        private string _title;
        private Stream _pdfDocumentStream;

        public DocViewerViewModel()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public override void Init(object initData)
        {
            // Any other kind of initData, including null, leaves Title and PdfDocumentStream
            // unset.
            if (initData is ViewDocumentMessage message)
            {
                Title = message.Description;
                PdfDocumentStream = message.PdfStream;
            }
        }

        public static Stream DownloadAndConvert(ViewDocumentMessage message)
        {
            using var webClient = new WebClient
            {
                Headers =
                {
                    { "authorization", message.Authorization },
                    { "organization", message.Organization }
                }
            };

            var fileUri = new Uri(message.Url);
            using var dataStream = webClient.OpenRead(fileUri);

            // WebClient overrides some states on the data stream so this should be copied before doing anything else
            var dataStreamClone = new MemoryStream();
            dataStream.CopyTo(dataStreamClone);
            // Rewinding to 0 lets the converters or the caller read the copied body from its
            // start.
            dataStreamClone.Position = 0;

            // The header must equal one of these strings exactly. A value carrying parameters such
            // as a charset, or a missing header, falls to the default case and throws.
            switch (webClient.ResponseHeaders["Content-Type"])
            {
                case "application/pdf":
                    return dataStreamClone;
                case "application/msword":
                case "application/vnd.openxmlformats-officedocument.wordprocessingml.document":
                case "application/vnd.oasis.opendocument.text":
                case "application/rtf":

                    return ConvertWordToPdf(dataStreamClone);
                case "application/vnd.ms-powerpoint":
                case "application/vnd.openxmlformats-officedocument.presentationml.presentation":
                case "application/vnd.oasis.opendocument.presentation":


                    return ConvertPowerpointToPdf(dataStreamClone);
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// The Word document, renderer and PDF are disposed on return, but the MemoryStream is not,
        /// so the caller owns the returned stream, which starts at position 0.
        /// </summary>
        private static Stream ConvertWordToPdf(Stream docStream)
        {
            using (var wordDocument = new WordDocument(docStream, Syncfusion.DocIO.FormatType.Automatic))
            {
                using (var docIORenderer = new DocIORenderer())
                {
                    // Charts embedded in the document are rasterized as JPEG images in the PDF.
                    docIORenderer.Settings.ChartRenderingOptions.ImageFormat = ExportImageFormat.Jpeg;

                    using (var pdfData = docIORenderer.ConvertToPDF(wordDocument))
                    {
                        var stream = new MemoryStream();

                        pdfData.Save(stream);
                        stream.Position = 0;

                        return stream;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as ConvertWordToPdf: the opened presentation and PDF document
        /// are disposed, and the caller owns the rewound MemoryStream.
        /// </summary>
        private static Stream ConvertPowerpointToPdf(Stream docStream)
        {
            using (var openedPpt = Presentation.Open(docStream))
            {
                using (PdfDocument doc = PresentationToPdfConverter.Convert(openedPpt))
                {
                    var stream = new MemoryStream();

                    doc.Save(stream);
                    stream.Position = 0;

                    return stream;
                }
            }
        }

        public Stream PdfDocumentStream
        {
            get => _pdfDocumentStream;
            set
            {
                // Stream does not override Equals, so this compares references and only assigning
                // a different stream object notifies.
                if (Equals(_pdfDocumentStream, value)) return;
                _pdfDocumentStream = value;
                NotifyPropertyChanged("PdfDocumentStream");
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
