/*
 * Tests the viewer's zip operations. It builds archives from listed items, from content given in
 * the call and from files on disk, opens .2wk archives that carry one file protected with AES-256,
 * and extracts archives back to folders. The archives are read with Ionic.Zip to check entry
 * names, encryption and content. Failures come back as strings that start with "fout: " instead of
 * exceptions. The last test checks that plain zips and .2wk archives can also be opened and shown
 * in the viewer.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Velravex.Presentation.Controls;
using Xunit;

namespace AccessPDFViewer.Tests
{
    public class ZipTests : IDisposable
    {
        private readonly Host host = new Host();
        public void Dispose() => host.Dispose();

        /// <summary>
        /// This helper hides System.IO.File inside this class, so the file system calls below use
        /// the full name.
        /// </summary>
        private string File(string name, string content)
        {
            System.IO.File.WriteAllText(host.PathOf(name), content);
            return host.PathOf(name);
        }

        private static string Read(ZipEntry entry, string password = null)
        {
            var ms = new MemoryStream();
            // Extracts into memory and rewinds before reading; a password is needed for the
            // encrypted entries.
            if (password == null) entry.Extract(ms); else entry.ExtractWithPassword(ms, password);
            ms.Position = 0;
            return new StreamReader(ms).ReadToEnd();
        }

        [Fact]
        public void ZipItems_ContentToZip_AndUnzipFile()
        {
            host.Viewer.AddFileToList("Brief", "f", File("brief.txt", "bestand"), "", 0, "file", 0, false, "", "show=false");
            // Each item is a different kind: a file on disk, base64 content and HTML content. All
            // three must end up as plain entries, named after the item's file name.
            host.Viewer.AddFileToList("Bijlage", "b", "bijlage.txt", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("base64")), 0, "base64", 0, false, "", "show=false");
            host.Viewer.AddFileToList("Html", "h", "pagina.html", "<p>html</p>", 0, "html", 0, false, "", "show=false");
            string wk = host.PathOf("samen.2wk");
            // The entries must follow the order of the references, and each one is encrypted with
            // AES-256 using "pw".
            Assert.Equal(wk, host.Viewer.ZipItems(new[] { "f", "b", "h" }, wk, "pw"));
            using (var zip = ZipFile.Read(wk))
            {
                Assert.Equal(new[] { "brief.txt", "bijlage.txt", "pagina.html" }, zip.Entries.Select(e => e.FileName));
                Assert.All(zip.Entries, e => Assert.Equal(EncryptionAlgorithm.WinZipAes256, e.Encryption));
                Assert.Equal("base64", Read(zip["bijlage.txt"], "pw"));
                Assert.Equal("<p>html</p>", Read(zip["pagina.html"], "pw"));
            }

            string single = host.PathOf("los.zip");
            // The last argument is stored next to the content under the same name with the ".ocr"
            // extension.
            host.Viewer.ContentToZip(single, "notitie.txt", "pw", "html", "inhoud", "herkende tekst");
            using (var zip = ZipFile.Read(single))
            {
                Assert.Equal("inhoud", Read(zip["notitie.txt"], "pw"));
                Assert.Equal("herkende tekst", Read(zip["notitie.ocr"], "pw"));
            }

            string plain = host.PathOf("plain.zip");
            using (var zip = new ZipFile()) { zip.AddEntry("a.txt", "A"); zip.AddEntry("map/b.txt", "B"); zip.Save(plain); }
            host.Viewer.AddFileToList("Zip", "z", plain, "", 0, "file", 0, false, "", "show=false");
            string target = host.PathOf("uit");
            // The count covers both entries, and the "map" subfolder is recreated under the
            // target.
            Assert.Equal(2, host.Viewer.UnzipFile("z", target));
            Assert.Equal("B", System.IO.File.ReadAllText(Path.Combine(target, "map", "b.txt")));
        }

        [Fact]
        public void FileTo2wk_AndBackWithFileFrom2wk()
        {
            string source = File("rapport.txt", "vertrouwelijk");
            string wk = host.Viewer.FileTo2wk(host.PathOf("rapport.2wk"), source, "sleutel");
            Assert.Equal(host.PathOf("rapport.2wk"), wk);
            using (var zip = ZipFile.Read(wk))
                Assert.Equal(EncryptionAlgorithm.WinZipAes256, zip.Entries.Single().Encryption);

            string back = host.Viewer.FileFrom2wk(wk, host.PathOf("terug"), "sleutel");
            Assert.Equal("vertrouwelijk", System.IO.File.ReadAllText(back));
            // A wrong password, or a source file that does not exist, gives a "fout: " message
            // instead of an exception.
            Assert.StartsWith("fout: ", host.Viewer.FileFrom2wk(wk, host.PathOf("fout"), "verkeerd"));
            Assert.StartsWith("fout: ", host.Viewer.FileTo2wk(host.PathOf("x.2wk"), host.PathOf("bestaat-niet.txt"), "p"));
        }

        [Fact]
        public void UnzipRealFile_RefusesEntriesLeavingTheFolder_AndZipRealFile()
        {
            string zipped = host.PathOf("echt.zip");
            // The expected string is evaluated first, so the helper creates a.txt and b.txt before
            // ZipRealFile runs. The missing geen.txt is left out of both the archive and the
            // returned list.
            Assert.Equal(File("a.txt", "A") + "," + File("b.txt", "B"), host.Viewer.ZipRealFile(host.PathOf("a.txt") + "," + host.PathOf("b.txt") + "," + host.PathOf("geen.txt"), zipped));
            Directory.CreateDirectory(host.PathOf("uit"));
            // With an entry name given, only that entry is extracted.
            Assert.Equal(Path.Combine(host.PathOf("uit"), "b.txt"), host.Viewer.UnzipRealFile(zipped, host.PathOf("uit"), "b.txt"));
            Assert.False(System.IO.File.Exists(Path.Combine(host.PathOf("uit"), "a.txt")));

            string evil = host.PathOf("kwaad.zip");
            using (var zip = new ZipFile()) { zip.AddEntry("goed.txt", "ok"); zip.AddEntry("../buiten.txt", "x"); zip.Save(evil); }
            // One entry points outside the target folder, so the whole archive is refused. Not
            // even the valid "goed.txt" is written.
            Assert.StartsWith("fout: ", host.Viewer.UnzipRealFile(evil, host.PathOf("uit")));
            Assert.False(System.IO.File.Exists(host.PathOf("buiten.txt")));
            Assert.False(System.IO.File.Exists(Path.Combine(host.PathOf("uit"), "goed.txt")));
            Assert.Equal("fout: bestand niet gevonden", host.Viewer.UnzipRealFile(host.PathOf("geen.zip"), host.PathOf("uit")));
        }

        [Fact]
        public void ZipAnd2wkItems_AreShown()
        {
            var picture = host.Part<PictureEditor>("pictureEdit1");
            string plain = host.PathOf("lijst.zip");
            using (var zip = new ZipFile()) { zip.AddEntry("een.txt", "1"); zip.Save(plain); }
            // A plain zip opens in the picture editor, which is given an image source.
            host.Viewer.AddFileToList("Lijst", "z", plain, "");
            Assert.True(picture.Visible);
            Assert.NotNull(picture.ImageSource);

            string pdf = Samples.Pdf(host.PathOf("binnen.pdf"), "Binnen");
            string wk = host.Viewer.FileTo2wk(host.PathOf("binnen.2wk"), pdf, "pw");
            // The password is the last argument. The .2wk is opened with it and the PDF inside is
            // shown, with its text selectable.
            host.Viewer.AddFileToList("Verpakt", "w", wk, "", 0, "file", 0, false, "", "", "pw");
            var viewer = host.Part<DevExpress.XtraPdfViewer.PdfViewer>("pdfViewer1");
            Assert.True(viewer.IsDocumentOpened);
            viewer.SelectAllText();
            Assert.Contains("Binnen", viewer.GetSelectionContent().Text);
        }
    }
}
