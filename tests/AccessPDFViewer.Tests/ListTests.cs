/*
 * Tests the file list and the document pane. It covers showing PDFs from a file and from base64,
 * keeping zoom and scroll per item, and the order of pinned, child and trimmed rows. It also
 * checks the calls that move, pin, rename and remove rows, lookups by key and index, real mouse
 * clicks on rows, and the icon for unknown file types. Rows are read as the display text of the
 * private image list box, where a child shows with a "  --> " prefix.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraPdfViewer;
using Xunit;

namespace AccessPDFViewer.Tests
{
    public class ListTests : IDisposable
    {
        private readonly Host host = new Host();
        public void Dispose() => host.Dispose();

        private ImageListBoxControl List => host.Part<ImageListBoxControl>("imageListBoxControl1");
        private string[] Rows => List.Items.Select(i => i.Value.ToString()).ToArray();
        private Label PageLabel => host.Part<Label>("label1");

        [Fact]
        public void AddFileToList_ShowsPdfWithPageLabelAndRaisesPageChange()
        {
            var pages = new List<int>();
            // The page change event is recorded to show that displaying the file raises it for
            // page 1.
            host.Viewer.OnPDFPageChange += p => pages.Add(p);
            string pdf = Samples.Pdf(host.PathOf("twee.pdf"), "een", "twee");

            Assert.True(host.Viewer.AddFileToList("Twee", "k1", pdf, ""));

            var viewer = host.Part<PdfViewer>("pdfViewer1");
            Assert.True(viewer.Visible);
            Assert.Equal(pdf, viewer.DocumentFilePath);
            // The label counts from page 1 against the total pages of the shown PDF.
            Assert.Equal("Pagina 1 van 2", PageLabel.Text);
            Assert.Contains(1, pages);
        }

        [Fact]
        public void Base64Pdf_IsShown()
        {
            string b64 = Convert.ToBase64String(File.ReadAllBytes(Samples.Pdf(host.PathOf("b.pdf"), "x", "y", "z")));
            // The file name names no file on disk; the document comes from the base64 contents,
            // typed as application/pdf.
            host.Viewer.AddFileToList("Bijlage", "b1", "bijlage.pdf", b64, 0, "application/pdf");
            var viewer = host.Part<PdfViewer>("pdfViewer1");
            Assert.True(viewer.IsDocumentOpened);
            Assert.Equal(3, viewer.PageCount);
        }

        [Fact]
        public void ZoomAndScroll_ComeBackWhenTheItemIsShownAgain()
        {
            string pdf = Samples.Pdf(host.PathOf("lang.pdf"), "1", "2", "3", "4");
            host.Viewer.AddFileToList("Lang", "l", pdf, "");
            var viewer = host.Part<PdfViewer>("pdfViewer1");
            viewer.ZoomMode = PdfZoomMode.Custom;
            viewer.ZoomFactor = 150;
            viewer.VerticalScrollPosition = 0.5f;
            host.Viewer.AddFileToList("Ander", "o", Samples.Pdf(host.PathOf("o.pdf"), "o"), "");
            // Showing another item resets the zoom mode to FitToVisible, so the custom values seen
            // later must be restored from what item "l" kept.
            Assert.Equal(PdfZoomMode.FitToVisible, viewer.ZoomMode);

            host.Viewer.SelectedReference = "l";
            Assert.Equal(PdfZoomMode.Custom, viewer.ZoomMode);
            Assert.Equal(150, viewer.ZoomFactor);
            // The scroll position is compared to two decimal places.
            Assert.Equal(0.5f, viewer.VerticalScrollPosition, 2);
        }

        [Fact]
        public void List_StatusIconsChildrenAndMaxItemsTrimmingTheOldestUnpinnedRow()
        {
            // With MaxItems at 2 the four adds still leave four rows; the trim only shows on the
            // fifth add.
            host.Viewer.MaxItems = 2;
            string pdf = Samples.Pdf(host.PathOf("a.pdf"), "a");
            host.Viewer.AddFileToList("Oud", "oud", pdf, "", 12);
            host.Viewer.AddFileToList("Vast", "vast", pdf, "", 0, "file", 0, true);
            host.Viewer.AddFileToList("Kind", "kind", pdf, "", 0, "file", 0, false, "vast");
            host.Viewer.AddFileToList("Nieuw", "nieuw", pdf, "", 0, "file", -1);
            Assert.Equal(new[] { "Nieuw", "  --> Kind", "Vast", "Oud" }, Rows);

            host.Viewer.AddFileToList("Nieuwer", "nieuwer", pdf, "", 0, "file", -1);
            // Only "Oud", the oldest unpinned row, goes; the pinned "Vast" and its child stay.
            Assert.Equal(new[] { "Nieuwer", "Nieuw", "  --> Kind", "Vast" }, Rows);
            Assert.Equal(43, List.Items[0].ImageIndex);
            host.Viewer.ZetStatus("nieuw", 12);
            // Changing a row's status by key changes the image index of that row.
            Assert.Equal(8, List.Items[1].ImageIndex);

            using (var bmp = new Bitmap(List.Width, List.Height))
            {
                List.DrawToBitmap(bmp, new Rectangle(Point.Empty, List.Size));
                // Samples a pixel three in from the list's right edge and three below the top
                // row's top, where that row is expected to show #E8DCC9.
                Assert.Equal(ColorTranslator.FromHtml("#E8DCC9").ToArgb(), bmp.GetPixel(List.Width - 3, List.GetItemRectangle(0).Top + 3).ToArgb());
            }
        }

        [Fact]
        public void Aansturing_ShowReloadReadonly_AndARepeatedKeyBringsItsChildrenUp()
        {
            host.Viewer.MaxItems = 10;
            string a = Samples.Pdf(host.PathOf("a.pdf"), "a"), b = Samples.Pdf(host.PathOf("b.pdf"), "b");
            host.Viewer.AddFileToList("Ouder", "p", a, "");
            host.Viewer.AddFileToList("Kind", "c", a, "", 0, "file", 0, false, "p");
            host.Viewer.AddFileToList("Ander", "x", a, "", 0, "file", 0, false, "", "show=false");
            // The show=false add leaves the selection on the child added before it.
            Assert.Equal("c", host.Viewer.SelectedReference);

            // Adding key "p" again with reload=true swaps its file for b and selects it, without
            // adding a second row.
            host.Viewer.AddFileToList("Ouder", "p", b, "", 0, "file", 0, false, "", "reload=true&readonly=false");
            // The parent moves back to the top with its child directly under it.
            Assert.Equal(new[] { "Ouder", "  --> Kind", "Ander" }, Rows);
            Assert.Equal(b, host.Viewer.GetFileName("p"));
            Assert.Equal("p", host.Viewer.SelectedReference);
        }

        [Fact]
        public void DroppingFiles_AddsThem()
        {
            string pdf = Samples.Pdf(host.PathOf("drop.pdf"), "d");
            var data = new DataObject(DataFormats.FileDrop, new[] { pdf });
            // OnDragDrop is protected, so it is invoked by reflection to raise DragDrop with a
            // file list and no real drag.
            var drop = typeof(Control).GetMethod("OnDragDrop", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            drop.Invoke(List, new object[] { new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
            // The row shows the file name without its extension, and the dropped file is found
            // under the key "9|" plus that name.
            Assert.Equal(new[] { "drop" }, Rows);
            Assert.Equal(pdf, host.Viewer.GetFileName("9|drop"));
        }

        [Fact]
        public void ManageTheList()
        {
            string pdf = Samples.Pdf(host.PathOf("m.pdf"), "m");
            foreach (var key in new[] { "a", "b", "c" })
                host.Viewer.AddFileToList("T" + key, key, pdf, "", 0, "file", -1);
            host.Viewer.AddFileToList("Kind", "k", pdf, "", 0, "file", -1, false, "b");
            Assert.Equal(new[] { "Ta", "Tb", "Tc", "  --> Kind" }, Rows);

            // Moving "c" up one row puts it above "b", and the child still follows "b".
            host.Viewer.MoveItem("c", -1);
            Assert.Equal(new[] { "Ta", "Tc", "Tb", "  --> Kind" }, Rows);
            Assert.True(host.Viewer.IsChild("k"));
            Assert.False(host.Viewer.IsChild("a"));

            host.Viewer.SetPinned("a", true);
            Assert.True(host.Viewer.GetPinStatus("a"));
            host.Viewer.SetPinned("a", false);
            Assert.False(host.Viewer.GetPinStatus("a"));

            // RemoveFromParent on "b" removes its child row and keeps "b" itself.
            Assert.True(host.Viewer.RemoveFromParent("b"));
            Assert.Equal(new[] { "Ta", "Tc", "Tb" }, Rows);
            host.Viewer.SelectedReference = "b";
            // Removing the selected row moves the selection to "c"; an unknown key changes
            // nothing.
            host.Viewer.RemoveFromList("b");
            host.Viewer.RemoveFromList("onbekend");
            Assert.Equal(new[] { "Ta", "Tc" }, Rows);
            Assert.Equal("c", host.Viewer.SelectedReference);

            host.Viewer.SelectedReference = "c";
            // SetReference renames the shown text of the selected row.
            host.Viewer.SetReference("Hernoemd");
            Assert.Equal(new[] { "Ta", "Hernoemd" }, Rows);

            host.Viewer.CloseDocument();
            Assert.False(host.Part<PdfViewer>("pdfViewer1").IsDocumentOpened);
            // Closing the document also empties the page label.
            Assert.Equal("", PageLabel.Text);
            host.Viewer.ClearFileList();
            Assert.Empty(Rows);
        }

        [Fact]
        public void ReadTheList()
        {
            string pdf = Samples.Pdf(host.PathOf("r.pdf"), "r");
            host.Viewer.AddFileToList("Titel", "sleutel", pdf, "");
            host.Viewer.AddFileToList("Html", "h", "", "<p>Hallo.</p>", 0, "html", 0, false, "", "show=false");
            Assert.Equal(pdf, host.Viewer.GetFileName("sleutel"));
            // An item with no file name gives back its title instead.
            Assert.Equal("Html", host.Viewer.GetFileName("h"));
            Assert.Equal("Titel", host.Viewer.GetTitle("sleutel"));
            Assert.Equal("<p>Hallo.</p>", host.Viewer.GetContents("h"));
            Assert.Equal("sleutel", host.Viewer.GetFileKey(0));
            // An index past the last row gives an empty key, just as an unknown key gives an empty
            // title.
            Assert.Equal("", host.Viewer.GetFileKey(2));
            Assert.Equal("", host.Viewer.GetTitle("onbekend"));
        }

        [Fact]
        public void Clicks_ReachTheHostWithButtonAndSelection()
        {
            var clicks = new List<string>();
            host.Viewer.OnFilelistClick += (f, b, s) => clicks.Add($"list {f} {b} {s}");
            host.Viewer.OnFileImageClick += (f, b, s) => clicks.Add($"image {f} {b} {s}");
            host.Viewer.MultiSelect = true;
            // With DetectImageClick on, a click in a row's image area raises only
            // OnFileImageClick.
            host.Viewer.DetectImageClick = true;
            string pdf = Samples.Pdf(host.PathOf("c.pdf"), "c");
            host.Viewer.AddFileToList("Een", "1", pdf, "", 0, "file", -1);
            host.Viewer.AddFileToList("Twee", "2", pdf, "", 0, "file", -1);
            List.SetSelected(0, true);
            List.SetSelected(1, true);
            var row = List.GetItemRectangle(1);
            // A right click (xdotool button 3) at x = 60 reaches the host as button 2, with both
            // selected keys as "1,2".
            Host.Click(List, new Point(60, row.Top + 2), 3);
            // A left click at x = 3 falls on the row's image and reports button 1 with an empty
            // selection.
            Host.Click(List, new Point(3, row.Top + 2), 1);
            Assert.Equal(new[] { "list 2 2 1,2", "image 2 1 " }, clicks);
        }

        [Fact]
        public void SelectedContents_FollowsTheRowKeys_AlsoForChildren()
        {
            host.Viewer.MultiSelect = true;
            host.Viewer.AddFileToList("Ouder", "p", "", "<p>ouder.</p>", 0, "html", -1, false, "", "show=false");
            host.Viewer.AddFileToList("Kind", "c", "", "<p>kind.</p>", 0, "html", -1, false, "p", "show=false");
            List.SetSelected(0, true);
            List.SetSelected(1, true);
            // The child's row text carries the prefix, yet its contents are still found through
            // its key.
            Assert.Equal(new[] { "<p>ouder.</p>", "<p>kind.</p>" }, ((MultiDocumentViewer.MultiDocViewer)host.Inner).SelectedContents);
        }

        [Fact]
        public void UnknownTypes_ShowTheIcon()
        {
            File.WriteAllText(host.PathOf("data.xyz"), "?");
            host.Viewer.AddFileToList("Data", "d", host.PathOf("data.xyz"), "");
            var picture = host.Part<Velravex.Presentation.Controls.PictureEditor>("pictureEdit1");
            Assert.True(picture.Visible);
            // Assert.Same checks that the editor holds the very Image instance of the
            // UnknownFileIcon box.
            Assert.Same(host.Part<PictureBox>("UnknownFileIcon").Image, picture.ImageSource);
        }
    }
}
