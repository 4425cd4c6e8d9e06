/*
 * Each fact gets a fresh generator control docked in a shown Form, its own temporary folder, and a
 * list of every name the control reports through OnDocumentGenerated. The facts cover page size,
 * orientation and headers, and never overwriting an existing file. They also cover output without
 * a file name, direct generation to PDF, base64, bytes and password-protected .2wk archives,
 * resizing and the tool path. Reflection on private methods of DocumentGenerator2Work checks the
 * header and footer markup and the next free file name. Dispose closes the form and removes the
 * folder along with everything written to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AccessPDFViewer;
using Ionic.Zip;
using MultiDocumentViewer;
using NReco.PdfGenerator;
using Xunit;

namespace AccessPDFViewer.Tests
{
    public class GeneratorTests : IDisposable
    {
        private readonly Form form = new Form();
        private readonly VelraVexDocumentGenerator generator = new VelraVexDocumentGenerator { Dock = DockStyle.Fill };
        /// <summary>
        /// A new GUID in the folder name gives every test instance a folder of its own.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "gen-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> generated = new List<string>();

        public GeneratorTests()
        {
            Directory.CreateDirectory(dir);
            form.Controls.Add(generator);
            // Showing the form creates the window handles of the form and the docked generator
            // before any fact uses it.
            form.Show();
            // Every reported name is recorded. It is either the written path or "Memory" when no
            // file name was set, as the facts below expect.
            generator.OnDocumentGenerated += f => generated.Add(f);
        }

        public void Dispose()
        {
            form.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The empty div with page-break-after pushes the second paragraph onto a new page, so this
        /// body yields the two pages counted below.
        /// </summary>
        private const string Body = "<html><body><p>Eerste pagina</p><div style='page-break-after:always'></div><p>Tweede pagina</p></body></html>";

        [Fact]
        public void GenerateDocument_SavesA3LandscapeAndNeverOverwrites()
        {
            generator.CompleteHTML = Body;
            generator.HeaderFirstPage = "Kop 1 [&pagina]";
            generator.HeaderNextPage = "Kop 2 [&pagina] van [&aantalpaginas]";
            generator.SetMargins(20, 20, 10, 10);
            generator.LandScape = true;
            generator.A3 = true;
            string file = Path.Combine(dir, "a.pdf");
            generator.FileName = file;

            // Both runs use the same FileName, and the second must not overwrite the first: it
            // writes "a (1).pdf", and both names reach OnDocumentGenerated in that order.
            Assert.True(generator.GenerateDocument());
            generator.FileName = file;
            Assert.True(generator.GenerateDocument());

            Assert.Equal(new[] { file, Path.Combine(dir, "a (1).pdf") }, generated);
            // A3 turned sideways is 420 by 297 mm, which is 1190.55 by 841.89 points; here the
            // size shows rounded as 1191 x 842.
            Assert.Contains("1191 x 842", Samples.PageSize(file));
            Assert.Equal(2, Samples.PageCount(file));
            Assert.Contains("Tweede pagina", Samples.PdfPages(Path.Combine(dir, "a (1).pdf"))[1]);
        }

        [Fact]
        public void GenerateDocument_FromHtmlAndCss_WithoutFileName_ReportsMemoryAndShowsThePdf()
        {
            // HTML and CSS are given separately, with no FileName. The generator reports "Memory"
            // and keeps the PDF so that SaveDocument can write it later. The uppercase text shows
            // the CSS was applied, and 595 x 842 is portrait A4, the size when neither A3 nor
            // LandScape is set.
            generator.HTML = "<p>Eerste pagina</p>";
            generator.CSS = "p { text-transform: uppercase; }";
            Assert.True(generator.GenerateDocument());
            Assert.Equal(new[] { "Memory" }, generated);
            string saved = Path.Combine(dir, "shown.pdf");
            Assert.True(generator.SaveDocument(saved));
            Assert.Contains("595 x 842", Samples.PageSize(saved));
            Assert.Contains("EERSTE PAGINA", Samples.PdfPages(saved)[0]);
        }

        [Fact]
        public void GenerateDocumentDirect_WritesPdfAndPasswordProtected2wk()
        {
            string pdf = Path.Combine(dir, "direct.pdf");
            // With the four empty string arguments, a .pdf target gets Body's two pages.
            Assert.True(generator.GenerateDocumentDirect(Body, "", "", "", "", pdf));
            Assert.Equal(2, Samples.PageCount(pdf));

            // With ZipPassword set, a .2wk target becomes a zip whose one entry is the PDF named
            // after the archive, encrypted with AES-256. Extracting it without the password
            // throws; with the password it gives bytes starting with %PDF.
            generator.ZipPassword = "geheim";
            string zip = Path.Combine(dir, "brief.2wk");
            Assert.True(generator.GenerateDocumentDirect(Body, "", "", "", "", zip));
            using (var archive = ZipFile.Read(zip))
            {
                var entry = archive.Single();
                Assert.Equal("brief.pdf", entry.FileName);
                Assert.Equal(EncryptionAlgorithm.WinZipAes256, entry.Encryption);
                Assert.Throws<BadPasswordException>(() => entry.Extract(new MemoryStream()));
                var content = new MemoryStream();
                entry.ExtractWithPassword(content, "geheim");
                Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(content.ToArray(), 0, 4));
            }
        }

        [Fact]
        public void GenerateDocumentDirectB64AndBytes_ReturnPdf()
        {
            // The same body comes back as base64 text and as raw bytes, and both must start with
            // the PDF signature %PDF.
            byte[] fromB64 = Convert.FromBase64String(generator.GenerateDocumentDirectB64(Body, "", "", "", ""));
            byte[] bytes = generator.GenerateDocumentDirectBytes(Body, "", "", "", "");
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(fromB64, 0, 4));
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
        }

        [Fact]
        public void ResizeThisAndToolPath()
        {
            // Dock is cleared first, because a Fill-docked control takes its size from the form's
            // layout and would override ResizeThis. The call with 3000, 1500 and 15 must leave the
            // control 201 by 101 pixels.
            generator.Dock = DockStyle.None;
            generator.ResizeThis(3000, 1500, 15);
            Assert.Equal(new System.Drawing.Size(201, 101), generator.Size);

            // The tool path decides where the converter is looked for: /usr/bin must produce a
            // PDF, while this test's own temp folder must make generation throw.
            generator.SetPdfToolPath("/usr/bin");
            Assert.NotEmpty(generator.GenerateDocumentDirectBytes(Body, "", "", "", ""));
            generator.SetPdfToolPath(dir);
            Assert.ThrowsAny<Exception>(() => generator.GenerateDocumentDirectBytes(Body, "", "", "", ""));
        }

        /// <summary>
        /// Runs the private SetHeader and SetFooter of a DocumentGenerator2Work on a fresh
        /// converter through reflection, then returns the converter so the header and footer HTML
        /// they set can be read.
        /// </summary>
        private static HtmlToPdfConverter Converted(DocumentGenerator2Work work)
        {
            var converter = new HtmlToPdfConverter();
            foreach (var name in new[] { "SetHeader", "SetFooter" })
                typeof(DocumentGenerator2Work).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(work, new object[] { converter });
            return converter;
        }

        [Fact]
        public void HeadersAndFooters_PlainWhenEqual_SwitchingWhenDifferent_NoneWhenEmpty()
        {
            // Equal first-page and next-page headers give one plain header, with [&pagina] turned
            // into the page span. Empty footers leave PageFooterHtml null.
            var work = new DocumentGenerator2Work { HeaderFirstPage = "[&pagina]", HeaderNextPage = "[&pagina]", FooterFirstPage = "", FooterNextPage = "" };
            var same = Converted(work);
            Assert.Equal("<span class='page'></span>", same.PageHeaderHtml);
            Assert.Null(same.PageFooterHtml);

            // Different first-page and next-page footers give two divs, headfoot1 and headfoot2,
            // one per text, with [&aantalpaginas] turned into the topage span.
            work.FooterFirstPage = "eerste";
            work.FooterNextPage = "[&aantalpaginas]";
            var different = Converted(work);
            Assert.Contains("<div id=\"headfoot1\">eerste</div><div id=\"headfoot2\"><span class='topage'></span></div>", different.PageFooterHtml);
        }

        [Fact]
        public void NextFileName_CountsPastNine_And2wkBranchNumbersToo()
        {
            var work = new DocumentGenerator2Work();
            string file = Path.Combine(dir, "r.pdf");
            File.WriteAllText(file, "");
            // r.pdf and r (1) to r (9) already exist, so the private GetNextFileName must return r
            // (10).pdf. This shows it counts to two digits, not just one.
            for (int i = 1; i <= 9; i++) File.WriteAllText(Path.Combine(dir, $"r ({i}).pdf"), "");
            var next = typeof(DocumentGenerator2Work).GetMethod("GetNextFileName", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Equal(Path.Combine(dir, "r (10).pdf"), next.Invoke(work, new object[] { file }));

            // An existing z.2wk makes the direct .2wk path pick a numbered name too, and z (1).2wk
            // must be a valid zip.
            File.WriteAllText(Path.Combine(dir, "z.2wk"), "");
            Assert.True(generator.GenerateDocumentDirect(Body, "", "", "", "", Path.Combine(dir, "z.2wk")));
            Assert.True(ZipFile.IsZipFile(Path.Combine(dir, "z (1).2wk")));
        }

        [Fact]
        public void DocMargins_PadsMissingValuesWithZero()
        {
            // Fewer than four margins are padded with zeros, so {5, 6} reads back as {5, 6, 0, 0}.
            // More than four are cut to the first four, so {1, 2, 3, 4, 5} reads back as {1, 2, 3,
            // 4}.
            generator.DocMargins = new float[] { 5, 6 };
            Assert.Equal(new float[] { 5, 6, 0, 0 }, generator.DocMargins);
            generator.DocMargins = new float[] { 1, 2, 3, 4, 5 };
            Assert.Equal(new float[] { 1, 2, 3, 4 }, generator.DocMargins);
        }
    }
}
