// Stand-in for DevExpress.Pdf (see README.md): PDF documents held and written by PDFsharp;
// printing renders the pages with poppler-utils and sends them through System.Drawing.Printing.
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using DevExpress.Internal;
using Sharp = PdfSharp.Pdf;
using SharpIO = PdfSharp.Pdf.IO;

namespace DevExpress.Pdf
{
    /// <summary>A page of a loaded document, with the rotation it will be written with.</summary>
    public class PdfPage
    {
        internal readonly Sharp.PdfPage Source;
        private int rotate;

        internal PdfPage(Sharp.PdfPage source)
        {
            Source = source;
            rotate = source.Rotate;
        }

        /// <summary>Degrees clockwise, kept between 0 and 270.</summary>
        public int Rotate
        {
            get => rotate;
            set => rotate = ((value % 360) + 360) % 360;
        }
    }

    public class PdfDocument
    {
        public List<PdfPage> Pages { get; } = new List<PdfPage>();
    }

    public class PdfPrinterSettings
    {
        public PdfPrinterSettings(PrinterSettings settings)
        {
            Settings = settings;
        }

        public PrinterSettings Settings { get; }
    }

    public class PdfQueryPageSettingsEventArgs : EventArgs
    {
        public int PageNumber { get; set; }
        public PageSettings PageSettings { get; set; }
    }

    public class PdfSelectionContent
    {
        public string Text { get; set; } = string.Empty;
    }

    public class PdfDocumentProcessor : IDisposable
    {
        public PdfDocument Document { get; private set; } = new PdfDocument();

        public void CreateEmptyDocument() => Document = new PdfDocument();

        public void LoadDocument(string fileName) => LoadDocument(File.ReadAllBytes(fileName));

        /// <summary>The whole stream is read from its start, wherever its position stands.</summary>
        public void LoadDocument(Stream stream) => LoadDocument(Tools.ReadAll(stream));

        public void AppendDocument(Stream stream) => Document.Pages.AddRange(Open(Tools.ReadAll(stream)));

        private void LoadDocument(byte[] pdf)
        {
            Document = new PdfDocument();
            Document.Pages.AddRange(Open(pdf));
        }

        internal static List<PdfPage> Open(byte[] pdf)
        {
            var source = SharpIO.PdfReader.Open(new MemoryStream(pdf), SharpIO.PdfDocumentOpenMode.Import);
            var pages = new List<PdfPage>();
            foreach (Sharp.PdfPage page in source.Pages)
                pages.Add(new PdfPage(page));
            return pages;
        }

        internal byte[] ToBytes()
        {
            // Only the pages go into the written file, each with its Rotate; the loaded file's
            // document-wide parts such as its outline and metadata are not carried over, where
            // DevExpress saves them with the document.
            var target = new Sharp.PdfDocument();
            foreach (var page in Document.Pages)
            {
                var added = target.AddPage(page.Source);
                added.Rotate = page.Rotate;
            }
            using (var ms = new MemoryStream())
            {
                target.Save(ms, false);
                return ms.ToArray();
            }
        }

        public void SaveDocument(string fileName) => File.WriteAllBytes(fileName, ToBytes());

        public void SaveDocument(Stream stream) => SaveDocument(stream, false);

        public void SaveDocument(Stream stream, bool leaveOpen)
        {
            byte[] bytes = ToBytes();
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Prints the pages in the settings' range (all pages unless PrintRange is SomePages).</summary>
        public void Print(PdfPrinterSettings settings)
        {
            Tools.Print(ToBytes(), Document.Pages.Count, settings.Settings, settings.Settings.DefaultPageSettings);
        }

        public void Dispose()
        {
        }
    }
}
