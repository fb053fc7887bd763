/*
 * Sends view-document messages over the bridge and checks the viewer page and the true or false
 * result the app sends back. A second test calls the view model's DownloadAndConvert by reflection
 * with a web page URL.
 */
using System;
using System.Linq;
using System.Reflection;
using Thread.Xamarin.ViewModels;
using Xunit;

namespace Thread.Tests.App
{
    public class DocumentTests
    {
        /// <summary>
        /// The trailing wait holds the script until the app's view-document answer is printed, so
        /// each request is answered before the next is sent.
        /// </summary>
        private static string ViewDocument(string url, string description) => DeviceRun.Js(
            $$"""{"action":"view-document","url":"{{url}}","description":"{{description}}","authorization":"Bearer token","organization":"org-1"}""") +
            "wait view-document 30\n";

        [Fact]
        public void View_document_shows_a_pdf_and_answers_false_for_a_word_file_or_an_unreachable_url()
        {
            var output = new DeviceRun().Run(DeviceRun.ToMainPage() + "wait (cookies: 1) 30\n" +
                ViewDocument("https://app.example/docs/sample.pdf", "Sample PDF") + "wait page: DocViewerPage 30\nshow\nback\nwait page: MainPage 30\n" +
                ViewDocument("https://app.example/docs/sample.docx", "Sample Word") +
                ViewDocument("https://app.example:9/docs/sample.pdf", "Nowhere") + "show\n");
            var shows = DeviceRun.Shows(output);
            var answers = output.Split('\n').Where(line => line.Contains("new CustomEvent(\"view-document\", { detail: \"{\\\"result\\\":")).ToArray();

            Assert.Equal("page: DocViewerPage \"Sample PDF\"\nlabel: Syncfusion licence not valid: the document cannot be shown.", shows[0]);
            // Only the PDF opens: the Word file and the URL on port 9 both answer false.
            Assert.Equal(new[] { true, false, false }, answers.Select(answer => answer.Contains("{\\\"result\\\":true}")));
            Assert.StartsWith("page: MainPage\n", shows[1]);
        }

        [Fact]
        public void A_web_page_is_no_document_type()
        {
            var convert = typeof(ViewDocumentMessage).Assembly.GetType("Thread.Xamarin.ViewModels.DocViewerViewModel").GetMethod("DownloadAndConvert");
            // The web app's pages come as text/html; charset=utf-8.
            var message = new ViewDocumentMessage { Url = "https://app.example/people", Authorization = "Bearer token", Organization = "org-1" };

            // Invoke is given null as its target, as the method is static, and wraps whatever the
            // method throws in a TargetInvocationException.
            var error = Assert.Throws<TargetInvocationException>(() => convert.Invoke(null, new object[] { message }));
            Assert.IsType<InvalidOperationException>(error.InnerException);
        }
    }
}
