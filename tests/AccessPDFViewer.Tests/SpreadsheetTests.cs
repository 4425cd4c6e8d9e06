/*
 * Tests the spreadsheet and text editing views of the viewer. The spreadsheet's first child
 * control is read as a DataGridView, and its indexer is [column, row]. The tests cover saving
 * workbooks back to their own format, keeping edits when switching between documents, HTML for a
 * selection, toolbar settings files that persist, and printing. Printing opens a modal dialog, so
 * a WinForms timer is started first to click that dialog's accept button.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraRichEdit;
using DevExpress.XtraSpreadsheet;
using Xunit;

namespace AccessPDFViewer.Tests
{
    public class SpreadsheetTests : IDisposable
    {
        private readonly Host host = new Host();
        private readonly string workingDir = Environment.CurrentDirectory;

        public SpreadsheetTests()
        {
            // The working directory is moved to the host folder for each test and put back in
            // Dispose. The toolbar settings files checked below are expected there.
            Environment.CurrentDirectory = host.Dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = workingDir;
            host.Dispose();
        }

        /// <summary>
        /// The first child of the spreadsheet control is read as the grid that holds the cell
        /// values.
        /// </summary>
        private DataGridView Grid => (DataGridView)host.Part<SpreadsheetControl>("spreadsheetControl1").Controls[0];

        private string Csv(string name, string content)
        {
            File.WriteAllText(host.PathOf(name), content);
            return host.PathOf(name);
        }

        [Fact]
        public void Workbooks_AreShownAndSavedBackInTheirOwnFormat()
        {
            string csv = Csv("cijfers.csv", "Naam,Aantal\nappels,3\n");
            host.Viewer.AddFileToList("Cijfers", "c", csv, "", 0, "file", 0, false, "", "readonly=false");
            Assert.True(host.Part<Panel>("spreadSheetPanel").Visible);
            // [0, 1] is column 0, row 1: the first cell under the header line "Naam,Aantal".
            Assert.Equal("appels", Grid[0, 1].Value);
            Grid[1, 1].Value = "5";
            Assert.True(host.Viewer.Save());
            // Save writes the CSV back with the same layout, including the "\n" line endings, and
            // only the edited cell changes.
            Assert.Equal("Naam,Aantal\nappels,5\n", File.ReadAllText(csv));

            string xlsx = host.PathOf("cijfers.xlsx");
            ((DevExpress.XtraSpreadsheet.SpreadsheetControl)Grid.Parent).SaveDocument(xlsx);
            host.Viewer.AddFileToList("Excel", "x", xlsx, "", 0, "file", 0, false, "", "readonly=false");
            Assert.Equal("5", Grid[1, 1].Value);
            Grid[1, 1].Value = "7";
            // Switching to "c" and back to "x" must keep the unsaved edit "7".
            host.Viewer.SelectedReference = "c";
            host.Viewer.SelectedReference = "x";
            Assert.Equal("7", Grid[1, 1].Value);
        }

        [Fact]
        public void GetSelectedContent_GivesTheSelectedCellsAsHtml()
        {
            host.Viewer.AddFileToList("Cijfers", "c", Csv("sel.csv", "a,b,c\n1,2,3\n"), "");
            Grid.ClearSelection();
            Grid[1, 0].Selected = true;
            Grid[2, 1].Selected = true;
            // Only (col 1, row 0) and (col 2, row 1) are selected, yet the HTML holds the
            // rectangle that covers both, including "c" and "2".
            Assert.Contains("<tr><td>b</td><td>c</td></tr><tr><td>2</td><td>3</td></tr>", host.Viewer.GetSelectedContent());
        }

        [Fact]
        public void EditableDocuments_ShowTheToolbar_WhoseQuickAccessLinksAreKept()
        {
            string txt = host.PathOf("a.txt");
            File.WriteAllText(txt, "tekst");
            host.Viewer.AddFileToList("Tekst", "t", txt, "", 0, "file", 0, false, "", "readonly=false");
            var ribbon = host.Part<Panel>("richEditPanel").Controls.OfType<RibbonControl>().Single();
            // Adding a quick access link is expected to write the toolbar to richeditQA.xml at
            // once.
            ribbon.Toolbar.ItemLinks.Add(ribbon.Commands.First(c => c.Name == "Bold"));
            Assert.Contains("Bold", File.ReadAllText(host.PathOf("richeditQA.xml")));

            File.WriteAllText(host.PathOf("b.txt"), "meer");
            host.Viewer.AddFileToList("Meer", "m", host.PathOf("b.txt"), "", 0, "file", 0, false, "", "readonly=false");
            // The ribbon is looked up again because opening another editable document can replace
            // it. It must come back with only the saved "Bold" link.
            ribbon = host.Part<Panel>("richEditPanel").Controls.OfType<RibbonControl>().Single();
            Assert.Equal(new[] { "Bold" }, ribbon.Toolbar.ItemLinks.Select(l => l.Item.Name));

            host.Viewer.AddFileToList("Cijfers", "c", Csv("c.csv", "a\n"), "", 0, "file", 0, false, "", "readonly=false");
            var sheetRibbon = host.Part<Panel>("spreadSheetPanel").Controls.OfType<RibbonControl>().Single();
            sheetRibbon.Toolbar.ItemLinks.Add(sheetRibbon.Commands.First());
            Assert.True(File.Exists(host.PathOf("SpreadSheetQA.xml")));

            // Without "readonly=false", the text opens with no ribbon.
            host.Viewer.AddFileToList("Alleen lezen", "r", host.PathOf("a.txt"), "");
            Assert.Empty(host.Part<Panel>("richEditPanel").Controls.OfType<RibbonControl>());
        }

        /// <summary>Chooses OK in the print dialog that the next call opens.</summary>
        private void AcceptPrintDialog()
        {
            // A WinForms timer ticks through the message loop, which keeps running while the modal
            // dialog is open. This is why it can find and click the dialog even though
            // PrintDocument does not return until the dialog closes.
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                // The dialog is taken to be any open form other than the host window that has an
                // accept button. Until one appears, each tick does nothing.
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != host.Form && f.AcceptButton != null);
                if (dialog == null) return;
                timer.Stop();
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
        }

        [Fact]
        public void PrintDocument_OfSpreadsheetAndText_PrintsThroughTheirDialogs()
        {
            host.Viewer.AddFileToList("Cijfers", "c", Csv("print.csv", "Afdrukken,1\n"), "");
            // The time taken just before printing is passed to Samples.PrintedPdf, and the
            // printout is expected to have one page.
            var before = DateTime.UtcNow;
            AcceptPrintDialog();
            Assert.True(host.Viewer.PrintDocument());
            Assert.Equal(1, Samples.PageCount(Samples.PrintedPdf(before)));

            File.WriteAllText(host.PathOf("print.txt"), "Tekst afdrukken");
            host.Viewer.AddFileToList("Tekst", "t", host.PathOf("print.txt"), "");
            before = DateTime.UtcNow;
            AcceptPrintDialog();
            Assert.True(host.Viewer.PrintDocument());
            Assert.Equal(1, Samples.PageCount(Samples.PrintedPdf(before)));
        }
    }
}
