/*
 * Tests printing, saving, merging, text extraction and page edits of PDFs. Printed jobs are
 * checked through the files cups-pdf writes after a time taken just before printing, and file
 * contents through pdftotext and pdfinfo. Page edits run inside the viewer when EventsAllowed is
 * set. Otherwise they go to the host as an action string through OnRequestAction and are carried
 * out by passing that string back to DoeRequestAction.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using DevExpress.XtraPdfViewer;
using MultiDocumentViewer;
using Xunit;

namespace AccessPDFViewer.Tests
{
    public class PdfTests : IDisposable
    {
        private readonly Host host = new Host();
        public void Dispose() => host.Dispose();

        private PdfViewer Shown => host.Part<PdfViewer>("pdfViewer1");

        /// <summary>
        /// Adds a sample PDF whose file name is also its title and key, so the tests select it by
        /// name.
        /// </summary>
        private string Show(string name, params string[] pages)
        {
            string pdf = Samples.Pdf(host.PathOf(name), pages);
            host.Viewer.AddFileToList(name, name, pdf, "");
            return pdf;
        }

        [Fact]
        public void PrintDocument_SendsEveryPageToThePrinter()
        {
            Show("print.pdf", "een", "twee", "drie");
            // Taken before printing, so only this job's output is counted.
            var before = DateTime.UtcNow;
            Assert.True(host.Viewer.PrintDocument());
            string printed = Samples.PrintedPdf(before);
            Assert.Equal(3, Samples.PageCount(printed));
        }

        [Fact]
        public void PrintPDFDocument_ToANamedPrinter_AndPrintHTMLDocument()
        {
            string pdf = Samples.Pdf(host.PathOf("p.pdf"), "a", "b");
            var before = DateTime.UtcNow;
            Assert.True(host.Viewer.PrintPDFDocument(pdf, "PDF"));
            Assert.Equal(2, Samples.PageCount(Samples.PrintedPdf(before)));
            // A file that does not exist makes the call return false.
            Assert.False(host.Viewer.PrintPDFDocument(host.PathOf("geen.pdf")));

            before = DateTime.UtcNow;
            Assert.True(host.Viewer.PrintHTMLDocument("<p>Brief</p>", "", "", "", ""));
            Assert.Equal(1, Samples.PageCount(Samples.PrintedPdf(before)));
        }

        [Fact]
        public void PrintPDFStream_SendsTheFirstSheetAndTheRestAsTwoJobs()
        {
            var viewer = (MultiDocViewer)host.Inner;
            using (var stream = new MemoryStream(File.ReadAllBytes(Samples.Pdf(host.PathOf("five.pdf"), "1", "2", "3", "4", "5"))))
            {
                var before = DateTime.UtcNow;
                // Five pages go out as two jobs of 1 and 4 pages. PrintedPdfs returns them oldest
                // first, so the single sheet comes first.
                viewer.PrintPDFStream(stream, "PDF", false, "Lade 2", "Lade 1");
                Assert.Equal(new[] { 1, 4 }, Samples.PrintedPdfs(before, 2).Select(Samples.PageCount));
            }
        }

        [Fact]
        public void SaveDocument_WritesTheShownPdf()
        {
            Show("bron.pdf", "inhoud");
            string target = host.PathOf("kopie.pdf");
            Assert.True(host.Viewer.SaveDocument(target));
            Assert.Equal("inhoud", Samples.PdfPages(target)[0]);
        }

        [Fact]
        public void CombinePDFsAndCombineFiles_MergeIntoOnePdf()
        {
            string a = Samples.Pdf(host.PathOf("a.pdf"), "A1", "A2");
            string b = Samples.Pdf(host.PathOf("b.pdf"), "B1");
            string html = host.PathOf("c.html");
            File.WriteAllText(html, "<html><body><p>HTML pagina</p></body></html>");

            // The output gets the .pdf extension in place of the one given, and the reply
            // "1|samen" carries its base name. The HTML file adds a fourth page after the three
            // PDF pages.
            Assert.Equal("1|samen", host.Viewer.CombineFiles(new[] { a, b, html }, host.PathOf("samen.docx")));
            var pages = Samples.PdfPages(host.PathOf("samen.pdf"));
            Assert.Equal(new[] { "A1", "A2", "B1" }, pages.Take(3));
            Assert.Contains("HTML pagina", pages[3]);

            host.Viewer.AddFileToList("A", "a", a, "");
            host.Viewer.AddFileToList("B", "b", b, "");
            // CombinePDFs takes list keys and keeps their order, so b's page comes before a's two.
            Assert.Equal("1|lijst", host.Viewer.CombinePDFs(new[] { "b", "a" }, host.PathOf("lijst.pdf")));
            Assert.Equal(new[] { "B1", "A1", "A2" }, Samples.PdfPages(host.PathOf("lijst.pdf")));
        }

        [Fact]
        public void TextPageCountAndPageText()
        {
            string pdf = Samples.Pdf(host.PathOf("t.pdf"), "Alfa", "Beta");
            Assert.Contains("Beta", host.Viewer.TextFromPdf(pdf));
            Assert.Equal(2, host.Viewer.GetPageCount(pdf));
            // A missing file counts 0 pages, and a page past the last gives empty text.
            Assert.Equal(0, host.Viewer.GetPageCount(host.PathOf("geen.pdf")));
            Assert.Equal("Beta", host.Viewer.GetPageText(pdf, 2).Trim());
            Assert.Equal("", host.Viewer.GetPageText(pdf, 3));

            host.Viewer.AddFileToList("Tekst", "t", pdf, "");
            Assert.Equal("", host.Viewer.GetSelectedContent());
            // Clicking the row, then the page, then pressing ctrl+a selects the page's text
            // through real X events.
            Host.Click(host.Part<System.Windows.Forms.Control>("imageListBoxControl1"), new System.Drawing.Point(60, 5), 1);
            Host.Click(Shown, new System.Drawing.Point(Shown.Width / 2, 60), 1);
            Host.Xdotool("key ctrl+a");
            Assert.Contains("Alfa", host.Viewer.GetSelectedContent());
        }

        [Fact]
        public void PageEdits_AreDoneAtOnceWithEventsAllowed()
        {
            var created = new List<string>();
            host.Viewer.OnNewFileCreated += (f, s) => created.Add(f);
            host.Viewer.EventsAllowed = true;
            string pdf = Show("edit.pdf", "1", "2", "3", "4");
            var viewer = (MultiDocViewer)host.Inner;
            var call = typeof(MultiDocViewer);
            // Each edit first reselects the item and sets the current page, so it starts from the
            // given page of that document.
            void Do(string handler, int page)
            {
                host.Viewer.SelectedReference = "edit.pdf";
                Shown.CurrentPageNumber = page;
                call.GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(viewer, new object[] { null, EventArgs.Empty });
            }

            // Rotating page 2, then moving page 3 up, gives 1, 3, 2, 4, with the rotated page now
            // third at 90 degrees.
            Do("pdfViewer1_customItem_RotateRight_Click", 2);
            Do("pdfViewer1_customItem_PageUp_Click", 3);
            Assert.Equal(new[] { "1", "3", "2", "4" }, Samples.PdfPages(pdf));
            Assert.Matches(@"Page\s+3 rot:\s+90\n", Samples.Run("pdfinfo", $"-f 3 -l 3 \"{pdf}\""));

            // Splitting at page 3 moves the pages before it, 1 and 3, into a new file. That file
            // is raised through OnNewFileCreated and listed as the second row; the pages from 3
            // on, 2 and 4, stay.
            Do("pdfViewer1_customItem_Split_Click", 3);
            Assert.Equal(new[] { "2", "4" }, Samples.PdfPages(pdf));
            Assert.Single(created);
            Assert.Equal(new[] { "1", "3" }, Samples.PdfPages(created[0]));
            Assert.Equal(created[0], host.Viewer.GetFileName(host.Viewer.GetFileKey(1)));
        }

        [Fact]
        public void PageEdits_GoToTheHostAndComeBackThroughDoeRequestAction()
        {
            var requests = new List<string>();
            host.Viewer.OnRequestAction += (k, v) => requests.Add(v);
            string pdf = Show("host.pdf", "1", "2", "3");
            Shown.CurrentPageNumber = 2;
            typeof(MultiDocViewer).GetMethod("pdfViewer1_customItem_RotateLeft_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host.Inner, new object[] { null, EventArgs.Empty });
            // The rotation reaches the host as a query string naming direction, page and file;
            // passing it back to DoeRequestAction performs it, giving rot 270.
            Assert.Equal("action=rotate&direction=left&page=2&filename=" + pdf, requests.Single());

            host.Viewer.DoeRequestAction("host.pdf", requests.Single());
            Assert.Matches(@"Page\s+2 rot:\s+270\n", Samples.Run("pdfinfo", $"-f 2 -l 2 \"{pdf}\""));
            host.Viewer.SelectedReference = "host.pdf";
            Shown.CurrentPageNumber = 1;
            host.Viewer.DoeRequestAction("host.pdf", "action=move&direction=down&page=1&filename=" + pdf);
            Assert.Equal(new[] { "2", "1", "3" }, Samples.PdfPages(pdf));
            host.Viewer.SelectedReference = "host.pdf";
            Shown.CurrentPageNumber = 2;
            // deletepage removes the current page, the second of 2, 1, 3, leaving 2 and 3 with
            // page 2 still current.
            host.Viewer.DoeRequestAction("host.pdf", "action=deletepage&filename=" + pdf);
            Assert.Equal(new[] { "2", "3" }, Samples.PdfPages(pdf));
            Assert.Equal(2, Shown.CurrentPageNumber);

            string part = host.PathOf("deel/split.pdf");
            host.Viewer.SelectedReference = "host.pdf";
            Shown.CurrentPageNumber = 1;
            // splituntilthis with page 1 writes the first page to the part file, in a folder the
            // test never created, and keeps the rest.
            host.Viewer.DoeRequestAction("host.pdf", "action=splituntilthis&page=1&filename=" + part);
            Assert.Equal(new[] { "2" }, Samples.PdfPages(part));
            Assert.Equal(new[] { "3" }, Samples.PdfPages(pdf));
            // A string without an action returns false.
            Assert.False(host.Viewer.DoeRequestAction("host.pdf", "zonder=actie"));
        }
    }
}
