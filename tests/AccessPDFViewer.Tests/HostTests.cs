/*
 * Tests the calls the host makes and the events it receives: ADODB recordsets in and out of the
 * file list, events that reach the host, image embedding in HTML, HTML-to-PDF conversion,
 * resizing, and files read from the clipboard. Each test gets a fresh Host, disposed with the
 * class instance. Results are checked through the public API, the poppler tools, or private
 * handlers invoked by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ADODB;
using MultiDocumentViewer;
using Xunit;

namespace AccessPDFViewer.Tests
{
    public class HostTests : IDisposable
    {
        private readonly Host host = new Host();
        public void Dispose() => host.Dispose();

        /// <summary>
        /// Reads the fields of the recordset's current row; right after a recordset is returned or
        /// opened, that is its first row.
        /// </summary>
        private static Dictionary<string, object> Record(Recordset rs)
        {
            var values = new Dictionary<string, object>();
            foreach (Field field in rs.Fields) values[field.Name] = field.Value;
            return values;
        }

        [Fact]
        public void Recordsets_RoundTripTheList()
        {
            string pdf = Samples.Pdf(host.PathOf("r.pdf"), "r");
            host.Viewer.AddFileToList("Eerste", "1", pdf, "", 12, "file", -1, true);
            // The second row is a child of key "1"; the first is pinned and has status 12.
            host.Viewer.AddFileToList("Tweede", "2", pdf, "", 0, "file", -1, false, "1");

            Recordset all = host.Viewer.RS_GetAll();
            Assert.Equal(2, all.RecordCount);
            Assert.Equal("Key", all.Fields.Cast<Field>().First().Name);
            var first = Record(all);
            Assert.Equal("1", first["Key"]);
            Assert.Equal(12, first["Status"]);
            // The first row's ZoomMode column holds the integer value of FitToVisible.
            Assert.Equal((int)DevExpress.XtraPdfViewer.PdfZoomMode.FitToVisible, first["ZoomMode"]);

            // Feeding the same recordset back rebuilds the list: the count stays two, and title,
            // pin and parent survive the round trip.
            host.Viewer.RS_SetAllFiles(all);
            Assert.Equal(2, host.Viewer.ListCount);
            Assert.Equal("Eerste", host.Viewer.GetTitle("1"));
            Assert.True(host.Viewer.GetPinStatus("1"));
            Assert.True(host.Viewer.IsChild("2"));

            // The host's own recordset: what it never assigns reads as Null and is left out.
            var own = new Recordset();
            // Every column is declared as a variant, so fields left unassigned stay Null.
            foreach (Field field in all.Fields) own.Fields.Append(field.Name, DataTypeEnum.adVariant);
            own.Open();
            own.AddNew();
            own.Fields["Key"].Value = "3";
            own.Fields["Title"].Value = "Derde";
            own.Fields["FileName"].Value = pdf;
            own.Fields["Mime"].Value = "file";
            own.Update();
            host.Viewer.RS_AddFiles(own);
            Assert.Equal("Derde", host.Viewer.GetTitle("3"));

            // Selecting by key makes RS_GetSelected return just that row.
            host.Viewer.SelectedReference = "2";
            Recordset selected = host.Viewer.RS_GetSelected();
            Assert.Equal(1, selected.RecordCount);
            Assert.Equal("2", Record(selected)["Key"]);
        }

        [Fact]
        public void Events_ReachTheHost_AndAFailingHandlerDoesNotReachTheViewer()
        {
            var commands = new List<string>();
            // Each handler throws. If the exception came back through the viewer, Invoke would
            // throw TargetInvocationException and the test would fail.
            host.Viewer.OnHTMLCommand += c => { commands.Add(c); throw new InvalidOperationException("host"); };
            var handler = typeof(MultiDocViewer).GetMethod("webBrowser1_customItem_HTMLCommand", BindingFlags.Instance | BindingFlags.NonPublic);
            // The menu item's Tag is the command passed on to OnHTMLCommand.
            handler.Invoke(host.Inner, new object[] { new MenuItem { Tag = "mailheaders" }, EventArgs.Empty });
            Assert.Equal(new[] { "mailheaders" }, commands);

            var requests = new List<string>();
            host.Viewer.OnRequestAction += (k, v) => { requests.Add(k + " " + v); throw new InvalidOperationException("host"); };
            // With show=false the item is added without being shown; selecting it then lets the
            // Source handler report its key together with action=messagesource.
            host.Viewer.AddFileToList("Html", "h", "", "<p>Hallo.</p>", 0, "html", 0, false, "", "show=false");
            host.Viewer.SelectedReference = "h";
            typeof(MultiDocViewer).GetMethod("webBrowser1_customItem_Source", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host.Inner, new object[] { null, EventArgs.Empty });
            Assert.Equal(new[] { "h action=messagesource" }, requests);
        }

        [Fact]
        public void ConvertHTMLEmbedded_EmbedsLocalImages()
        {
            string png = host.PathOf("logo.png");
            // The three bytes are no PNG, so the image/png type in the data URI must come from the
            // file name.
            File.WriteAllBytes(png, new byte[] { 1, 2, 3 });
            string html = "<p><IMG alt=\"x\" src=\"[&filedir]/logo.png\"></p>";
            // The [&filedir] placeholder resolves against the given folder. A leading "1" marks
            // that an image was embedded; "0" means the HTML came back unchanged, as with an empty
            // folder or an image that does not exist.
            Assert.Equal("1<p><IMG alt=\"x\" src=\"data:image/png;base64,AQID\"></p>", host.Viewer.ConvertHTMLEmbedded(html, host.Dir));
            Assert.Equal("0" + html, host.Viewer.ConvertHTMLEmbedded(html, ""));
            Assert.Equal("0<img src=\"/nergens.png\">", host.Viewer.ConvertHTMLEmbedded("<img src=\"/nergens.png\">", host.Dir));
        }

        [Fact]
        public void HtmlToPdfAndBack()
        {
            string target = host.PathOf("html.pdf");
            Assert.True(host.Viewer.HTMLToPDFDocument("<p>Omgezet</p>", target));
            Assert.Equal("Omgezet", Samples.PdfPages(target)[0]);

            string page = host.PathOf("pagina.html");
            File.WriteAllText(page, "<html><body><p>Webpagina</p></body></html>");
            host.Viewer.AddFileToList("Pagina", "w", page, "");
            string saved = host.PathOf("opgeslagen.pdf");
            // Mono's WebBrowser has no engine and gives back no document text: the PDF is blank here.
            host.Viewer.DoeRequestAction("w", "action=htmltopdf&filename=" + saved);
            Assert.Equal(1, Samples.PageCount(saved));
            // The saved PDF joins the list as the second row, so index 1 gives its key.
            Assert.Equal(saved, host.Viewer.GetFileName(host.Viewer.GetFileKey(1)));
            Assert.True(host.Viewer.SaveDocument(host.PathOf("getoond.pdf")));
        }

        [Fact]
        public void ResizeThis_SizesTheControl()
        {
            // A docked control takes its size from the parent, so docking is switched off first.
            host.Viewer.Dock = DockStyle.None;
            host.Viewer.ResizeThis(900, 600, 3);
            // 900 / 3 and 600 / 3 give 300 by 200; the control ends one pixel larger each way.
            Assert.Equal(new System.Drawing.Size(301, 201), host.Viewer.Size);
        }

        /// <summary>
        /// Builds a FILEGROUPDESCRIPTORW: a 4-byte count, then one 592-byte FILEDESCRIPTORW per
        /// name, with the UTF-16 file name at offset 72 of each record. Two names give 1188 bytes,
        /// with the second name at byte 668.
        /// </summary>
        private static MemoryStream Descriptor(params string[] names)
        {
            var bytes = new byte[4 + 592 * names.Length];
            BitConverter.GetBytes(names.Length).CopyTo(bytes, 0);
            for (int i = 0; i < names.Length; i++)
                Encoding.Unicode.GetBytes(names[i]).CopyTo(bytes, 4 + 592 * i + 72);
            return new MemoryStream(bytes);
        }

        [Fact]
        public void GetClipboardFiles_SavesDroppedAndVirtualFiles()
        {
            string source = host.PathOf("bron.txt");
            File.WriteAllText(source, "gekopieerd");
            Directory.CreateDirectory(host.PathOf("doel"));
            Clipboard.SetFileDropList(new System.Collections.Specialized.StringCollection { source });
            // A dropped file list is copied into the target folder, and the reply names the copied
            // files.
            Assert.Equal("files=bron.txt", host.Viewer.GetClipboardFiles(host.PathOf("doel")));
            Assert.Equal("gekopieerd", File.ReadAllText(host.PathOf("doel/bron.txt")));

            var data = new DataObject();
            data.SetData("FILEGROUPDESCRIPTORW", Descriptor("mail.eml", "bijlage.txt"));
            // The FileContents streams pair by index with the descriptor's names.
            data.SetData("FileContents", new[] { new MemoryStream(Encoding.ASCII.GetBytes("From: a")), new MemoryStream(Encoding.ASCII.GetBytes("B")) });
            Clipboard.SetDataObject(data);
            Directory.CreateDirectory(host.PathOf("virtueel"));
            Assert.Equal("files=mail.eml,bijlage.txt", host.Viewer.GetClipboardFiles(host.PathOf("virtueel")));
            Assert.Equal("From: a", File.ReadAllText(host.PathOf("virtueel/mail.eml")));

            Clipboard.SetText("tekst");
            // Text on the clipboard holds no files, so the reply is the error string instead of a
            // file list.
            Assert.Equal("fout: geen files in clipboard", host.Viewer.GetClipboardFiles(host.Dir));
        }
    }
}
