/*
 * Each fact drives the viewer held by a Host through its public calls and checks the result. The
 * facts cover word-processing and text files opened into the rich-edit part and saved back, RTF
 * and DOC display with A3 landscape export, and PDF output of text and pictures. They also cover
 * combining mixed files, filling a template, creating documents from HTML, reading the selection
 * and rendering bare HTML into the PDF viewer. xUnit builds a new instance of the class per fact
 * and disposes it afterwards, so each fact has its own Host and nothing carries over. Inputs are
 * written at paths from host.PathOf, and outputs are read back through Samples for PDF text, page
 * counts and page sizes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DevExpress.XtraPdfViewer;
using DevExpress.XtraRichEdit;
using Xunit;

namespace AccessPDFViewer.Tests
{
    public class DocumentTests : IDisposable
    {
        private readonly Host host = new Host();
        public void Dispose() => host.Dispose();

        /// <summary>
        /// The rich-edit part named richEditControl1, looked up anew on every use. Most assertions
        /// read the shown text and the read-only state from it.
        /// </summary>
        private RichEditControl Editor => host.Part<RichEditControl>("richEditControl1");

        /// <summary>
        /// Writes the content at the path host.PathOf gives for the name and returns that path, so
        /// it can go straight into AddFileToList.
        /// </summary>
        private string Text(string name, string content)
        {
            string file = host.PathOf(name);
            File.WriteAllText(file, content);
            return file;
        }

        [Fact]
        public void WordDocuments_AreShownAndSavedBackWhenEditable()
        {
            // The docx is made from HTML and opened with "readonly=false" as the last argument,
            // which is what leaves the editor writable. The ODT below is opened without that
            // argument and is expected read-only.
            string docx = host.Viewer.CreateDocumentFromHtml(host.PathOf("brief.docx"), "<p>Beste <b>klant</b>,</p>");
            host.Viewer.AddFileToList("Brief", "d", docx, "", 0, "file", 0, false, "", "readonly=false");
            Assert.True(host.Part<System.Windows.Forms.Panel>("richEditPanel").Visible);
            Assert.Contains("Beste klant,", Editor.Document.GetText(Editor.Document.Range));
            Assert.False(Editor.ReadOnly);

            // Text appended at the end must reach the file: Save returns true, and converting the
            // docx back to HTML shows the added word.
            Editor.Document.InsertHtmlText(Editor.Document.Range.End, " Groet");
            Assert.True(host.Viewer.Save());
            Assert.Contains("Groet", host.Viewer.GetHtmlFromDocument(docx));

            string odt = host.Viewer.CreateDocumentFromHtml(host.PathOf("memo.odt"), "<p>Memo</p>");
            // The short AddFileToList form carries no "readonly=false", so the editor must come up
            // read-only.
            host.Viewer.AddFileToList("Memo", "o", odt, "");
            Assert.Contains("Memo", Editor.Document.GetText(Editor.Document.Range));
            Assert.True(Editor.ReadOnly);
        }

        [Fact]
        public void TextFile_EditedThenLeft_IsSavedInItsOwnFormat()
        {
            string txt = Text("notitie.txt", "eerste regel");
            host.Viewer.AddFileToList("Notitie", "t", txt, "", 0, "file", 0, false, "", "readonly=false");
            Editor.Document.InsertHtmlText(Editor.Document.Range.End, " en meer");
            // Opening another file is what writes the edited text file back. The exact equality on
            // the next line shows it was saved as plain text with no markup, and the .ini content
            // is then shown as it stands.
            host.Viewer.AddFileToList("Ander", "a", Text("ander.ini", "[x]"), "");
            Assert.Equal("eerste regel en meer", File.ReadAllText(txt));
            Assert.Equal("[x]", Editor.Document.GetText(Editor.Document.Range));
        }

        [Fact]
        public void RtfAndDoc_AreShown_AndLandscapeA3Apply()
        {
            // A minimal RTF with bold control words. The check expects the plain words "Opgemaakte
            // tekst" with the \b and \b0 markup gone.
            string rtf = Text("opmaak.rtf", @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 Opgemaakte \b tekst\b0\par}");
            host.Viewer.AddFileToList("Rtf", "r", rtf, "");
            Assert.Contains("Opgemaakte tekst", Editor.Document.GetText(Editor.Document.Range));

            string doc = host.Viewer.CreateDocumentFromHtml(host.PathOf("oud.doc"), "<p>Oud formaat</p>");
            // LandScape and A3 are set before the DOC is opened. The PDF that SaveDocument writes
            // must then have an A3 page turned sideways, 420 by 297 mm, which is 1190.55 by 841.89
            // points, width first.
            host.Viewer.LandScape = true;
            host.Viewer.A3 = true;
            host.Viewer.AddFileToList("Doc", "doc", doc, "");
            Assert.Contains("Oud formaat", Editor.Document.GetText(Editor.Document.Range));
            string pdf = host.PathOf("oud.pdf");
            Assert.True(host.Viewer.SaveDocument(pdf));
            Assert.Matches(@"^1190\.55 x 841\.89 pts \(A3\)", Samples.PageSize(pdf));
        }

        [Fact]
        public void SaveDocument_OfTextAndPicture_WritesPdf()
        {
            host.Viewer.AddFileToList("Tekst", "t", Text("tekst.txt", "Hallo PDF"), "");
            string textPdf = host.PathOf("tekst.pdf");
            // Saving a text file as PDF must put its text on the first page.
            Assert.True(host.Viewer.SaveDocument(textPdf));
            Assert.Contains("Hallo PDF", Samples.PdfPages(textPdf)[0]);

            string png = host.PathOf("foto.png");
            // A 300 by 150 red bitmap, twice as wide as it is tall.
            using (var bmp = new Bitmap(300, 150)) { using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Red); bmp.Save(png); }
            host.Viewer.AddFileToList("Foto", "f", png, "");
            string picturePdf = host.PathOf("foto.pdf");
            Assert.True(host.Viewer.SaveDocument(picturePdf));
            Assert.Equal(1, Samples.PageCount(picturePdf));
            // The size string is split on spaces, so for a string like "1190.55 x 841.89 pts"
            // size[0] is the width and size[2] the height. A wide picture must give a page wider
            // than tall.
            var size = Samples.PageSize(picturePdf).Split(' ');
            // Parsing with the invariant culture keeps "1190.55" read as a decimal point under any
            // locale.
            Assert.True(double.Parse(size[0], System.Globalization.CultureInfo.InvariantCulture) > double.Parse(size[2], System.Globalization.CultureInfo.InvariantCulture), "a wide picture gives a wide page");
            // The pdfimages listing must name an image, so the picture was embedded in the PDF and
            // not dropped.
            Assert.Contains("image", Samples.Run("pdfimages", "-list \"" + picturePdf + "\""));
        }

        [Fact]
        public void CombineFiles_TakesTextWordPictureAndSpreadsheetBesidePdf()
        {
            // Five inputs of different kinds: a PDF, plain text, a Word document, a two-row CSV
            // and a blank PNG.
            string pdf = Samples.Pdf(host.PathOf("a.pdf"), "PDF pagina");
            string txt = Text("b.txt", "Tekst pagina");
            string docx = host.Viewer.CreateDocumentFromHtml(host.PathOf("c.docx"), "<p>Word pagina</p>");
            string csv = Text("d.csv", "Kolom,Waarde\nRij,42\n");
            string png = host.PathOf("e.png");
            using (var bmp = new Bitmap(100, 100)) bmp.Save(png);

            // CombineFiles must answer "1|alles" for the output alles.pdf, with one page per
            // input. The first three pages must equal their source texts as Samples.PdfPages
            // returns them, and the fourth must show the 42 from the CSV's second row.
            Assert.Equal("1|alles", host.Viewer.CombineFiles(new[] { pdf, txt, docx, csv, png }, host.PathOf("alles.pdf")));
            var pages = Samples.PdfPages(host.PathOf("alles.pdf"));
            Assert.Equal(5, pages.Length);
            Assert.Equal(new[] { "PDF pagina", "Tekst pagina", "Word pagina" }, pages.Take(3));
            Assert.Contains("42", pages[3]);

            // CombinePDFs takes the ids given as the second argument of AddFileToList (p, f, t,
            // c), not paths, and keeps that order. The CSV therefore lands on page four, and the
            // picture must still be embedded.
            host.Viewer.AddFileToList("PDF", "p", pdf, "");
            host.Viewer.AddFileToList("Foto", "f", png, "");
            host.Viewer.AddFileToList("Tekst", "t", txt, "");
            host.Viewer.AddFileToList("Blad", "c", csv, "");
            Assert.Equal("1|items", host.Viewer.CombinePDFs(new[] { "p", "f", "t", "c" }, host.PathOf("items.pdf")));
            Assert.Equal(4, Samples.PageCount(host.PathOf("items.pdf")));
            Assert.Contains("42", Samples.PdfPages(host.PathOf("items.pdf"))[3]);
            Assert.Contains("image", Samples.Run("pdfimages", "-list \"" + host.PathOf("items.pdf") + "\""));
        }

        [Fact]
        public void GenerateDocument_FillsTheTemplateWithTextHtmlAndSignature()
        {
            // The placeholders use the form [&name]. [&onbekend] has no value in the dictionary
            // and must still disappear, and the value for [&handtekening] is the path of a PNG
            // that must end up as an image.
            string template = host.Viewer.CreateDocumentFromHtml(host.PathOf("sjabloon.docx"), "<p>Geachte [&naam],</p><p>[&inhoud]</p><p>[&onbekend]Groet [&handtekening]</p>");
            string signature = host.PathOf("handtekening.png");
            using (var bmp = new Bitmap(120, 40)) { using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Blue); bmp.Save(signature); }
            var values = new Dictionary<string, object> { { "naam", "Jansen" }, { "inhoud", "<b>Uw</b> aanvraag" }, { "handtekening", signature } };

            // Only uit.docx is named, yet the assertions read uit.pdf, uit.odt and uit.html too,
            // so this one call must write all four files beside each other.
            host.Viewer.GenerateDocument(template, values, host.PathOf("uit.docx"));

            string text = Samples.PdfPages(host.PathOf("uit.pdf"))[0];
            Assert.Contains("Geachte Jansen,", text);
            Assert.Contains("Uw aanvraag", text);
            // No placeholder may survive, the unknown one included.
            Assert.DoesNotContain("[&", text);
            Assert.Contains("image", Samples.Run("pdfimages", "-list \"" + host.PathOf("uit.pdf") + "\""));
            foreach (var ext in new[] { ".docx", ".odt", ".html" })
                Assert.Contains("Jansen", host.Viewer.GetHtmlFromDocument(host.PathOf("uit" + ext)));
            // A docx is a zip archive: its word/media/ folder must hold the signature picture, and
            // its settings part must enforce read-only protection.
            using (var docx = Ionic.Zip.ZipFile.Read(host.PathOf("uit.docx")))
            {
                Assert.Contains(docx.Entries, e => e.FileName.StartsWith("word/media/"));
                // Extracts one part of the archive and returns it as UTF-8 text.
                string Part(string name) { var ms = new MemoryStream(); docx[name].Extract(ms); return System.Text.Encoding.UTF8.GetString(ms.ToArray()); }
                Assert.Contains("<w:documentProtection w:edit=\"readOnly\" w:enforcement=\"1\"/>", Part("word/settings.xml"));
                // The regex turns each permStart into "[" and each permEnd into "]" and then
                // strips every other tag. In the expected "[Geachte ]Jansen[,Uw aanvraagGroet ]",
                // the text in brackets is editable, while the filled name Jansen stays outside and
                // protected.
                string body = System.Text.RegularExpressions.Regex.Replace(Part("word/document.xml"), "<w:permStart[^>]*>", "[").Replace("</w:t>", "").Replace("<w:t>", "");
                body = System.Text.RegularExpressions.Regex.Replace(body, "<w:permEnd[^>]*>", "]");
                body = System.Text.RegularExpressions.Regex.Replace(body, "<[^>]+>", "");
                Assert.Equal("[Geachte ]Jansen[,Uw aanvraagGroet ]", body.Trim());
            }
        }

        [Fact]
        public void CreateDocumentFromHtml_WritesEachFormat()
        {
            // A docx round trip keeps the text, and a .txt target gets the HTML's text without
            // tags. For a docx never written, GetHtmlFromDocument returns an empty string rather
            // than failing.
            Assert.Contains("Inhoud", host.Viewer.GetHtmlFromDocument(host.Viewer.CreateDocumentFromHtml(host.PathOf("x.docx"), "<p>Inhoud</p>")));
            Assert.Equal("Inhoud", File.ReadAllText(host.Viewer.CreateDocumentFromHtml(host.PathOf("x.txt"), "<p>Inhoud</p>")).Trim());
            Assert.Equal("", host.Viewer.GetHtmlFromDocument(host.PathOf("geen.docx")));
        }

        [Fact]
        public void GetSelectedContent_GivesTheSelectedText()
        {
            host.Viewer.AddFileToList("Tekst", "t", Text("sel.txt", "een twee drie"), "");
            // The rich-edit part's first child is a RichTextBox. Selecting 4 characters from index
            // 4 of "een twee drie" covers t(4) w(5) e(6) e(7), which is "twee".
            var box = (System.Windows.Forms.RichTextBox)Editor.Controls[0];
            box.Select(4, 4);
            Assert.Equal("twee", host.Viewer.GetSelectedContent());
        }

        [Fact]
        public void HtmlContentWithoutFile_IsRenderedToThePdfViewer()
        {
            // An empty path with HTML content and "html" as the sixth argument opens in the PDF
            // viewer part. Selecting all its text must return the HTML's words, so the content was
            // rendered into a PDF that carries real text.
            host.Viewer.AddFileToList("Html", "h", "", "<p>Gerenderde inhoud.</p>", 0, "html");
            var viewer = host.Part<PdfViewer>("pdfViewer1");
            Assert.True(viewer.IsDocumentOpened);
            viewer.SelectAllText();
            Assert.Contains("Gerenderde inhoud.", viewer.GetSelectionContent().Text);
        }
    }
}
