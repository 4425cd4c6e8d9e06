// Stand-in for DevExpress.XtraPdfViewer (see README.md): a scrollable control showing the pages that
// poppler-utils' pdftoppm renders; text comes from pdftotext, printing goes to the printer through
// System.Drawing.Printing. It also works unseen: nothing is rendered until it is shown.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Internal;
using DevExpress.Pdf;
using DevExpress.XtraBars;

namespace DevExpress.XtraPdfViewer
{
    public enum PdfZoomMode { Custom, PageLevel, FitToWidth, FitToVisible }
    public enum PdfNavigationPanePageVisibility { None }
    public enum PdfNavigationPaneVisibility { Hidden }

    public class PdfDocumentChangedEventArgs : EventArgs
    {
    }
    public delegate void PdfDocumentChangedEventHandler(object sender, PdfDocumentChangedEventArgs e);

    public class PdfPopupMenuShowingEventArgs : EventArgs
    {
        public List<BarItemLink> ItemLinks { get; } = new List<BarItemLink>();
    }
    public delegate void PdfPopupMenuShowingEventHandler(object sender, PdfPopupMenuShowingEventArgs e);

    public class PdfScrollPositionChangedEventArgs : EventArgs
    {
        public PdfScrollPositionChangedEventArgs(float horizontal, float vertical) { HorizontalPosition = horizontal; VerticalPosition = vertical; }
        public float HorizontalPosition { get; }
        public float VerticalPosition { get; }
    }
    public delegate void PdfScrollPositionChangedEventHandler(object sender, PdfScrollPositionChangedEventArgs e);

    public class PdfZoomChangedEventArgs : EventArgs
    {
        public PdfZoomChangedEventArgs(float factor, PdfZoomMode mode) { ZoomFactor = factor; ZoomMode = mode; }
        public float ZoomFactor { get; }
        public PdfZoomMode ZoomMode { get; }
    }
    public delegate void PdfZoomChangedEventHandler(object sender, PdfZoomChangedEventArgs e);

    public class PdfViewer : UserControl
    {
        /// <summary>
        /// Pages are rendered once as pictures at this resolution and then only scaled, so text
        /// blurs at high zoom; DevExpress redraws the pages for each zoom.
        /// </summary>
        private const int RenderDpi = 100;
        private const int Gap = 8;
        private readonly Panel pagesPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.DimGray };
        private readonly List<PictureBox> pageBoxes = new List<PictureBox>();
        private byte[] document;
        private int currentPage;
        private bool rendered;
        private string selection = string.Empty;
        private PdfZoomMode zoomMode = PdfZoomMode.FitToWidth;
        private float zoomFactor = 100;
        private float horizontal, vertical;

        public PdfViewer()
        {
            Controls.Add(pagesPanel);
            pagesPanel.Scroll += (s, e) => ScrollMoved();
            pagesPanel.MouseWheel += (s, e) => ScrollMoved();
            pagesPanel.MouseDown += (s, e) => PageMouseDown(pagesPanel, e);
            pagesPanel.Resize += (s, e) => ArrangePages();
        }

        public event PdfDocumentChangedEventHandler DocumentChanged;
        public event PdfPopupMenuShowingEventHandler PopupMenuShowing;
        public event PdfScrollPositionChangedEventHandler ScrollPositionChanged;
        public event PdfZoomChangedEventHandler ZoomChanged;

        public PdfNavigationPanePageVisibility NavigationPanePageVisibility { get; set; }
        public PdfNavigationPaneVisibility NavigationPaneInitialVisibility { get; set; }
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Kept but never read: no status dialog appears while printing, where DevExpress shows one
        /// when it is true.
        /// </summary>
        public bool ShowPrintStatusDialog { get; set; }
        public bool IsDocumentOpened => document != null;
        public string DocumentFilePath { get; private set; } = string.Empty;
        public int PageCount { get; private set; }

        public int CurrentPageNumber
        {
            get => currentPage;
            set
            {
                if (!IsDocumentOpened) return;
                currentPage = Math.Max(1, Math.Min(PageCount, value));
                if (rendered && pageBoxes.Count >= currentPage)
                    pagesPanel.AutoScrollPosition = new Point(-pagesPanel.AutoScrollPosition.X, pageBoxes[currentPage - 1].Top - pagesPanel.AutoScrollPosition.Y - Gap);
                ScrollPositionChanged?.Invoke(this, new PdfScrollPositionChangedEventArgs(horizontal, vertical));
            }
        }

        public PdfZoomMode ZoomMode
        {
            get => zoomMode;
            set { zoomMode = value; ArrangePages(); ZoomChanged?.Invoke(this, new PdfZoomChangedEventArgs(zoomFactor, zoomMode)); }
        }

        /// <summary>In percent of the page's actual size; used in the Custom zoom mode.</summary>
        public float ZoomFactor
        {
            get => zoomFactor;
            // The mode is left as it is, so a new factor shows only in Custom mode; DevExpress's
            // viewer switches ZoomMode to Custom when the factor is set.
            set { zoomFactor = value; ArrangePages(); ZoomChanged?.Invoke(this, new PdfZoomChangedEventArgs(zoomFactor, zoomMode)); }
        }

        /// <summary>Scroll positions as fractions (0 to 1) of the scrollable range.</summary>
        public float HorizontalScrollPosition
        {
            get => horizontal;
            set { horizontal = value; ApplyScrollPosition(); }
        }

        public float VerticalScrollPosition
        {
            get => vertical;
            set { vertical = value; ApplyScrollPosition(); }
        }

        public void LoadDocument(string fileName)
        {
            Open(File.ReadAllBytes(fileName), fileName);
        }

        /// <summary>The stream is read from its current position, so a stream just written is rewound first.</summary>
        public void LoadDocument(Stream stream)
        {
            Open(Tools.ReadAll(stream), string.Empty);
        }

        private void Open(byte[] pdf, string path)
        {
            int pages = PdfDocumentProcessor.Open(pdf).Count;
            ClearPages();
            document = pdf;
            DocumentFilePath = path;
            PageCount = pages;
            currentPage = pages > 0 ? 1 : 0;
            horizontal = vertical = 0;
            selection = string.Empty;
            if (Visible && IsHandleCreated) RenderPages();
            DocumentChanged?.Invoke(this, new PdfDocumentChangedEventArgs());
        }

        public void CloseDocument()
        {
            ClearPages();
            document = null;
            DocumentFilePath = string.Empty;
            PageCount = currentPage = 0;
            selection = string.Empty;
            DocumentChanged?.Invoke(this, new PdfDocumentChangedEventArgs());
        }

        public bool SaveDocument(string fileName)
        {
            if (!IsDocumentOpened) return false;
            File.WriteAllBytes(fileName, document);
            return true;
        }

        public void SaveDocument(Stream stream)
        {
            if (IsDocumentOpened) stream.Write(document, 0, document.Length);
        }

        public void SelectAllText()
        {
            // Nothing is highlighted on the pages; the text only comes back through
            // GetSelectionContent, unlike DevExpress, which shows the selection.
            selection = IsDocumentOpened ? Tools.PdfText(document) : string.Empty;
        }

        public PdfSelectionContent GetSelectionContent() => new PdfSelectionContent { Text = selection };

        /// <summary>Ctrl+A selects the document's text.</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyData == (Keys.Control | Keys.A)) SelectAllText();
        }

        /// <summary>Prints the whole document to the default printer.</summary>
        public void Print()
        {
            if (IsDocumentOpened) Tools.Print(document, PageCount, new PrinterSettings());
        }

        public void ShowPrintPageSetupDialog()
        {
            if (!IsDocumentOpened) return;
            // A WinForms print dialog stands in for DevExpress's own, with pages 1 to PageCount to
            // choose from; anything but OK prints nothing.
            using (var dialog = new PrintDialog { AllowSomePages = true, UseEXDialog = true })
            {
                dialog.PrinterSettings.MinimumPage = dialog.PrinterSettings.FromPage = 1;
                dialog.PrinterSettings.MaximumPage = dialog.PrinterSettings.ToPage = PageCount;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    Tools.Print(document, PageCount, dialog.PrinterSettings);
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible && IsHandleCreated && IsDocumentOpened && !rendered) RenderPages();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (Visible && IsDocumentOpened && !rendered) RenderPages();
        }

        private void RenderPages()
        {
            rendered = true;
            if (PageCount == 0) return;
            pagesPanel.SuspendLayout();
            foreach (var image in Tools.Render(document, RenderDpi, 1, PageCount))
            {
                var box = new PictureBox { Image = image, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.White };
                box.MouseDown += (s, e) => PageMouseDown((Control)s, e);
                pageBoxes.Add(box);
                pagesPanel.Controls.Add(box);
            }
            pagesPanel.ResumeLayout();
            ArrangePages();
            CurrentPageNumber = currentPage;
        }

        private void ClearPages()
        {
            foreach (var box in pageBoxes)
            {
                pagesPanel.Controls.Remove(box);
                box.Image?.Dispose();
                box.Dispose();
            }
            pageBoxes.Clear();
            rendered = false;
        }

        /// <summary>Sizes and stacks the pages for the zoom mode.</summary>
        private void ArrangePages()
        {
            if (pageBoxes.Count == 0) return;
            Size area = pagesPanel.ClientSize;
            int top = Gap + pagesPanel.AutoScrollPosition.Y;
            foreach (var box in pageBoxes)
            {
                Size image = box.Image.Size;
                float actual = 96f / RenderDpi;
                float scale;
                switch (zoomMode)
                {
                    case PdfZoomMode.FitToWidth: scale = (float)(area.Width - 2 * Gap - SystemInformation.VerticalScrollBarWidth) / image.Width; break;
                    // PageLevel and FitToVisible both fit the whole page here; in DevExpress
                    // FitToVisible fits the page's visible content instead.
                    case PdfZoomMode.PageLevel:
                    case PdfZoomMode.FitToVisible: scale = Math.Min((float)(area.Width - 2 * Gap) / image.Width, (float)(area.Height - 2 * Gap) / image.Height); break;
                    default: scale = actual * zoomFactor / 100f; break;
                }
                scale = Math.Max(scale, 0.05f);
                box.Bounds = new Rectangle(Gap + pagesPanel.AutoScrollPosition.X, top, (int)(image.Width * scale), (int)(image.Height * scale));
                top += box.Height + Gap;
            }
        }

        private void ApplyScrollPosition()
        {
            if (!rendered) return;
            Size range = pagesPanel.DisplayRectangle.Size - pagesPanel.ClientSize;
            pagesPanel.AutoScrollPosition = new Point((int)(Math.Max(0, range.Width) * horizontal), (int)(Math.Max(0, range.Height) * vertical));
            ScrollMoved();
        }

        private void ScrollMoved()
        {
            Size range = pagesPanel.DisplayRectangle.Size - pagesPanel.ClientSize;
            Point at = pagesPanel.AutoScrollPosition;
            horizontal = range.Width > 0 ? -at.X / (float)range.Width : 0;
            vertical = range.Height > 0 ? -at.Y / (float)range.Height : 0;
            int middle = pagesPanel.ClientSize.Height / 2;
            var shown = pageBoxes.FindIndex(b => b.Bottom >= middle);
            if (shown >= 0) currentPage = shown + 1;
            ScrollPositionChanged?.Invoke(this, new PdfScrollPositionChangedEventArgs(horizontal, vertical));
        }

        private void PageMouseDown(Control source, MouseEventArgs e)
        {
            Point at = PointToClient(source.PointToScreen(e.Location));
            int page = pageBoxes.IndexOf(source as PictureBox);
            if (page >= 0) currentPage = page + 1;
            Focus();
            // The args' ItemLinks start empty and no menu is shown afterwards, so links a handler
            // adds never appear; DevExpress fills them with the viewer's own menu and shows it
            // after the event.
            if (e.Button == MouseButtons.Right) PopupMenuShowing?.Invoke(this, new PdfPopupMenuShowingEventArgs());
            OnMouseDown(new MouseEventArgs(e.Button, e.Clicks, at.X, at.Y, e.Delta));
        }
    }
}
