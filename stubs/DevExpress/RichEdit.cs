// Stand-in for DevExpress.XtraRichEdit (see README.md): the rich-text control, shown and edited in a
// WinForms RichTextBox, and the same document unseen in RichEditDocumentServer.
using System;
using System.IO;
using System.Windows.Forms;
using DevExpress.Internal;
using DevExpress.Pdf;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    /// <summary>
    /// Imitates the DevExpress rich-edit control and its unseen document server on a WinForms
    /// RichTextBox, and sends their loading, saving, PDF export and printing through DocumentIO.
    /// </summary>
    public enum DocumentFormat { Undefined, PlainText, Rtf, Html, OpenXml, Doc, OpenDocument }
    public enum RichEditRulerVisibility { Hidden }

    public class RulerOptions
    {
        /// <summary>
        /// This value is stored but never read, since the RichTextBox draws no ruler. Hidden is the
        /// only value the enum offers.
        /// </summary>
        public RichEditRulerVisibility Visibility { get; set; }
    }

    public class RichEditControlOptions
    {
        public RulerOptions HorizontalRuler { get; } = new RulerOptions();
        public RulerOptions VerticalRuler { get; } = new RulerOptions();
    }

    public class PopupMenuShowingEventArgs : EventArgs
    {
        public DevExpress.Utils.Menu.DXPopupMenu Menu { get; } = new DevExpress.Utils.Menu.DXPopupMenu();
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class RichEditDocumentServer : IDisposable
    {
        public Document Document { get; } = new Document(new RichTextBox());

        public void CreateNewDocument() => Document.Clear();
        public void LoadDocument(string fileName) => LoadDocument(fileName, DocumentIO.FromExtension(fileName));
        public void LoadDocument(string fileName, DocumentFormat format) => DocumentIO.Load(Document, File.ReadAllBytes(fileName), format);
        public void LoadDocumentTemplate(string fileName) => LoadDocument(fileName);
        public void SaveDocument(string fileName, DocumentFormat format) => File.WriteAllBytes(fileName, DocumentIO.Export(Document, format));
        public void ExportToPdf(string fileName) => File.WriteAllBytes(fileName, DocumentIO.Export(Document, DocumentFormat.Undefined));

        public void ExportToPdf(Stream stream)
        {
            byte[] pdf = DocumentIO.Export(Document, DocumentFormat.Undefined);
            stream.Write(pdf, 0, pdf.Length);
        }

        public void Dispose() => Document.Box.Dispose();
    }

    public class RichEditControl : UserControl
    {
        private readonly RichTextBox box = new RichTextBox { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, HideSelection = false };

        public RichEditControl()
        {
            Document = new Document(box);
            Controls.Add(box);
            box.TextChanged += (s, e) =>
            {
                ContentChanged?.Invoke(this, EventArgs.Empty);
                OnTextChanged(EventArgs.Empty);
            };
            // Raised on right mouse-up with a new, empty menu that nothing here shows once the
            // handlers return. DevExpress instead fills the menu with its default items before
            // raising the event, and then shows it.
            box.MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) PopupMenuShowing?.Invoke(this, new PopupMenuShowingEventArgs()); };
        }

        public Document Document { get; }
        public RichEditControlOptions Options { get; } = new RichEditControlOptions();
        public event EventHandler ContentChanged;
        public event EventHandler DocumentLoaded;
        public event PopupMenuShowingEventHandler PopupMenuShowing;

        public bool ReadOnly
        {
            get => box.ReadOnly;
            set => box.ReadOnly = value;
        }

        public string HtmlText => Document.HtmlText;

        public void CreateNewDocument() => Document.Clear();

        public void LoadDocument(string fileName) => LoadDocument(fileName, DocumentIO.FromExtension(fileName));

        public void LoadDocument(string fileName, DocumentFormat format) => Open(File.ReadAllBytes(fileName), format);

        public void LoadDocument(byte[] data) => Open(data, DocumentIO.FromContent(data));

        private void Open(byte[] data, DocumentFormat format)
        {
            DocumentIO.Load(Document, data, format);
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void SaveDocument(string fileName, DocumentFormat format) => File.WriteAllBytes(fileName, DocumentIO.Export(Document, format));

        public void ExportToPdf(string fileName) => File.WriteAllBytes(fileName, DocumentIO.Export(Document, DocumentFormat.Undefined));

        public void ExportToPdf(Stream stream)
        {
            byte[] pdf = DocumentIO.Export(Document, DocumentFormat.Undefined);
            stream.Write(pdf, 0, pdf.Length);
        }

        /// <summary>Prints the document, as PDF pages, to the printer chosen in the dialog.</summary>
        public void ShowPrintDialog()
        {
            using (var dialog = new PrintDialog { UseEXDialog = true })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                byte[] pdf = DocumentIO.Export(Document, DocumentFormat.Undefined);
                Tools.Print(pdf, PdfDocumentProcessor.Open(pdf).Count, dialog.PrinterSettings);
            }
        }

        /// <summary>A ribbon strip offering the commands this control carries out.</summary>
        public RibbonControl CreateRibbon()
        {
            var ribbon = new RibbonControl();
            ribbon.AddCommand("Bold", "Vet", () => ToggleStyle(System.Drawing.FontStyle.Bold));
            ribbon.AddCommand("Italic", "Cursief", () => ToggleStyle(System.Drawing.FontStyle.Italic));
            ribbon.AddCommand("Underline", "Onderstrepen", () => ToggleStyle(System.Drawing.FontStyle.Underline));
            ribbon.AddCommand("Undo", "Ongedaan maken", box.Undo);
            ribbon.AddCommand("Cut", "Knippen", box.Cut);
            ribbon.AddCommand("Copy", "Kopiëren", box.Copy);
            ribbon.AddCommand("Paste", "Plakken", box.Paste);
            return ribbon;
        }

        private void ToggleStyle(System.Drawing.FontStyle style)
        {
            var font = box.SelectionFont ?? box.Font;
            box.SelectionFont = new System.Drawing.Font(font, font.Style ^ style);
        }
    }
}
