/*
 * Keeps a keyed list of documents and shows the selected one in one of several stacked viewers: a
 * PDF viewer, a rich-text editor, a picture editor, a spreadsheet and a web browser. FileDict maps
 * each key to its FileInfo, and the list box items carry the same key in their Tag. Selecting an
 * item runs imageListBoxControl1_SelectedIndexChanged and then showCurrentItem. That path first
 * writes the previously shown editable item back to its file, then sets ViewType, which empties
 * and hides the other viewers, and finally loads the content through FileName, HTML or decoded
 * base64 before RefreshViewer. PDF page edits run locally when EventsAllowed is set; otherwise
 * they are raised as key=value records through OnRequestAction, and a host can hand them back to
 * DoeRequestAction. The control also prints, merges files into PDF, zips and unzips, and fills
 * document templates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using DevExpress.Pdf;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraPdfViewer;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraSpreadsheet.API.Native;
using Ionic.Zip;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Diagnostics;
using MultiDocumentViewerExt;
using System.Data;
using System.Collections.Concurrent;
using System.Linq;
using Clipboard48;
using Velravex.Presentation.Controls;

namespace MultiDocumentViewer
{
    public partial class MultiDocViewer : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// MouseButton is 1 for a left click and 2 for a right click. selectedFiles holds the
        /// comma-joined keys of all selected items only on a right click while more than one item
        /// is selected; otherwise it is empty.
        /// </summary>
        public delegate void FileListEventHandler(string FileName, int MouseButton, string selectedFiles);
        /// <summary>
        /// Same arguments as FileListEventHandler. It is raised instead of it when the click falls
        /// inside the status icon column and DetectImageClick is on.
        /// </summary>
        public delegate void FileImageEventHandler(string FileName, int MouseButton, string selectedFiles);
        /// <summary>
        /// Receives the viewer's current page number, or 0 from the scroll handler when the
        /// document has no pages.
        /// </summary>
        public delegate void PDFPageEventHandler(int PageNumber);
        /// <summary>
        /// Raised after a split with the path of the new file and Selected false, because the
        /// original item is reselected afterwards.
        /// </summary>
        public delegate void NewFileCreated(string FileName, bool Selected);
        public delegate void HTMLCommandEventHandler(string command);
        /// <summary>
        /// Key is a list key. ValueString is an &amp;-separated key=value record, for example
        /// "action=rotate&amp;direction=left&amp;page=2&amp;filename=..." or "save=&lt;base64&gt;".
        /// DoeRequestAction parses it with ToValueDictionary.
        /// </summary>
        public delegate void RequestedActionEventHandler(string Key, string ValueString);

        /// <summary>
        /// HTML colour string that DrawItem parses with ColorTranslator to fill the background of
        /// selected or focused rows.
        /// </summary>
        public string SelectedColor { get; set; } = "#E8DCC9";
        /// <summary>
        /// 0 means no limit. When positive, AddFromFileInfo evicts the oldest unpinned top-level
        /// entries beyond this count and moves a re-added item and its children to the top.
        /// </summary>
        public int MaxItems { get; set; } = 0;
        /// <summary>
        /// Replaces a status of 0 when an item is added; the status picks the list icon
        /// "w{status}.gif" in GetStatusIndex.
        /// </summary>
        public int DefaultStatus { get; set; } = -1;
        /// <summary>
        /// Prefix drawn before the title of any item whose Parent is set, so children stand out
        /// under their parent.
        /// </summary>
        public string ChildIndicator { get; set; } = "  --> ";
        /// <summary>
        /// When true, the PDF menu actions and "save as PDF" edit or convert locally. When false,
        /// they only send an action record to the host through OnRequestAction.
        /// </summary>
        public bool EventsAllowed { get; set; } = false;

        private bool a3size = false;
        private PaperSource paperSourceDefault;
        private PaperSource paperSourceFirst;

        /// <summary>
        /// 1 = PDF, 2 = rich text, 3 = picture, 4 = spreadsheet, 5 = browser; viewableTypes also
        /// uses 6 for archives and 0 for an unknown extension. It starts at 1, matching the
        /// designer, where only the PDF viewer is visible.
        /// </summary>
        private int viewType = 1;
        /// <summary>
        /// Last HTML passed to the HTML setter, kept so that the LandScape and A3 setters can
        /// render it again. The FileName setter clears it.
        /// </summary>
        private string html = "";
        private bool landscape = false;
        /// <summary>
        /// Set by PrintPDFStream and read by PdfDocumentProcessor_QueryPageSettings to choose the
        /// first page's paper source.
        /// </summary>
        private bool printDuplex = true;
        /// <summary>
        /// Four margins passed in this order to DocumentGenerator2Work.SetMargins wherever HTML is
        /// rendered to PDF; the DocMargins setter pads shorter arrays with zeros.
        /// </summary>
        private float[] docMargins = {15f, 15f, 15f, 15f};
        /// <summary>
        /// One letter per menu entry. The PDF menu reads S, E, R, V, W and P; the browser menu
        /// reads T, B, H, O, D and A. Only Contains is used, so order and other characters do not
        /// matter, and an empty string disables both menus.
        /// </summary>
        private string _contextMenus = "TBHODA-SERVWP";

        /// <summary>
        /// {0} is the current page and {1} the page count. label1 shows it under the list whenever
        /// a PDF is shown.
        /// </summary>
        private const string pageLabel = "Pagina {0} van {1}";
        /// <summary>
        /// Key of the item shown before the current selection. showCurrentItem saves that item's
        /// edited content back to its file before the viewers switch to the new one.
        /// </summary>
        private string LastItem;
        private bool documentLoaded;
        /// <summary>
        /// True while AddToolBox restores a toolbar layout from XML, so that Toolbar_LinksChanged
        /// does not write the layout back during the restore.
        /// </summary>
        private bool loadingToolbar;
        private BarManager barManager;
        /// <summary>
        /// Set while the FileName setter restores zoom and scroll position. The zoom and scroll
        /// handlers then leave currentItem untouched instead of storing the intermediate values
        /// raised by loading.
        /// </summary>
        private bool skip = false;
        /// <summary>
        /// Key to FileInfo for every listed item; each list item's Tag holds the same key.
        /// GetFileKey indexes the dictionary's enumeration order, which need not match the order
        /// shown in the list.
        /// </summary>
        private readonly Dictionary<string, FileInfo> FileDict = new Dictionary<string, FileInfo>();

        public event MultiDocViewer.FileListEventHandler OnFileListClick;
        public event MultiDocViewer.FileImageEventHandler OnFileImageClick;
        public event MultiDocViewer.PDFPageEventHandler OnPDFPageChange;
        public event MultiDocViewer.NewFileCreated OnNewFileCreated;
        public event MultiDocViewer.HTMLCommandEventHandler OnHTMLCommand;
        public event MultiDocViewer.RequestedActionEventHandler OnRequestAction;

        /// <summary>
        /// Extension lists are lower case and without the dot. Lookups compare the raw extension
        /// exactly, so "REPORT.PDF" yields "PDF", matches no list and gets view type 0.
        /// </summary>
        private readonly List<string> PictureExtensions = new List<string>() { "jpg", "png", "gif", "svg", "tif", "ico", "bmp", "jpeg" };
        private readonly List<string> PDFExtensions = new List<string>() { "pdf" };
        private readonly List<string> EditExtensions = new List<string>() { "txt", "rtf", "doc", "odt", "swi", "ini", "mut", "bat", "config", "docx", "css" };
        private readonly List<string> SpreadSheetExtensions = new List<string>() { "xls", "csv", "ods", "xlsx" };
        private readonly List<string> HtmlExtensions = new List<string>() { "htm", "html", "shtml", "xml" };
        private readonly List<string> ZipExtentions = new List<string>() { "zip", "2wk" };
        /// <summary>
        /// Key is the view type and value the extension list. Lookups take the first key whose list
        /// contains the extension. No extension appears in two lists, so the result is unique, and
        /// an unmatched extension yields the default key 0.
        /// </summary>
        private readonly Dictionary<int, List<string>> viewableTypes = new Dictionary<int, List<string>>();

        /// <summary>
        /// Path last loaded through the FileName setter. It is empty when the shown content came
        /// from HTML text or base64 bytes.
        /// </summary>
        private string currentFile = string.Empty;
        /// <summary>
        /// FileInfo of the item now on screen. The zoom and scroll handlers store into it, and the
        /// FileName setter reads its zoom, scroll and ReadOnly values, so it must be set before
        /// FileName is assigned.
        /// </summary>
        private FileInfo currentItem = null;

        public MultiDocViewer()
        {
            InitializeComponent();
            // Sets the paper size of the empty editor document. The FileName and HTML setters
            // apply it again after each load, because a newly loaded or created document does not
            // carry this setting over.
            richEditControl1.Document.Sections[0].Page.PaperKind = (A3 ? System.Drawing.Printing.PaperKind.A3 : System.Drawing.Printing.PaperKind.A4);

            // Keys match the view type numbers used by ViewType, RefreshViewer and
            // showCurrentItem; 6 (archives) has no viewer of its own and is shown as a tree
            // picture.
            viewableTypes.Add(1, PDFExtensions);
            viewableTypes.Add(2, EditExtensions);
            viewableTypes.Add(3, PictureExtensions);
            viewableTypes.Add(4, SpreadSheetExtensions);
            viewableTypes.Add(5, HtmlExtensions);
            viewableTypes.Add(6, ZipExtentions);

            // The bar manager is created in code and handed to pictureEdit1, which uses it for its
            // menus.
            barManager = new BarManager();
            barManager.Form = this;

            pictureEdit1.BarManager = barManager;
            // The designer places the viewers at small fixed positions. Here they are all docked
            // to Fill on top of each other, and ViewType or RefreshViewer keeps only one of them
            // visible.
            pdfViewer1.Dock = DockStyle.Fill;
            richEditControl1.Dock = DockStyle.Fill;
            pictureEdit1.Dock = DockStyle.Fill;
            pictureEdit1.RequestMenu += PictureEdit1_RequestMenu;
            spreadsheetControl1.Dock = DockStyle.Fill;
            webBrowser1.Dock = DockStyle.Fill;
            spreadSheetPanel.Dock = DockStyle.Fill;
            richEditPanel.Dock = DockStyle.Fill;

            richEditControl1.ContentChanged += new EventHandler(RichEditControl1_ContentChanged);
            spreadsheetControl1.TextChanged += new EventHandler(TextHasChanged);
            spreadsheetControl1.DocumentLoaded += new EventHandler(DocumentLoaded);
            richEditControl1.TextChanged += new EventHandler(TextHasChanged);
            richEditControl1.DocumentLoaded += new EventHandler(DocumentLoaded);

            // Cleared until a PDF is loaded, because the designer text is the raw format string
            // with its placeholders.
            this.label1.Text = "";
            this.AllowDrop = true;
            // AddFromFileInfo unpacks .2wk archives only while this property is not empty.
            ZwkPassword = "<ZWK_PASSWORD>";

            // Highlight and selection colours are set here, but DrawItem paints the rows itself
            // with SelectedColor.
            imageListBoxControl1.AppearanceHighlight.BackColor = System.Drawing.ColorTranslator.FromHtml("#B99155");
            imageListBoxControl1.AppearanceSelected.BackColor = System.Drawing.ColorTranslator.FromHtml("#B99155");

            imageListBoxControl1.AllowDrop = true;
            imageListBoxControl1.DragEnter += new DragEventHandler(ImageListBoxControl1_DragEnter);
            imageListBoxControl1.DragDrop += new DragEventHandler(ImageListBoxControl1_DragDrop);

            // An empty menu is attached once; pdfViewer1_MouseDown clears and refills it on every
            // right click.
            pdfViewer1.ContextMenu = new System.Windows.Forms.ContextMenu();
            // The designer already wires pdfViewer1_ScrollPositionChanged, which updates the page
            // label. This second handler stores the scroll position in currentItem so it can be
            // restored when the item is shown again.
            pdfViewer1.ZoomChanged += new PdfZoomChangedEventHandler(PdfViewer1_ZoomChanged);
            pdfViewer1.ScrollPositionChanged += new PdfScrollPositionChangedEventHandler(PdfViewer1_ScrollPositionChanged);

            // Keeps script errors in shown HTML from opening dialogs.
            webBrowser1.ScriptErrorsSuppressed = true;
        }

        /// <summary>
        /// Forwards a menu request from the picture editor to the host, tagged with the key of the
        /// selected item.
        /// </summary>
        private void PictureEdit1_RequestMenu(object sender, string e)
        {
            OnRequestAction?.Invoke(SelectedReference, e);
        }

        #region DragnDrop
        /// <summary>
        /// Only file lists from Explorer-style drops are accepted, and always as a copy.
        /// </summary>
        private void ImageListBoxControl1_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Each dropped path becomes an entry keyed "9|" plus its name without extension, with
        /// status 0 so that DefaultStatus applies. Dropping a file whose base name is already
        /// listed finds the existing key, so no second entry is added.
        /// </summary>
        private void ImageListBoxControl1_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (string fileName in files)
                {
                    // Contents is left empty, so showCurrentItem takes the "file" mime branch and
                    // loads from the path itself.
                    FileInfo fileInfo = new FileInfo(Path.GetFileNameWithoutExtension(fileName), fileName, "", 0, "file", false, "");
                    fileInfo.ViewType = DetermineViewType(fileInfo);
                    AddFromFileInfo("9|" + Path.GetFileNameWithoutExtension(fileName), fileInfo);
                }
            }
        }
        #endregion

        private void RichEditControl1_ContentChanged(object sender, EventArgs e)
        {
        }

        private void DocumentLoaded(object sender, EventArgs e)
        {
        }

        private void TextHasChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Ignored while nothing is shown or while the FileName setter is restoring a saved
        /// position.
        /// </summary>
        private void PdfViewer1_ScrollPositionChanged(object sender, PdfScrollPositionChangedEventArgs e)
        {
            if (currentItem != null && !skip)
            {
                currentItem.HorizontalPosition = e.HorizontalPosition;
                currentItem.VerticalPosition = e.VerticalPosition;
            }
        }

        /// <summary>
        /// Stores both mode and factor, because the FileName setter restores the mode first and the
        /// factor only in Custom mode.
        /// </summary>
        private void PdfViewer1_ZoomChanged(object sender, PdfZoomChangedEventArgs e)
        {
            if (currentItem != null && !skip)
            {
                currentItem.ZoomFactor = e.ZoomFactor;
                currentItem.ZoomMode = e.ZoomMode;
            }
        }

        #region Controls
        /// <summary>
        /// Shows exactly one viewer for the current viewType and refreshes it; unlike the ViewType
        /// setter it clears no content. For a view type outside 1 to 5 nothing changes.
        /// </summary>
        private void RefreshViewer()
        {
            switch (viewType)
            {
                case 1:
                    richEditPanel.Visible = false;
                    pictureEdit1.Visible = false;
                    spreadSheetPanel.Visible = false;
                    webBrowser1.Visible = false;
                    pdfViewer1.Visible = true;
                    pdfViewer1.Refresh();
                    break;
                case 2:
                    pdfViewer1.Visible = false;
                    pictureEdit1.Visible = false;
                    spreadSheetPanel.Visible = false;
                    webBrowser1.Visible = false;
                    richEditPanel.Visible = true;
                    richEditControl1.Refresh();
                    break;
                case 3:
                    pdfViewer1.Visible = false;
                    richEditPanel.Visible = false;
                    spreadSheetPanel.Visible = false;
                    webBrowser1.Visible = false;
                    pictureEdit1.Visible = true;
                    pictureEdit1.Refresh();
                    break;
                case 4:
                    pdfViewer1.Visible = false;
                    richEditPanel.Visible = false;
                    pictureEdit1.Visible = false;
                    webBrowser1.Visible = false;
                    spreadSheetPanel.Visible = true;
                    spreadsheetControl1.Refresh();
                    break;
                case 5:
                    pdfViewer1.Visible = false;
                    richEditPanel.Visible = false;
                    pictureEdit1.Visible = false;
                    spreadSheetPanel.Visible = false;
                    webBrowser1.Visible = true;
                    webBrowser1.Refresh();
                    break;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Builds a FileInfo, derives its view type from the mime or file extension, and passes it
        /// on. The result is AddFromFileInfo's, which is always true.
        /// </summary>
        public bool AddFileToList(string Title, string key, string FileName, string Contents, int status = 0, string mime = "file", int Index = 0, bool pinned = false, string parent = "", string aansturing = "", string password = "")
        {
            FileInfo fileInfo = new FileInfo(Title, FileName, Contents, status, mime, pinned, parent, password);
            fileInfo.ViewType = DetermineViewType(fileInfo);
            return AddFromFileInfo(key, fileInfo, Index, aansturing);
        }

        /// <summary>
        /// Adds a new entry or updates an existing one under key, then enforces MaxItems and,
        /// unless told otherwise, shows the first list item. aansturing is a key=value string; the
        /// keys read are reload, show and readonly.
        /// </summary>
        public bool AddFromFileInfo(string key, FileInfo fi, int Index = 0, string aansturing = "")
        {
            // The display title is computed from the incoming FileInfo; the .2wk branch below
            // copies Title and Parent, so it stays valid.
            string title = (String.IsNullOrEmpty(fi.Parent) ? fi.Title : ChildIndicator + fi.Title);

            Dictionary<string, string> args = aansturing.ToValueDictionary();
            // Status 0 means "no status given" and takes DefaultStatus; with the default of -1 the
            // icon "w-1.gif" is used.
            fi.Status = fi.Status == 0 ? this.DefaultStatus : fi.Status;
            imageListBoxControl1.SuspendLayout();
            documentLoaded = false;

            /*
             * als contenst een filename naar een bestand is dan wordt de inhoud van het bestand ingelezen als content
             */
            if (File.Exists(fi.Contents))
            {
                // When Contents names an existing file, that file's text replaces Contents, read
                // with the system default encoding.
                fi.Contents = File.ReadAllText(fi.Contents, Encoding.Default);
            }

            /*
             * deze functie pakt de eerste file uit een 2wk bestand
             * 
             */
            if (Path.GetExtension(fi.FileName) == ".2wk" && !string.IsNullOrEmpty(ZwkPassword))
            {
                // The .2wk extension is compared case-sensitively and the file is opened as a zip
                // archive with the password stored on the FileInfo.
                using (ZipFile zipFile = Ionic.Zip.ZipFile.Read(fi.FileName))
                {
                    zipFile.Password = fi.Password;
                    /*
                     * er is maximaal 1 bestand in een velravex, maar wie weet er wat is niet standaard ?
                     */
                    ZipEntry entry = zipFile.FirstOrDefault();
                    // Only the first entry is used. The replacement FileInfo keeps position, zoom,
                    // status and hierarchy, but carries the entry's bytes as base64 with Mime
                    // "base64", so showCurrentItem decodes them instead of reading a file.
                    if (entry != null)
                    {
                        string ext = Path.GetExtension(entry.FileName).Replace(".", "");
                        FileInfo updatedFi = new FileInfo
                        {
                            AddedTime = fi.AddedTime,
                            HorizontalPosition = fi.HorizontalPosition,
                            FileName = entry.FileName,
                            Mime = "base64",
                            Title = fi.Title,
                            Status = fi.Status,
                            Parent = fi.Parent,
                            Password = fi.Password,
                            VerticalPosition = fi.VerticalPosition,
                            ViewType = viewableTypes.Where(s => s.Value.Contains(ext)).Select(s => s.Key).FirstOrDefault(),
                            ZoomFactor = fi.ZoomFactor,
                            ZoomMode = fi.ZoomMode,
                            Pinned = fi.Pinned
                        };
                        using (MemoryStream ms = new MemoryStream())
                        {
                            entry.Extract(ms);
                            updatedFi.Contents = Convert.ToBase64String(ms.ToArray());
                        }

                        // From here on the dictionary and list hold the extracted entry, not the
                        // archive.
                        fi = updatedFi;
                    }
                }
            }
            if (!FileDict.ContainsKey(key))
            {
                // Index -1 normally appends, because the insert test below needs Index > -1. With
                // MaxItems set it becomes 0, so new items go to the top. An Index at or beyond
                // ItemCount also appends; for example, Index 5 with 3 items appends.
                Index = ((Index == -1 && MaxItems > 0) ? 0 : Index);
                FileDict.Add(key, fi);

                ImageListBoxItem ili = new ImageListBoxItem();
                ili.Value = title;
                ili.Tag = key;
                // The icon comes from the status. GetStatusIndex falls back to icon 0 for a status
                // without an image.
                ili.ImageOptions.ImageIndex = GetStatusIndex(fi.Status);
                if (Index > -1 && Index < imageListBoxControl1.ItemCount)
                    imageListBoxControl1.Items.Insert(Index, ili);
                else
                    imageListBoxControl1.Items.Add(ili);
            }
            else
            {
                // Only reload=true replaces the stored file name and contents; status, title and
                // other settings of the existing entry stay as they were.
                if (args.ContainsKey("reload") && args.GetAs("reload", false))
                {
                    FileDict[key].FileName = fi.FileName;
                    FileDict[key].Contents = fi.Contents;
                }
                /*
                 * item is al bekend, als er dan typen  worden ingevoerd dan moeten kinderen (proceshandelingen) naar boven worden gehaald
                 */
                if (MaxItems > 0 && (!args.ContainsKey("show") || args.GetAs("show", false)))
                {
                    // Refreshing AddedTime makes the entry the newest for eviction. Each child is
                    // then moved to the top in turn, and the item itself last. Example: [A, P, c1,
                    // c2], re-adding P becomes [c1, A, P, c2], then [c2, c1, A, P], then [P, c2,
                    // c1, A]. When the item is already at index 0, nothing moves.
                    FileDict[key].AddedTime = DateTime.Now;
                    var children = FileDict.Where(mfi => mfi.Value.Parent == key);
                    int idx = imageListBoxControl1.Items.Select((x, i) => new { x, i }).First(d => (string)d.x.Tag == key).i;
                    if (idx > 0)
                    {
                        int childIdx = 0;
                        foreach (var child in children)
                        {
                            childIdx = imageListBoxControl1.Items.Select((x, i) => new { x, i }).First(d => (string)d.x.Tag == child.Key).i;
                            var info = imageListBoxControl1.Items[childIdx];
                            imageListBoxControl1.Items.RemoveAt(childIdx);
                            imageListBoxControl1.Items.Insert(0, info);
                        }
                        idx = imageListBoxControl1.Items.Select((x, i) => new { x, i }).First(d => (string)d.x.Tag == key).i;
                        var info1 = imageListBoxControl1.Items[idx];
                        imageListBoxControl1.Items.RemoveAt(idx);
                        imageListBoxControl1.Items.Insert(0, info1);
                    }
                }
            }

            // Pinned entries and children do not count toward MaxItems, so they are subtracted
            // from the item count before comparing.
            int aantalChildren = FileDict.Where(f => f.Value.Pinned || !String.IsNullOrEmpty(f.Value.Parent)).Count();
            while (this.MaxItems > 0 && this.MaxItems < imageListBoxControl1.ItemCount - aantalChildren)
            {
                // Sorting newest-first and taking the last match picks the unpinned top-level
                // entry with the oldest AddedTime. Example: MaxItems 3 with four such entries
                // removes the oldest one. RemoveFromList also drops that entry's direct children.
                var d = FileDict.OrderByDescending(f => f.Value.AddedTime).LastOrDefault(p => !p.Value.Pinned && String.IsNullOrEmpty(p.Value.Parent)).Key;
                RemoveFromList(d);
            }

            imageListBoxControl1.ResumeLayout();
            if (args.ContainsKey("readonly"))
            {
                // readonly is stored on the dictionary entry, so the FileName setter and
                // showCurrentItem apply it when the item is shown.
                FileDict[key].ReadOnly = args.GetAs("readonly", false);
            }
            if (!args.ContainsKey("show") || args.GetAs("show", false))
            {
                // Selects the first item, not necessarily the one just added. The handler is
                // called directly because assigning an index that is already selected raises no
                // change event, and the viewers would not reload.
                imageListBoxControl1.SelectedIndex = 0;
                imageListBoxControl1_SelectedIndexChanged(null, null);
            }
            return true;
        }

        /// <summary>
        /// Mime "html", in any case, always gives 5. Otherwise the file extension decides, and an
        /// empty file name or unlisted extension gives 0. Example: "scan.tif" gives "tif", which is
        /// in PictureExtensions, so the result is 3.
        /// </summary>
        public int DetermineViewType(FileInfo fileInfo)
        {
            int viewType = 0;
            string mime = fileInfo.Mime.ToLower();
            if (mime == "html")
            {
                return 5;
            }
            else
            {
                if (!String.IsNullOrEmpty(fileInfo.FileName))
                {
                    string ext = Path.GetExtension(fileInfo.FileName).Replace(".", "");
                    viewType = viewableTypes.Where(k => k.Value.Contains(ext)).FirstOrDefault().Key;
                }
                return viewType;
            }
        }

        /// <summary>
        /// Empties the list and dictionary only; the viewers keep showing their last document.
        /// </summary>
        public void ClearFileList()
        {
            imageListBoxControl1.Items.Clear();
            imageListBoxControl1.SelectedIndex = -1;
            FileDict.Clear();
        }

        /// <summary>
        /// Removes every direct child of parent and its list item. Returns whether any child
        /// existed.
        /// </summary>
        public bool RemoveFromParent(string parent)
        {
            List<string> children = FileDict.Where(kvp => { return kvp.Value.Parent == parent; }).Select(kvp => { return kvp.Key; }).ToList();
            if (children.Count > 0)
            {
                foreach (string child in children)
                {
                    RemoveFromList(child);
                }
            }
            return children.Count > 0;
        }

        /// <summary>
        /// Removes the entry, its list item and then its direct children. The reference must be
        /// listed, since First throws InvalidOperationException when no list item carries that tag.
        /// </summary>
        public bool RemoveFromList(string reference)
        {
            FileDict.Remove(reference);
            imageListBoxControl1.Items.RemoveAt(imageListBoxControl1.Items.Select((x, i) => new { x, i }).First(d => (string)d.x.Tag == reference).i);

            List<string> children = FileDict.Where(f => f.Value.Parent == reference).Select(v => v.Key).ToList();
            foreach (string child in children)
            {
                FileDict.Remove(child);
                imageListBoxControl1.Items.RemoveAt(imageListBoxControl1.Items.Select((x, i) => new { x, i }).First(d => (string)d.x.Tag == child).i);
            }
            return true;
        }

        /// <summary>
        /// Unlike the single-argument overload, this one reselects afterwards and closes the viewer
        /// when the list becomes empty. An unknown or empty reference gives index -1, and nothing
        /// is removed, but the method still returns true.
        /// </summary>
        public bool RemoveFromList(string reference, string parent)
        {
            int idx = GetItemIndex(reference);
            if (idx >= 0)
            {
                if (string.IsNullOrEmpty(reference))
                {
                    return false;
                }
                FileDict.Remove(reference);
                imageListBoxControl1.Items.RemoveAt(idx);
                if (imageListBoxControl1.ItemCount == 0) CloseDocument();
                else
                {
                    // Keeps the same position, clamped to the last item. Example: removing index 2
                    // of 3 leaves 2 items, so index 1 is selected.
                    idx = idx > imageListBoxControl1.ItemCount - 1 ? imageListBoxControl1.ItemCount - 1 : idx;
                    // When that index is already selected no change event fires, so the handler is
                    // called directly to show the item that moved into place.
                    if (imageListBoxControl1.SelectedIndex == idx)
                        imageListBoxControl1_SelectedIndexChanged(null, null);
                    else
                        imageListBoxControl1.SelectedIndex = idx;
                }
            }
            return true;
        }

        /// <summary>
        /// Title is used as the list key here. It must be listed, because an index of -1 from
        /// GetItemIndex makes the item lookup throw.
        /// </summary>
        public void SetStatus(string Title, int Status, string parent)
        {
            int idx = GetItemIndex(Title);
            imageListBoxControl1.Items[idx].ImageIndex = GetStatusIndex(Status);
            FileDict[Title].Status = Status;
        }

        /// <summary>
        /// A null pinnedStatus toggles the flag. Invalidate and Update repaint at once, because
        /// DrawItem draws pinned titles in bold.
        /// </summary>
        public void SetPinned(string reference, bool? pinnedStatus = null, string parent = "")
        {
            if (string.IsNullOrEmpty(reference))
            {
                return;
            }
            if (!pinnedStatus.HasValue)
            {
                FileDict[reference].Pinned = !FileDict[reference].Pinned;
            }
            else
            {
                FileDict[reference].Pinned = pinnedStatus.Value;
            }
            this.imageListBoxControl1.Invalidate();
            this.imageListBoxControl1.Update();
        }

        /// <summary>
        /// Loads the file into the visible PDF viewer, replacing what it showed, then selects all
        /// text and returns it.
        /// </summary>
        public string TextFromPdf(string fileName)
        {
            pdfViewer1.LoadDocument(fileName);
            pdfViewer1.SelectAllText();
            return pdfViewer1.GetSelectionContent().Text;
        }

        public bool GetPinStatus(string reference, string parent = "")
        {
            if (string.IsNullOrEmpty(reference))
            {
                return false;
            }
            // Throws KeyNotFoundException for a non-empty reference that is not listed.
            return FileDict[reference].Pinned;
        }

        /// <summary>
        /// Returns empty for an out-of-range index; otherwise the key at that position in
        /// dictionary enumeration order.
        /// </summary>
        public string GetFileKey(int index)
        {
            if (index < 0 || index >= FileDict.Count)
            {
                return string.Empty;
            }
            return FileDict.ElementAt(index).Key;
        }

        /// <summary>
        /// Returns the stored FileName when it contains a dot, for example "c:\docs\a.pdf", and the
        /// Title otherwise, as for base64 or HTML entries without a real file name.
        /// </summary>
        public string GetFileName(string key)
        {
            if (!string.IsNullOrEmpty(key) && FileDict.ContainsKey(key))
            {
                if (FileDict[key].FileName.Contains("."))
                {
                    return FileDict[key].FileName;
                }
                else
                {
                    return FileDict[key].Title;
                }
            }
            else return string.Empty;
        }

        /// <summary>
        /// Setting ViewType to 1 empties and hides the other viewers and shows the PDF viewer. The
        /// viewer's document and the page label are then cleared.
        /// </summary>
        public void CloseDocument()
        {
            ViewType = 1;
            pdfViewer1.CloseDocument();
            label1.Text = "";
        }

        /// <summary>
        /// Pictures (type 3) have no print path, and the result is true in every case.
        /// </summary>
        public bool PrintDocument()
        {
            switch (viewType)
            {
                case 1:
                    pdfViewer1.Print();
                    break;
                case 2:
                    richEditControl1.ShowPrintDialog();
                    break;
                case 3:
                    break;
                case 4:
                    spreadsheetControl1.ShowPrintDialog();
                    break;
                case 5:
                    webBrowser1.ShowPrintDialog();
                    break;
            }
            return true;
        }

        /// <summary>
        /// Used by PrintPDFStream to check a requested printer name before applying it.
        /// </summary>
        public string[] AvailablePrinters()
        {
            // Mono's printer name collection has no CopyTo, so the names are enumerated.
            String[] list = PrinterSettings.InstalledPrinters.Cast<string>().ToArray();
            return list;
        }

        /// <summary>
        /// Builds a fresh PrintDocument pointed at the printer and lists its tray names in driver
        /// order; AvailablePaperSourcesById returns the ids in the same order.
        /// </summary>
        public string[] AvailablePaperSources(string printerName)
        {
            PrintDocument p = new PrintDocument();
            p.PrinterSettings.PrinterName = printerName;
            List<string> kinds = new List<string>();
            foreach (PaperSource kind in p.PrinterSettings.PaperSources)
            {
                kinds.Add(kind.SourceName);
            }
            return kinds.ToArray();
        }

        /// <summary>
        /// RawKind ids in the same order as AvailablePaperSources, so the two arrays can be paired
        /// by index.
        /// </summary>
        public int[] AvailablePaperSourcesById(string printerName)
        {
            PrintDocument p = new PrintDocument();
            p.PrinterSettings.PrinterName = printerName;
            List<int> kinds = new List<int>();
            foreach (PaperSource kind in p.PrinterSettings.PaperSources)
            {
                kinds.Add(kind.RawKind);
            }
            return kinds.ToArray();
        }

        /// <summary>
        /// Scans every tray and keeps the last one whose RawKind matches; returns empty when none
        /// does.
        /// </summary>
        public string GetPaperSourceNameById(string printerName, int sourceId)
        {
            string sourceName = string.Empty;
            PrintDocument p = new PrintDocument();
            p.PrinterSettings.PrinterName = printerName;
            foreach (PaperSource kind in p.PrinterSettings.PaperSources)
            {
                if (kind.RawKind == sourceId)
                {
                    sourceName = kind.SourceName;
                }
            }
            return sourceName;
        }

        /// <summary>
        /// Returns false when the file is missing. The whole file is read into memory, so it is not
        /// held open while printing.
        /// </summary>
        public bool PrintPDFDocument(string pdfDocument, string printerName = null, bool duplex = true, string defaultTray = null, string firstPageTray = null)
        {
            if (!File.Exists(pdfDocument))
            {
                return false;
            }

            using (var stream = new MemoryStream(File.ReadAllBytes(pdfDocument)))
            {
                return PrintPDFStream(stream, printerName, duplex, defaultTray, firstPageTray);
            }
        }

        /// <summary>
        /// Renders the HTML with the two header and two footer lines into PDF bytes, using the
        /// control's A3, landscape and margin settings, and prints them like a PDF stream.
        /// </summary>
        public bool PrintHTMLDocument(string html, string header1, string header2, string footer1, string footer2, string printerName = null, bool duplex = true, string defaultTray = null, string firstPageTray = null)
        {
            DocumentGenerator2Work dg = new DocumentGenerator2Work();
            dg.A3 = A3;
            dg.LandScape = this.landscape;
            dg.SetMargins(docMargins[0],docMargins[1], docMargins[2],docMargins[3]);
            using(var stream = new MemoryStream(dg.GenerateDocumentDirectBytes(html, header1, header2, footer1, footer2)))
            {
                return PrintPDFStream(stream, printerName, duplex, defaultTray, firstPageTray);
            }
        }


        /// <summary>
        /// Prints a PDF with an optional separate tray for the first sheet. The first job covers
        /// pages 1 to p1pages from firstPageTray, and a second job covers the rest from
        /// defaultTray. The caller keeps ownership of pdfStream; it is not disposed here.
        /// </summary>
        public bool PrintPDFStream(Stream pdfStream, string printerName = null, bool duplex = true, string defaultTray = null, string firstPageTray = null)
        {
            int p1pages = 1;
            PdfDocumentProcessor processor = new PdfDocumentProcessor();
            PrintDocument docToPrint = new PrintDocument();
            PrintDocument docToPrint2 = new PrintDocument();
            processor.LoadDocument(pdfStream);
            printDuplex = duplex;
            // Equal trays, including both null, need no split, so the whole document goes out as
            // one job.
            if (defaultTray == firstPageTray)
            {
                firstPageTray = null;
            }
            // The name is applied only when it is installed; otherwise both documents keep the
            // system default printer.
            if (!string.IsNullOrEmpty(printerName) && AvailablePrinters().Contains(printerName))
            {
                docToPrint.PrinterSettings.PrinterName = docToPrint2.PrinterSettings.PrinterName = printerName;
            }

            // Duplex is set only when the printer reports it can duplex; otherwise p1pages stays
            // 1, so only the first page uses the first tray.
            if (docToPrint.PrinterSettings.CanDuplex)
            {
                docToPrint.PrinterSettings.Duplex = printDuplex ? Duplex.Vertical : Duplex.Simplex;
                // For example, a 5-page document printed with vertical duplex gives p1pages = 2, so
                // pages 1–2 go to the first tray and pages 3–5 go to the default tray.
                p1pages = (docToPrint.PrinterSettings.Duplex == Duplex.Vertical ? Math.Min(processor.Document.Pages.Count, 2) : 1);
            }

            // The tray is matched by exact name; with no match the printer's default source stays
            // in place.
            foreach (PaperSource pSource in docToPrint.PrinterSettings.PaperSources)
            {
                if (pSource.SourceName == defaultTray)
                {
                    docToPrint.DefaultPageSettings.PaperSource = pSource;
                }
            }
            if (!string.IsNullOrEmpty(firstPageTray))
            {
                // The second PrintDocument copies printer and duplex setting, so both jobs print
                // the same way.
                docToPrint2.PrinterSettings.PrinterName = docToPrint.PrinterSettings.PrinterName;
                docToPrint2.PrinterSettings.Duplex = docToPrint.PrinterSettings.Duplex;
                foreach (PaperSource pSource in docToPrint2.PrinterSettings.PaperSources)
                {
                    if (pSource.SourceName == firstPageTray)
                    {
                        docToPrint2.DefaultPageSettings.PaperSource = pSource;
                    }
                }
                // Restricts the first job to the first sheet's pages, for example 1 to 2 with
                // duplex.
                docToPrint2.PrinterSettings.PrintRange = System.Drawing.Printing.PrintRange.SomePages;
                docToPrint2.PrinterSettings.FromPage = 1;
                docToPrint2.PrinterSettings.ToPage = p1pages;

                processor.Print(new PdfPrinterSettings(docToPrint2.PrinterSettings));

                /* if there are more pages, print the rest on the second source */
                if (processor.Document.Pages.Count > p1pages)
                {
                    // The remainder starts right after the first tray's pages and runs to the last
                    // page, taken from the default tray.
                    docToPrint.PrinterSettings.PrintRange = System.Drawing.Printing.PrintRange.SomePages;
                    docToPrint.PrinterSettings.FromPage = p1pages + 1;
                    docToPrint.PrinterSettings.ToPage = processor.Document.Pages.Count;
                    processor.Print(new PdfPrinterSettings(docToPrint.PrinterSettings));
                }
            }
            else
            {
                // Single-job path. The chosen tray is copied into the settings object that is
                // passed to the processor.
                PdfPrinterSettings settings = new PdfPrinterSettings(docToPrint.PrinterSettings);
                settings.Settings.DefaultPageSettings.PaperSource = docToPrint.DefaultPageSettings.PaperSource;
                processor.Print(settings);
            }

            // Disposes only the objects created here, and returns true in every case.
            processor.Dispose();
            docToPrint.Dispose();
            docToPrint2.Dispose();
            return true;
        }

        /// <summary>
        /// Converts each file to PDF by its extension and appends them into one document. The
        /// target is forced to a .pdf extension; for example, "c:\out\a.docx" becomes
        /// "c:\out\a.pdf", and an empty name takes the first file's name the same way. Returns "1|"
        /// plus the target's name without extension.
        /// </summary>
        public string CombineFiles(string[] fileNames, string safeFileName)
        {
            if (fileNames.Length == 0)
            {
                return string.Empty;
            }
            if (String.IsNullOrEmpty(safeFileName))
            {
                safeFileName = fileNames[0];
            }

            if (Path.GetExtension(safeFileName).ToLower() != ".pdf")
            {
                string dir = Path.GetDirectoryName(safeFileName);
                string fn = Path.GetFileNameWithoutExtension(safeFileName);
                safeFileName = Path.Combine(dir, fn + ".pdf");
            }

            int documentCount = 1;
            PdfDocumentProcessor processor1 = new PdfDocumentProcessor();
            // The viewer is closed first, because GetDocument loads text, sheets and pictures into
            // the visible controls to convert them.
            pdfViewer1.CloseDocument();
            using (Stream strm = GetDocument(fileNames[0]))
            {
                processor1.LoadDocument(strm);
                for (int i = 1; i < fileNames.Length; i++)
                {
                    // Missing files and failed conversions give null and are skipped, without
                    // counting toward documentCount.
                    Stream document = GetDocument(fileNames[i]);
                    if (document != null)
                    {
                        processor1.AppendDocument(document);
                        documentCount++;
                    }
                }
                // The target is written only when at least one more document was appended to the
                // first; the return value is built either way.
                if (documentCount > 1)
                    processor1.SaveDocument(safeFileName);
            }
            string retval = "1|" + Path.GetFileNameWithoutExtension(safeFileName);
            return retval;
        }

        /// <summary>
        /// Page 1 uses paperSourceFirst only when duplex printing was requested; every other page
        /// uses paperSourceDefault.
        /// </summary>
        private void PdfDocumentProcessor_QueryPageSettings(object sender, PdfQueryPageSettingsEventArgs e)
        {
            switch (e.PageNumber)
            {
                case 1:
                    e.PageSettings.PaperSource = printDuplex ? paperSourceFirst : paperSourceDefault;
                    break;
                default:
                    e.PageSettings.PaperSource = paperSourceDefault;
                    break;
            }
        }

        /// <summary>
        /// Writes the shown content back to the selected entry's own file. PDF and browser views
        /// return false. Errors are shown in a message box and also give false.
        /// </summary>
        public bool Save()
        {
            try
            {
                if (viewType == 2)
                {
                    // The format comes from the extension; anything other than .doc, .docx, .odt
                    // or .rtf is saved as plain text.
                    DocumentFormat xf = DetermineDocumentType(FileDict[SelectedReference].FileName);
                    richEditControl1.SaveDocument(FileDict[SelectedReference].FileName, xf);
                    return true;
                }
                else if (viewType == 3)
                {
                    if (pictureEdit1.ImageSource != null)
                    {
                        Image img = pictureEdit1.ExportImage();
                        img.Save(FileDict[SelectedReference].FileName);
                        return true;
                    }
                }
                else if (viewType == 4)
                {
                    spreadsheetControl1.SaveDocument(FileDict[SelectedReference].FileName);
                    return true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Kan het bestand niet opslaan \r\n reden : " + e.Message, "opslaan mislukt", MessageBoxButtons.OK);
            }
            return false;
        }

        /// <summary>
        /// Writes the shown content as PDF to fileName. PDF is saved as it is, text is exported,
        /// and a picture is placed on a page of its own; spreadsheets and other types return false.
        /// </summary>
        public bool SaveDocument(string fileName)
        {
            switch (viewType)
            {
                case 1:
                    return pdfViewer1.SaveDocument(fileName);
                case 2:
                    try
                    {
                        richEditControl1.ExportToPdf(fileName);
                        return true;
                    }
                    catch (Exception e)
                    {
                        return false;
                    }
                case 3:
                    using (RichEditDocumentServer xdoc = new RichEditDocumentServer())
                    {
                        DocumentImage image = xdoc.Document.Images.Append(pictureEdit1.ImageSource);
                        // The page is sized to the image plus the section margins, so the picture
                        // fills exactly one page.
                        xdoc.Document.Sections[0].Page.Width = image.Size.Width + xdoc.Document.Sections[0].Margins.Left + xdoc.Document.Sections[0].Margins.Right;
                        xdoc.Document.Sections[0].Page.Height = image.Size.Height + xdoc.Document.Sections[0].Margins.Top + xdoc.Document.Sections[0].Margins.Bottom;
                        xdoc.ExportToPdf(fileName);
                    }
                    return true;
                case 5:
                    try
                    {
                        // Browser content is rendered from its current DocumentText with the
                        // control's margins, orientation and paper size.
                        DocumentGenerator2Work dg = new DocumentGenerator2Work();
                        dg.SetMargins(docMargins[0],docMargins[1], docMargins[2],docMargins[3]);
                        dg.LandScape = this.LandScape;
                        dg.A3 = A3;
                        return dg.GenerateDocumentDirect(webBrowser1.DocumentText, string.Empty, string.Empty, string.Empty, string.Empty, fileName, true);
                    }
                    catch (Exception e)
                    {
                        return false;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Renders HTML to a PDF file and returns the chosen path through filename. An empty name
        /// becomes the selected entry's base name plus ".pdf", with no directory; with nothing
        /// selected, it becomes a timestamped name in the temp folder. A name ending in "?" is
        /// taken as a directory, which is created, and a timestamped file name is placed inside it.
        /// </summary>
        public bool HTMLToPDFDocument(string html, ref string filename, string header1 = "", string footer1 = "", string header2 = "", string footer2 = "", string toolPath = "")
        {
            if (string.IsNullOrEmpty(filename))
            {
                if (!string.IsNullOrEmpty(SelectedReference))
                {
                    filename = Path.GetFileNameWithoutExtension(FileDict[SelectedReference].FileName);
                    filename = filename + ".pdf";
                }
                else
                {
                    filename = Path.Combine(Path.GetTempPath(), string.Format("HTML2PDF{0:yyyyMMdd-hhmmss}.pdf", DateTime.Now));
                }
            }

            else if (filename.EndsWith("?"))
            {
                filename = filename.TrimEnd(new char[] { '?' });
                Directory.CreateDirectory(filename);
                filename = Path.Combine(filename, string.Format("HTML2PDF{0:yyyyMMdd-hhmmss}.pdf", DateTime.Now));
            }
            DocumentGenerator2Work dg = new DocumentGenerator2Work();
            dg.SetMargins(docMargins[0],docMargins[1], docMargins[2],docMargins[3]);
            dg.LandScape = this.LandScape;
            dg.A3 = A3;
            // toolPath, when given, replaces the generator's PdfToolPath for this call only.
            if (!string.IsNullOrEmpty(toolPath))
            {
                dg.PdfToolPath = toolPath;
            }
            return dg.GenerateDocumentDirect(html, header1, header2, footer1, footer2, filename, true);
        }

        /// <summary>
        /// Same rendering as HTMLToPDFDocument, but returns the PDF as a stream; GetDocument uses
        /// it for HTML entries.
        /// </summary>
        public Stream HTMLToPDFDocumentStream(string html, string header1 = "", string footer1 = "", string header2 = "", string footer2 = "", string clientdir = "")
        {
            DocumentGenerator2Work dg = new DocumentGenerator2Work();
            dg.SetMargins(docMargins[0],docMargins[1], docMargins[2],docMargins[3]);
            dg.LandScape = this.LandScape;
            dg.A3 = A3;
            if (!string.IsNullOrEmpty(clientdir))
            {
                dg.PdfToolPath = clientdir;
            }
            return dg.GenerateDocumentDirectStream(html, header1, header2, footer1, footer2);
        }

        /// <summary>
        /// Changes the display value of the selected item, or of the first item when nothing is
        /// selected. Tag and the dictionary key stay the same.
        /// </summary>
        public void SetReference(string reference)
        {
            ImageListBoxItem item = ((imageListBoxControl1.SelectedIndex == -1 && imageListBoxControl1.ItemCount > 0)
                    ? imageListBoxControl1.Items[0]
                    : (ImageListBoxItem)((imageListBoxControl1).SelectedItems[0]));
            item.Value = reference;
        }

        /// <summary>
        /// Like CombineFiles, but takes list keys and converts each entry by its stored ViewType.
        /// Without a target name, the first entry's Contents is used and must end in .pdf;
        /// otherwise the result is empty and nothing is merged.
        /// </summary>
        public string CombinePDFs(string[] references, string safeFileName)
        {
            if (references.Length == 0)
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(safeFileName))
            {
                safeFileName = FileDict[references[0]].Contents;
                if (Path.GetExtension(safeFileName).ToLower() != ".pdf")
                {
                    return string.Empty;
                }
            }

            int documentCount = 1;
            PdfDocumentProcessor processor1 = new PdfDocumentProcessor();
            pdfViewer1.CloseDocument();
            processor1.LoadDocument(GetDocument(FileDict[references[0]]));
            for (int i = 1; i < references.Length; i++)
            {
                Stream document = GetDocument(FileDict[references[i]]);
                if (document != null)
                {
                    processor1.AppendDocument(document);
                    documentCount++;
                }
            }
            if (documentCount > 1)
                processor1.SaveDocument(safeFileName);

            string retval = "1|" + Path.GetFileNameWithoutExtension(safeFileName);
            return retval;
        }

        /// <summary>
        /// Converts a list entry to a PDF stream positioned at 0. HTML comes from Contents, PDF
        /// from the file, and text, spreadsheet and picture entries are loaded into the visible
        /// controls first, replacing what they show. Unsupported types and failed text or sheet
        /// loads give null.
        /// </summary>
        private Stream GetDocument(FileInfo fileInfo)
        {
            switch (fileInfo.ViewType)
            {
                case 5:
                    return HTMLToPDFDocumentStream(fileInfo.Contents);
                case 1:
                    return new MemoryStream(File.ReadAllBytes(fileInfo.FileName));
                case 2:
                    try
                    {
                        MemoryStream ms = new MemoryStream();
                        richEditControl1.LoadDocument(fileInfo.FileName);
                        richEditControl1.ExportToPdf(ms);
                        ms.Seek(0, SeekOrigin.Begin);
                        return ms;
                    }
                    catch (Exception e)
                    {
                        return null;
                    }
                case 3:
                    using (RichEditDocumentServer xdoc = new RichEditDocumentServer())
                    {
                        MemoryStream tempms = new MemoryStream();
                        byte[] a = File.ReadAllBytes(fileInfo.FileName);
                        // Bytes are read into memory first, so the image file is not held open by
                        // Image.FromStream.
                        pictureEdit1.ImageSource = Image.FromStream(new MemoryStream(a));
                        DocumentImage image = xdoc.Document.Images.Append(pictureEdit1.ImageSource);

                        xdoc.Document.Sections[0].Page.Width = image.Size.Width + xdoc.Document.Sections[0].Margins.Left + xdoc.Document.Sections[0].Margins.Right;
                        xdoc.Document.Sections[0].Page.Height = image.Size.Height + xdoc.Document.Sections[0].Margins.Top + xdoc.Document.Sections[0].Margins.Bottom;
                        xdoc.ExportToPdf(tempms);
                        tempms.Seek(0, SeekOrigin.Begin);
                        return tempms;
                    }
                case 4:
                    try
                    {
                        MemoryStream ms = new MemoryStream();
                        spreadsheetControl1.LoadDocument(fileInfo.FileName);
                        spreadsheetControl1.ExportToPdf(ms);
                        ms.Seek(0, SeekOrigin.Begin);
                        return ms;
                    }
                    catch (Exception e)
                    {
                        return null;
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same conversion as the FileInfo overload, but the type comes from the file extension and
        /// a missing file gives null. The type found is assigned to the field viewType, not to a
        /// local variable.
        /// </summary>
        private Stream GetDocument(string fileName)
        {
            string ext = Path.GetExtension(fileName).Replace(".", "");
            if (File.Exists(fileName))
            {
                viewType = viewableTypes.Where(s => s.Value.Contains(ext)).Select(s => s.Key).FirstOrDefault();
                switch (viewType)
                {
                    case 5:
                        string htm = File.ReadAllText(fileName);
                        return HTMLToPDFDocumentStream(htm);
                    case 1:
                        return new MemoryStream(File.ReadAllBytes(fileName));
                    case 2:
                        try
                        {
                            MemoryStream ms = new MemoryStream();
                            richEditControl1.LoadDocument(fileName);
                            richEditControl1.ExportToPdf(ms);
                            ms.Seek(0, SeekOrigin.Begin);
                            return ms;
                        }
                        catch (Exception e)
                        {
                            return null;
                        }

                    case 3:
                        using (RichEditDocumentServer xdoc = new RichEditDocumentServer())
                        {
                            MemoryStream ms = new MemoryStream();
                            byte[] a = File.ReadAllBytes(fileName);
                            pictureEdit1.Image = Image.FromStream(new MemoryStream(a));
                            DocumentImage image = xdoc.Document.Images.Append(pictureEdit1.Image);

                            xdoc.Document.Sections[0].Page.Width = image.Size.Width + xdoc.Document.Sections[0].Margins.Left + xdoc.Document.Sections[0].Margins.Right;
                            xdoc.Document.Sections[0].Page.Height = image.Size.Height + xdoc.Document.Sections[0].Margins.Top + xdoc.Document.Sections[0].Margins.Bottom;
                            xdoc.ExportToPdf(ms);
                            ms.Seek(0, SeekOrigin.Begin);
                            return ms;
                        }
                    case 4:
                        try
                        {
                            MemoryStream ms = new MemoryStream();
                            spreadsheetControl1.LoadDocument(fileName);
                            spreadsheetControl1.ExportToPdf(ms);
                            ms.Seek(0, SeekOrigin.Begin);
                            return ms;
                        }
                        catch (Exception e)
                        {
                            return null;
                        }
                    default:
                        return null;
                }
            }
            else return null;
        }

        /// <summary>
        /// Moves an item one place up (direction &lt; 0) or down (direction &gt; 0) and swaps
        /// AddedTime with its neighbour, so MaxItems eviction keeps following the shown order. At
        /// either end the move is skipped, but the item is still reselected.
        /// </summary>
        public void MoveItem(string reference, int direction, string parent)
        {
            int idx = GetItemIndex(reference);

            ImageListBoxItem ili = (ImageListBoxItem)imageListBoxControl1.GetItem(idx);
            if (direction < 0)
            {
                if (idx > 0)
                {
                    // Example: moving index 2 up swaps times with the item at index 1, then
                    // removes the item at 2 and reinserts it at 1.
                    string key2 = imageListBoxControl1.Items[idx - 1].Tag.ToString();
                    DateTime tempTime = FileDict[key2].AddedTime;
                    FileDict[key2].AddedTime = FileDict[reference].AddedTime;
                    FileDict[reference].AddedTime = tempTime;
                    imageListBoxControl1.Items.RemoveAt(idx);
                    imageListBoxControl1.Items.Insert(idx - 1, ili);
                }
            }
            else if (direction > 0)
            {
                if (idx < imageListBoxControl1.ItemCount - 1)
                {
                    string key2 = imageListBoxControl1.Items[idx + 1].Tag.ToString();
                    DateTime tempTime = FileDict[key2].AddedTime;
                    FileDict[key2].AddedTime = FileDict[reference].AddedTime;
                    FileDict[reference].AddedTime = tempTime;

                    imageListBoxControl1.Items.RemoveAt(idx);
                    imageListBoxControl1.Items.Insert(idx + 1, ili);
                }
            }
            SelectedReference = reference;
        }

        /// <summary>
        /// Extracts a zip file into pathToSafe and returns the extracted paths comma-joined, or a
        /// message starting "fout: " when an error occurs or the file or folder is missing.
        /// onlyThese is matched as a substring against each entry's file name; for example,
        /// "a.txt,b.pdf" extracts "docs/a.txt".
        /// </summary>
        public string UnzipRealFile(string zipFileName, string pathToSafe, string onlyThese = "")
        {
            List<string> files = new List<string>();
            if (File.Exists(zipFileName) && Directory.Exists(pathToSafe))
            {
                try
                {
                    using (ZipFile zipFile = new ZipFile(zipFileName))
                    {
                        if (string.IsNullOrEmpty(onlyThese))
                        {
                            // Every entry is checked before ExtractAll runs, so a single entry
                            // resolving outside the folder stops the whole extraction before
                            // anything is written.
                            foreach (ZipEntry zipEntry in zipFile.Entries)
                            {
                                EnsureEntryInsideFolder(pathToSafe, zipEntry.FileName);
                            }
                            files = zipFile.Entries.Select(e => Path.Combine(pathToSafe, e.FileName)).ToList();
                            zipFile.ExtractAll(pathToSafe);
                        }
                        else
                        {
                            foreach (ZipEntry zipEntry in zipFile.Entries)
                            {
                                string fn = Path.GetFileName(zipEntry.FileName);
                                if (onlyThese.Contains(fn))
                                {
                                    EnsureEntryInsideFolder(pathToSafe, zipEntry.FileName);
                                    zipEntry.Extract(pathToSafe);
                                    files.Add(Path.Combine(pathToSafe, zipEntry.FileName));
                                }
                            }
                        }
                    }
                    return string.Join(",", files);
                }
                catch (Exception e)
                {
                    return "fout: " + e.Message;
                }
            }
            else return "fout: bestand niet gevonden";
        }

        /// <summary>
        /// Throws IOException when an entry name resolves outside baseFolder. Example: base
        /// "C:\data" with entry "..\x.txt" resolves to "C:\x.txt", which does not start with
        /// "C:\data\". An empty base means the current directory, and the comparison ignores case.
        /// </summary>
        private static void EnsureEntryInsideFolder(string baseFolder, string entryName)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? Directory.GetCurrentDirectory() : baseFolder);
            string rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            if (!target.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(target, root, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Ongeldige bestandsnaam in archief: " + entryName);
            }
        }

        /// <summary>
        /// Zips the comma-separated existing files at the archive root and returns the list
        /// actually added. Missing paths are skipped silently. An empty input string still splits
        /// into one empty name, so only null gives the "geen bestanden" message.
        /// </summary>
        public string ZipRealFile(string filesToZip, string pathAndNameToSafe)
        {
            List<string> filesZipped = new List<string>();
            var retval = filesToZip?.Split(new char[] { ',' }) ?? new string[0];
            if (retval.Length == 0)
            {
                return "fout: geen bestanden";
            }
            using (ZipFile zipFile = new ZipFile())
            {
                try
                {
                    foreach (string f in retval)
                    {
                        if (File.Exists(f))
                        {
                            zipFile.AddFile(f, "");
                            filesZipped.Add(f);
                        }
                    }
                    zipFile.Save(pathAndNameToSafe);
                }
                catch (Exception e)
                {
                    return "fout: " + e.Message;
                }
            }
            return string.Join(",", filesZipped);
        }

        /// <summary>
        /// Extracts an entry's archive after checking every entry path, and returns the number of
        /// entries. Exceptions reach the caller unchanged.
        /// </summary>
        public int UnzipFile(string reference, string pathToSafe, string parent)
        {
            int filecounter;
            try
            {
                using (ZipFile zipFile = new ZipFile(FileDict[reference].FileName))
                {
                    filecounter = zipFile.Entries.Count;
                    foreach (ZipEntry zipEntry in zipFile.Entries)
                    {
                        EnsureEntryInsideFolder(pathToSafe, zipEntry.FileName);
                    }
                    zipFile.ExtractAll(pathToSafe);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return filecounter;
        }

        /// <summary>
        /// Writes the listed entries into one archive; a .2wk target is AES-256 encrypted with the
        /// given password. Each entry is named after its file name part, and its bytes come from
        /// the file, from base64 Contents or from HTML text, depending on Mime. Any other mime adds
        /// an empty entry. Returns pathToSafe.
        /// </summary>
        public string ZipItems(string[] references, string pathToSafe, string velravexPassword)
        {
            FileInfo fi;
            ZipFile zipFile = new ZipFile();
            try
            {
                if (Path.GetExtension(pathToSafe).ToLower() == ".2wk")
                {
                    zipFile.Encryption = EncryptionAlgorithm.WinZipAes256;
                    zipFile.Password = velravexPassword;
                }
 
                foreach (var reference in references)
                {
                    MemoryStream ms = new MemoryStream();
                    fi = FileDict[reference];
                    switch (fi.Mime)
                    {
                        case "file":
                            ms = new MemoryStream(File.ReadAllBytes(fi.FileName));
                            break;
                        case "base64":
                            byte[] contentBytes = Convert.FromBase64String(fi.Contents);
                            ms = new MemoryStream(contentBytes);
                            break;
                        case "html":
                            ms = new MemoryStream();
                            // The writer is flushed, not disposed, so the MemoryStream stays open
                            // for AddEntry after the position is reset.
                            StreamWriter sw = new StreamWriter(ms);
                            sw.Write(fi.Contents);
                            sw.Flush();
                            break;
                        default:
                            break;
                    }

                    ms.Position = 0;
                    zipFile.AddEntry(Path.GetFileName(fi.FileName), ms);
                }
                zipFile.Save(pathToSafe);
            }
            finally
            {
                zipFile?.Dispose();
            }

            return pathToSafe;
        }

        /// <summary>
        /// Always encrypts, whatever the target extension. When ocrText is given it is stored as a
        /// second entry with the same base name and ".ocr". Returns an empty string.
        /// </summary>
        public string ContentToZip(string pathToSafe, string fileName, string velraVexPassword, string mime = "file", string content = "", string ocrText = "")
        {
            using (ZipFile zipFile = new ZipFile())
            {
                zipFile.Encryption = EncryptionAlgorithm.WinZipAes256;
                zipFile.Password = velraVexPassword;
                MemoryStream ms = new MemoryStream();

                switch (mime.ToLower())
                {
                    case "file":
                        ms = new MemoryStream(File.ReadAllBytes(fileName));
                        break;
                    case "base64":
                        byte[] contentBytes = Convert.FromBase64String(content);
                        ms = new MemoryStream(contentBytes);
                        break;
                    case "html":
                        StreamWriter sw = new StreamWriter(ms);
                        sw.Write(content);
                        sw.Flush();
                        break;
                }

                ms.Position = 0;
                zipFile.AddEntry(Path.GetFileName(fileName), ms);
                if (!string.IsNullOrEmpty(ocrText))
                {
                    zipFile.AddEntry(Path.GetFileNameWithoutExtension(fileName) + ".ocr", ocrText);
                }
                zipFile.Save(pathToSafe);
            }

            return string.Empty;
        }

        public string GetTitle(string key)
        {
            if (!string.IsNullOrEmpty(key) && FileDict.ContainsKey(key))
            {
                return FileDict[key].Title;
            }
            else return string.Empty;
        }

        /// <summary>
        /// Returns the stored FileInfo object itself, so changes to it affect the listed entry. A
        /// non-empty reference must be listed.
        /// </summary>
        public FileInfo GetDetails(string reference, string parent = "")
        {
            if (!string.IsNullOrEmpty(reference))
            {
                return FileDict[reference];
            }
            else return null;
        }

        /// <summary>
        /// Looks up by key first and then by stored FileName, so a path can stand in for a key.
        /// </summary>
        public string GetContents(string reference, string parent)
        {
            if (!string.IsNullOrEmpty(reference))
            {
                if (FileDict.ContainsKey(reference))
                {
                    return FileDict[reference].Contents;
                }
                else
                {
                    var fileInfo = FileDict.FirstOrDefault(x => x.Value.FileName == reference);
                    if (fileInfo.Value != null)
                    {
                        return fileInfo.Value.Contents;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Without an argument the selected item is tested; the reference must be listed.
        /// </summary>
        public bool IsChild(string reference = "")
        {
            if (string.IsNullOrEmpty(reference))
            {
                reference = SelectedReference;
            }
            return !string.IsNullOrEmpty(FileDict[reference].Parent);
        }

        /// <summary>
        /// Builds a new document from HTML and saves it in the format chosen by the file extension,
        /// for example .odt as OpenDocument and unknown extensions as plain text.
        /// </summary>
        public string CreateDocumentFromHtml(string filename, string html)
        {
            using(RichEditDocumentServer server = new RichEditDocumentServer()) { 
                server.CreateNewDocument();
                server.Document.HtmlText = html;
                server.SaveDocument(filename, DetermineDocumentType(filename));
            }
            return filename;
        }

        public string GetHtmlFromDocument(string filename)
        {
            if (File.Exists(filename))
            {
                using (RichEditDocumentServer server = new RichEditDocumentServer())
                {
                    server.LoadDocument(filename);
                    return (server.Document.HtmlText);
                }
            }
            return string.Empty;
        }
       #endregion

        #region Properties

        /// <summary>
        /// Assigning a path picks the view type from its extension through the ViewType setter,
        /// which clears and hides the other viewers, and then loads the file into the matching
        /// viewer. An empty or unknown extension gives 0, which ViewType turns into 1.
        /// </summary>
        public string FileName
        {
            get
            {
                return currentFile;
            }

            set
            {
                currentFile = value;
                html = "";
                string ext = Path.GetExtension(currentFile).Replace(".", "");
                ViewType = viewableTypes.Where(s => s.Value.Contains(ext)).Select(s => s.Key).FirstOrDefault();
                if (!string.IsNullOrEmpty(currentFile))
                {
                    switch (viewType)
                    {
                        case 1:
                            // Guards the zoom and scroll handlers while the saved view of
                            // currentItem is put back.
                            skip = true;
                            pdfViewer1.LoadDocument(value);
                            // Mode is set before factor, and the factor only in Custom mode,
                            // because the other modes compute their own factor.
                            pdfViewer1.ZoomMode = currentItem.ZoomMode;
                            if (currentItem.ZoomMode == PdfZoomMode.Custom)
                            {
                                pdfViewer1.ZoomFactor = currentItem.ZoomFactor;
                            }
                            pdfViewer1.HorizontalScrollPosition = currentItem.HorizontalPosition;
                            pdfViewer1.VerticalScrollPosition = currentItem.VerticalPosition;
                            skip = false;
                            // An empty document shows no page label.
                            label1.Text = (pdfViewer1.PageCount == 0 ? "" : string.Format(pageLabel, pdfViewer1.CurrentPageNumber, pdfViewer1.PageCount));
                            break;
                        case 2:
                            // The editor is emptied before loading, then the paper size and
                            // orientation are reapplied, because the loaded document carries its
                            // own section settings.
                            richEditControl1.Document.Delete(richEditControl1.Document.Range);
                            richEditControl1.LoadDocument(value, DetermineDocumentType(value));
                            richEditControl1.Document.Sections[0].Page.PaperKind = (A3 ? System.Drawing.Printing.PaperKind.A3 : System.Drawing.Printing.PaperKind.A4);
                            richEditControl1.Document.Sections[0].Page.Landscape = LandScape;
                            richEditControl1.ReadOnly = currentItem.ReadOnly;
                            // Called after ReadOnly is set, because AddToolBox leaves out the
                            // ribbon for read-only documents.
                            AddToolBox();
                            break;
                        case 3:
                            byte[] a = File.ReadAllBytes(value);
                            // Bytes are read into memory first, so the picture file stays free for
                            // Save and showCurrentItem to overwrite.
                            pictureEdit1.ImageSource = Image.FromStream(new MemoryStream(a));
                            pictureEdit1.ReadOnly = currentItem.ReadOnly;
                            break;
                        case 4:
                            spreadsheetControl1.LoadDocument(value);
                            spreadsheetControl1.ReadOnly = currentItem.ReadOnly;
                            AddToolBox();
                            break;
                        case 5:
                            // Browser files go through the HTML setter, which shows the text in
                            // the web browser while viewType is 5.
                            HTML = File.ReadAllText(value);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Puts the editing ribbon above an editable text or spreadsheet document, with its
        /// quick-access layout restored from richeditQA.xml / SpreadSheetQA.xml; a read-only
        /// document gets none.
        /// </summary>
        private void AddToolBox()
        {
            // The spreadsheet panel is used for type 4 and the text panel for any other type.
            Panel panel = viewType == 4 ? spreadSheetPanel : richEditPanel;
            // Earlier ribbons are removed and disposed, so repeated calls never stack toolbars.
            foreach (RibbonControl old in panel.Controls.OfType<RibbonControl>().ToList())
            {
                panel.Controls.Remove(old);
                old.Dispose();
            }
            if (viewType == 4 ? spreadsheetControl1.ReadOnly : richEditControl1.ReadOnly)
            {
                return;
            }
            RibbonControl ribbon = viewType == 4 ? spreadsheetControl1.CreateRibbon() : richEditControl1.CreateRibbon();
            string layout = viewType == 4 ? "SpreadSheetQA.xml" : "richeditQA.xml";
            // The flag is raised before the ribbon is added and before its layout is restored, so
            // the LinksChanged handler attached below never writes the layout back during loading.
            loadingToolbar = true;
            panel.Controls.Add(ribbon);
            if (File.Exists(layout))
            {
                ribbon.Toolbar.RestoreLayoutFromXml(layout);
            }
            loadingToolbar = false;
            // Subscribed only after the restore, so only user changes to the quick-access links
            // are saved.
            ribbon.Toolbar.LinksChanged += (sender, e) => Toolbar_LinksChanged(e);
        }

        /// <summary>
        /// Saves the quick-access layout of the ribbon in the current panel to the same relative
        /// XML file AddToolBox reads; write errors are ignored.
        /// </summary>
        private void Toolbar_LinksChanged(System.ComponentModel.CollectionChangeEventArgs e)
        {
            if (!loadingToolbar)
            {
                if (currentItem.ViewType == 4)
                {
                    foreach (Control ctl in this.spreadSheetPanel.Controls)
                    {
                        RibbonControl r1 = ctl as RibbonControl;
                        if (r1 != null)
                        {
                            try
                            {
                                r1.Toolbar.SaveLayoutToXml("SpreadSheetQA.xml");
                            }
                            catch (Exception e1)
                            {
                            }
                        }
                    }
                }
                else if (viewType == 2)
                {
                    foreach (Control ctl in this.richEditPanel.Controls)
                    {
                        RibbonControl r1 = ctl as RibbonControl;
                        if (r1 != null)
                        {
                            try
                            {
                                r1.Toolbar.SaveLayoutToXml("richeditQA.xml");
                            }
                            catch (Exception e1)
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The getter returns HTML only from the text editor and is empty for other views. The
        /// setter clears currentFile and shows the HTML according to viewType. For 1 it is rendered
        /// to PDF in memory and shown in the PDF viewer, for 2 it stays editable, and for 5 it goes
        /// to the browser; other types only keep the text.
        /// </summary>
        public string HTML
        {
            get
            {
                if (viewType == 2)
                {
                    return (richEditControl1.HtmlText);
                }
                else return string.Empty;
            }
            set
            {
                html = value;
                currentFile = "";
                switch (viewType)
                {
                    case 1:
                        richEditControl1.CreateNewDocument();
                        richEditControl1.Document.HtmlText = value;
                        richEditControl1.Document.Sections[0].Page.PaperKind = (A3 ? System.Drawing.Printing.PaperKind.A3 : System.Drawing.Printing.PaperKind.A4);
                        richEditControl1.Document.Sections[0].Page.Landscape = LandScape;
                        // The PDF is rendered into memory and rewound, so the viewer reads it from
                        // the start.
                        Stream m = new MemoryStream();
                        richEditControl1.ExportToPdf(m);
                        m.Seek(0, SeekOrigin.Begin);
                        pdfViewer1.LoadDocument(m);
                        break;
                    case 2:
                        richEditControl1.CreateNewDocument();
                        richEditControl1.Document.HtmlText = value;
                        richEditControl1.Document.Sections[0].Page.PaperKind = (A3 ? System.Drawing.Printing.PaperKind.A3 : System.Drawing.Printing.PaperKind.A4);
                        richEditControl1.Document.Sections[0].Page.Landscape = LandScape;
                        break;
                    case 5:
                        webBrowser1.DocumentText = value;
                        // DoEvents lets the browser process the new document text before the
                        // caller continues.
                        Application.DoEvents();
                        break;
                }
            }
        }

        /// <summary>
        /// The getter reports the editable viewers and is false for PDF and browser. The setter
        /// also stores the flag on the selected entry, so a selection must exist.
        /// InitializeComponent assigns it while viewType is 1, where the setter has no branch.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                if (viewType == 2)
                {
                    return richEditControl1.ReadOnly;
                }
                else if (viewType == 4)
                {
                    return spreadsheetControl1.ReadOnly;
                }
                else if (viewType == 3)
                {
                    return pictureEdit1.ReadOnly;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (viewType == 2)
                {
                    FileDict[SelectedReference].ReadOnly = value;
                    richEditControl1.ReadOnly = value;
                    // The ribbon is rebuilt, so it disappears for read-only documents and returns
                    // when editing is allowed.
                    AddToolBox();
                }
                else if (ViewType == 3)
                {
                    FileDict[SelectedReference].ReadOnly = value;
                    pictureEdit1.ReadOnly = value;
                }
                else if (viewType == 4)
                {
                    FileDict[SelectedReference].ReadOnly = value;
                    spreadsheetControl1.ReadOnly = value;
                    AddToolBox();
                }
            }
        }

        public int ControlWidth
        {
            get
            {
                return this.Width;
            }
            set
            {
                this.Width = value;
            }
        }

        public int ControlHeight
        {
            get
            {
                return this.Height;
            }
            set
            {
                this.Height = value;
            }
        }

        /// <summary>
        /// Multi-selection uses extended mode (Shift/Ctrl); off means single selection.
        /// </summary>
        public bool MultiSelect
        {
            get
            {
                return imageListBoxControl1.SelectionMode == SelectionMode.MultiExtended;
            }
            set
            {
                imageListBoxControl1.SelectionMode = value ? SelectionMode.MultiExtended : SelectionMode.One;
            }
        }

        /// <summary>
        /// Switches the visible viewer. It empties the PDF, text, spreadsheet and browser viewers
        /// that will be hidden, and for types 2 and 4 it also clears the picture editor. The page
        /// label is visible only for PDF, and the list panel gets a border only for the browser.
        /// </summary>
        public int ViewType
        {
            get
            {
                return this.viewType;
            }
            set
            {
                this.viewType = value;
                panel1.BorderStyle = value == 5 ? BorderStyle.FixedSingle : BorderStyle.None;
                switch (viewType)
                {
                    case 2:
                        pdfViewer1.CloseDocument();
                        pdfViewer1.Visible = false;
                        label1.Visible = false;
                        pictureEdit1.Image = null;
                        pictureEdit1.Visible = false;
                        spreadsheetControl1.CreateNewDocument();
                        spreadSheetPanel.Visible = false;
                        webBrowser1.DocumentText = null;
                        webBrowser1.Visible = false;
                        richEditPanel.Visible = true;
                        break;
                    case 3:
                        richEditControl1.CreateNewDocument();
                        richEditPanel.Visible = false;
                        pdfViewer1.CloseDocument();
                        pdfViewer1.Visible = false;
                        label1.Visible = false;
                        spreadsheetControl1.CreateNewDocument();
                        spreadSheetPanel.Visible = false;
                        webBrowser1.DocumentText = null;
                        webBrowser1.Visible = false;
                        pictureEdit1.Visible = true;
                        break;
                    case 4:
                        richEditControl1.CreateNewDocument();
                        richEditPanel.Visible = false;
                        pdfViewer1.CloseDocument();
                        pdfViewer1.Visible = false;
                        label1.Visible = false;
                        pictureEdit1.Image = null;
                        pictureEdit1.Visible = false;
                        webBrowser1.DocumentText = null;
                        webBrowser1.Visible = false;
                        spreadSheetPanel.Visible = true;
                        break;
                    case 5:
                        richEditControl1.CreateNewDocument();
                        richEditPanel.Visible = false;
                        pdfViewer1.CloseDocument();
                        pdfViewer1.Visible = false;
                        label1.Visible = false;
                        pictureEdit1.ImageSource = null;
                        pictureEdit1.Visible = false;
                        spreadsheetControl1.CreateNewDocument();
                        spreadSheetPanel.Visible = false;
                        webBrowser1.Visible = true;
                        break;
                    default:
                        // Any value other than 2 to 5, for example 0 (unknown) or 6 (archive), is
                        // stored as 1 and shows the PDF viewer.
                        viewType = 1;
                        richEditControl1.CreateNewDocument();
                        richEditPanel.Visible = false;
                        pictureEdit1.ImageSource = null;
                        pictureEdit1.Visible = false;
                        spreadsheetControl1.CreateNewDocument();
                        spreadSheetPanel.Visible = false;
                        webBrowser1.DocumentText = null;
                        webBrowser1.Visible = false;
                        pdfViewer1.Visible = true;
                        label1.Visible = true;
                        break;
                }
            }
        }
       
        public bool ListVisible
        {
            get
            {
                return this.panel1.Visible;
            }
            set
            {
                this.panel1.Visible = value;
            }
        }

        /// <summary>
        /// PDF gives the viewer's current page, text always 1, a picture 1 only when
        /// pictureEdit1.Tag is set, and anything else 0.
        /// </summary>
        public int PageNumber
        {
            get
            {
                int pageNumber = 0;
                switch (viewType)
                {
                    case 1:
                        pageNumber = pdfViewer1.CurrentPageNumber;
                        break;
                    case 2:
                        pageNumber = 1;
                        break;
                    case 3:
                        if (pictureEdit1.Tag != null)
                        {
                            pageNumber = 1;
                        }
                        break;
                }
                return pageNumber;
            }
        }
        /// <summary>
        /// Any assigned value docks the control to Fill; the getter reports whether it is filled.
        /// </summary>
        public bool SetDock
        {
            get
            {
                return this.Dock == DockStyle.Fill;
            }
            set
            {
                this.Dock = DockStyle.Fill;
            }
        }

        public int ListBoxWidth
        {
            get
            {
                return this.panel1.Width;
            }
            set
            {
                this.panel1.Width = value;
            }
        }

        /// <summary>
        /// Keys of the selected items, in the order of the control's selection collection.
        /// </summary>
        public string[] SelectedItems
        {
            get
            {
                List<string> selecteditems = new List<string>();
                foreach (ImageListBoxItem ili in imageListBoxControl1.SelectedItems)
                {
                    selecteditems.Add((String)ili.Tag);
                }
                return selecteditems.ToArray();
            }
        }

        /// <summary>
        /// Contents of the selected entries: base64, HTML or a path, depending on how each was
        /// added.
        /// </summary>
        public string[] SelectedContents
        {
            get
            {
                List<string> selecteditems = new List<string>();
                foreach (ImageListBoxItem ili in imageListBoxControl1.SelectedItems)
                {
                    selecteditems.Add(FileDict[ili.Tag.ToString()].Contents);
                }
                return selecteditems.ToArray();
            }
        }

        /// <summary>
        /// Enables OnFileImageClick for clicks within the icon width plus 5 pixels of an item's
        /// left edge.
        /// </summary>
        public bool DetectImageClick { get; set; }

        /// <summary>
        /// Maps stored FileName to key. Two entries with the same FileName make Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        public Dictionary<string, string> GetFileKeys()
        {
            Dictionary<string, string> keys = new Dictionary<string, string>();
            foreach (KeyValuePair<string, FileInfo> xkvp in FileDict)
            {
                keys.Add(xkvp.Value.FileName, xkvp.Key);
            }

            return keys;
        }

        /// <summary>
        /// The handler is called directly, because assigning the current index raises no change
        /// event; exceptions, such as an out-of-range index, are ignored.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return imageListBoxControl1.SelectedIndex;
            }
            set
            {
                try
                {
                    imageListBoxControl1.SelectedIndex = value;
                    imageListBoxControl1_SelectedIndexChanged(null, null);
                }
                catch (Exception e) { }
            }
        }
        
        /// <summary>
        /// Empty when nothing is selected. Assigning an unknown key gives index -1, which clears
        /// the selection, and the handler then returns at once.
        /// </summary>
        public string SelectedReference
        {
            get
            {
                return (imageListBoxControl1.SelectedItem as ImageListBoxItem)?.Tag?.ToString() ?? "";
            }
            set
            {
                try
                {
                    int idx = GetItemIndex(value);
                    imageListBoxControl1.SelectedIndex = idx;
                    imageListBoxControl1_SelectedIndexChanged(null, null);
                }
                catch (Exception e) { }
            }
        }
        
        public int ListCount
        {
            get
            {
                return imageListBoxControl1.ItemCount;
            }
        }

        public int SelectedCount
        {
            get
            {
                return imageListBoxControl1.SelectedItems.Count;
            }
        }

        /// <summary>
        /// Orientation change re-renders the last HTML in the PDF and text views, or reloads the
        /// current file in the text view, so the new page setup takes effect.
        /// </summary>
        public bool LandScape
        {
            get
            {
                return landscape;
            }
            set
            {
                landscape = value;
                switch (viewType)
                {
                    case 1:
                        if (!string.IsNullOrEmpty(html))
                        {
                            HTML = html;
                        }
                        break;
                    case 2:
                        if (!string.IsNullOrEmpty(html))
                        {
                            HTML = html;
                        }
                        else if (!string.IsNullOrEmpty(currentFile))
                        {
                            FileName = currentFile;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reuses the LandScape setter to re-render with the new paper size.
        /// </summary>
        public bool A3
        {
            get
            {
                return a3size;
            }
            set
            {
                a3size = value;
                LandScape = landscape;
            }

        }
        /// <summary>
        /// Pads the array with zeros to four entries; for example, {10} becomes {10, 0, 0, 0}.
        /// Longer arrays are kept as they are, and only the first four are used.
        /// </summary>
        public float[] DocMargins
        {
            get
            {
                return docMargins;
            }
            set
            {
                docMargins = value;
                switch (value.Length)
                {
                    case 0:
                        docMargins = new float[4];
                        break;
                    case 1:
                        docMargins = docMargins.Concat(new float[3]).ToArray();
                        break;
                    case 2:
                        docMargins = docMargins.Concat(new float[2]).ToArray();
                        break;
                    case 3:
                        docMargins = docMargins.Concat(new float[1]).ToArray();
                        break;
                }
            }

        }
        /// <summary>
        /// Also stored on currentItem, so the zoom is restored when this item is shown again.
        /// </summary>
        public PdfZoomMode PdfZoom
        {
            get
            {
                return pdfViewer1.ZoomMode;
            }
            set
            {
                pdfViewer1.ZoomMode = value;
                if (currentItem != null)
                {
                    currentItem.ZoomMode = value;
                }
            }
        }

        public float PdfZoomFactor
        {
            get
            {
                return pdfViewer1.ZoomFactor;
            }
            set
            {
                pdfViewer1.ZoomFactor = value;
                if (currentItem != null)
                {
                    currentItem.ZoomFactor = value;
                }
            }
        }

        /// <summary>
        /// Stored in upper case, because the menu builders test for upper-case letters.
        /// </summary>
        public string ContextMenus
        {
            get { return _contextMenus; }
            set { _contextMenus = value.ToUpper(); }
        }
        
        public bool keyControlPressed { get; private set; }

        public string ZwkPassword { get; set; }

        #endregion

        /// <summary>
        /// Ignored for an empty list or no selection. For a PDF, the final scroll position of the
        /// outgoing item is saved before currentItem is replaced.
        /// </summary>
        private void imageListBoxControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (imageListBoxControl1.ItemCount == 0 || imageListBoxControl1.SelectedIndex == -1) return;
            if (viewType == 1)
            {
                if (pdfViewer1.IsDocumentOpened && currentItem != null)
                {
                    currentItem.HorizontalPosition = pdfViewer1.HorizontalScrollPosition;
                    currentItem.VerticalPosition = pdfViewer1.VerticalScrollPosition;
                }
            }
            currentItem = FileDict[((ImageListBoxItem)imageListBoxControl1.SelectedItem).Tag.ToString()];
            showCurrentItem(currentItem);
            // LastItem is updated only after showCurrentItem, which still needs the previous key
            // to save that item.
            LastItem = ((ImageListBoxItem)imageListBoxControl1.SelectedItem).Tag.ToString();
        }

        /// <summary>
        /// Saves the previous editable item, then loads the new one. The order matters: the viewers
        /// still hold the previous item's content until ViewType or FileName is assigned further
        /// down.
        /// </summary>
        private void showCurrentItem(FileInfo currentItem)
        {
            /*
             * kijken of er iets bewaard moet worden
             */
            if (LastItem != null && FileDict.ContainsKey(LastItem) && !FileDict[LastItem].ReadOnly && LastItem != SelectedReference)
            {
                FileInfo fi = FileDict[LastItem];
                if (fi.ViewType == 2)
                {
                    DocumentFormat xf = DetermineDocumentType(fi.FileName);
                    richEditControl1.SaveDocument(fi.FileName, xf);
                }
                else if (fi.ViewType == 3)
                {
                    if (pictureEdit1.ImageSource != null)
                    {
                        Image img = pictureEdit1.ExportImage();
                        img.Save(fi.FileName);
                    }
                }
                else if (fi.ViewType == 4)
                {
                    spreadsheetControl1.SaveDocument(fi.FileName);
                }
            }
            string fileTitle = String.IsNullOrEmpty(currentItem.Title) ? Path.GetFileName(currentItem.FileName) : currentItem.Title;
            // Nothing is shown while the dictionary is empty.
            if (fileTitle == null || FileDict.Count == 0) return;

            string fileContents;
            fileContents = currentItem.Contents;
            if (string.IsNullOrEmpty(fileContents))
            {
                // Entries without Contents fall back to their file name.
                fileContents = currentItem.FileName;
            }
            int viewtype = 0;

            documentLoaded = false;

            // File branch: mime "file", or Contents containing a dot, such as a path or HTML text.
            // Anything else is treated as base64 bytes.
            if (currentItem.Mime == "file" || currentItem.Contents.Contains("."))
            {
                if (!string.IsNullOrEmpty(currentItem.FileName))
                {
                    viewtype = currentItem.ViewType;
                }
                if (File.Exists(currentItem.FileName))
                {
                    // An existing file with type 0 shows the unknown-file icon, and an archive (6)
                    // shows a picture of its entry list; any other type loads through FileName.
                    if (viewtype == 0)
                    {
                        ViewType = 3;
                        pictureEdit1.ImageSource = UnknownFileIcon.Image;
                    }
                    else if (viewtype == 6)
                    {
                        ViewType = 3;
                        pictureEdit1.ImageSource = TreeFromZip(currentItem.FileName);
                    }
                    else
                    {
                        ViewType = viewtype;
                        FileName = currentItem.FileName;
                    }

                }
                else
                {
                    // No file on disk: Contents is shown as HTML under the stored type. For
                    // example, mime "html" gives type 5 and therefore the browser.
                    if (!string.IsNullOrEmpty(fileContents))
                    {
                        ViewType = viewtype;
                        HTML = fileContents;
                    }
                }
                // currentFile stays set to the file name, so the LandScape setter can reload it.
                currentFile = currentItem.FileName;

            }
            else
            {
                // ConvertBase64 rethrows decoding errors, so invalid base64 reaches the caller.
                byte[] contentBytes = ConvertBase64(currentItem.Contents);
                if (contentBytes == null)
                {
                    ViewType = 3;
                    pictureEdit1.ImageSource = UnknownFileIcon.Image;
                }
                else
                {
                    // The mime type is matched by substring, in order. Examples: "application/pdf"
                    // gives 1, "text/plain" 2, "image/png" 3, "text/csv" 4 (kept out of the text
                    // rule), "text/html" 5. An unmatched mime falls back to the file extension.
                    switch (currentItem.Mime)
                    {
                        case string a when a.Contains("pdf"):
                            viewtype = 1;
                            break;
                        case string a when a.Contains("wordprocessing") || a.Contains("ms-word") || (a.Contains("text/") && a != "text/csv" && !a.Contains("html") && !a.Contains("hyper")):
                            viewtype = 2;
                            break;
                        case string a when a.Contains("image"):
                            viewtype = 3;
                            break;
                        case string a when a.Contains("spreadsheet") || a.Contains("ms-excel") || a.Contains("csv"):
                            viewtype = 4;
                            break;
                        case string a when a.Contains("html") || a.Contains("hyper"):
                            viewtype = 5;
                            break;
                        default:
                            string ext = Path.GetExtension(currentItem.FileName).Replace(".", "");
                            viewtype = viewableTypes.Where(s => s.Value.Contains(ext)).Select(s => s.Key).FirstOrDefault();
                            break;
                    }
                    switch (viewtype)
                    {
                        case (1):
                            ViewType = 1;
                            MemoryStream ms1 = new MemoryStream();
                            ms1.Write(contentBytes, 0, contentBytes.Length);
                            ms1.Seek(0, SeekOrigin.Begin);
                            try
                            {
                                // Loaded from memory with the stored zoom; a load failure shows a
                                // message instead of throwing.
                                pdfViewer1.LoadDocument(ms1);
                                pdfViewer1.ZoomMode = currentItem.ZoomMode;
                                pdfViewer1.ZoomFactor = currentItem.ZoomFactor;
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show("dit is geen geldig .pdf bestand");
                            }

                            break;
                        case (2):
                            ViewType = 2;
                            richEditControl1.LoadDocument(contentBytes);
                            richEditControl1.ReadOnly = currentItem.ReadOnly;
                            AddToolBox();
                            break;
                        case (3):
                            ViewType = 3;
                            MemoryStream ms3 = new MemoryStream();
                            ms3.Write(contentBytes, 0, contentBytes.Length);
                            pictureEdit1.ImageSource = Image.FromStream(ms3);
                            pictureEdit1.ReadOnly = currentItem.ReadOnly;
                            break;
                        case (4):
                            ViewType = 4;
                            spreadsheetControl1.LoadDocument(contentBytes);
                            spreadsheetControl1.ReadOnly = currentItem.ReadOnly;
                            AddToolBox();
                            break;
                        case (5):
                            ViewType = 5;
                            // Bytes are decoded as UTF-8 before being handed to the browser.
                            webBrowser1.DocumentText = Encoding.UTF8.GetString(contentBytes);
                            Application.DoEvents();
                            break;
                        case (6):
                            ViewType = 3;
                            // Archive bytes are shown as a rendered tree of entry names, labelled
                            // with the entry's FileName.
                            pictureEdit1.ImageSource = TreeFromZip(contentBytes, currentItem.FileName);
                            break;
                        default:
                            ViewType = 3;
                            pictureEdit1.ImageSource = UnknownFileIcon.Image;
                            break;
                    }

                }
                // No file backs decoded content, so there is nothing for the LandScape setter to
                // reload.
                currentFile = string.Empty;
            }
            // Shows only the viewer for the final viewType.
            RefreshViewer();
            
        }

        /// <summary>
        /// Wired by the designer; updates the page label and reports the page, or 0 for an empty
        /// document. Exceptions from the host handler are swallowed.
        /// </summary>
        private void pdfViewer1_ScrollPositionChanged(object sender, PdfScrollPositionChangedEventArgs e)
        {
            label1.Text = string.Format(pageLabel, pdfViewer1.CurrentPageNumber, pdfViewer1.PageCount);
            try
            {
                OnPDFPageChange?.Invoke(pdfViewer1.PageCount == 0 ? 0 : pdfViewer1.CurrentPageNumber);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Builds the PDF menu afresh on each right click from the letters in _contextMenus.
        /// Example: with all letters on page 1 of 3, "split from here" is left out (page &gt; 1
        /// needed). The menu then holds the until-this split, a separator, two rotations, a
        /// separator, move up (disabled), move down, delete, a separator and print.
        /// </summary>
        private void pdfViewer1_MouseDown(object sender, MouseEventArgs e)
        {
            if (string.IsNullOrEmpty(_contextMenus)) return;
            if (e.Button == MouseButtons.Right)
            {

                pdfViewer1.ContextMenu.MenuItems.Clear();
                System.Windows.Forms.MenuItem menuItem;
                if (pdfViewer1.CurrentPageNumber > 1 && pdfViewer1.PageCount > 1 && _contextMenus.Contains("S"))
                {
                    menuItem = new MenuItem();
                    menuItem.Text = "Splits document vanaf hier";
                    menuItem.Click += pdfViewer1_customItem_Split_Click;
                    pdfViewer1.ContextMenu.MenuItems.Add(menuItem);
                }

                if (pdfViewer1.CurrentPageNumber < pdfViewer1.PageCount && pdfViewer1.PageCount > 1 && _contextMenus.Contains("E"))
                {
                    menuItem = new MenuItem();
                    menuItem.Text = "Splits tot en met deze pagina";
                    menuItem.Click += pdfViewer1_customItem_SplitAndBook_Click;
                    pdfViewer1.ContextMenu.MenuItems.Add(menuItem);
                }

                // A separator follows the split entries only when at least one of them was added.
                if (pdfViewer1.ContextMenu.MenuItems.Count > 0)
                {
                    pdfViewer1.ContextMenu.MenuItems.Add("-");
                }

                if (_contextMenus.Contains("R"))
                {
                    menuItem = new MenuItem();
                    menuItem.Text = "Roteer 90° rechtsom";
                    menuItem.Click += pdfViewer1_customItem_RotateRight_Click;
                    pdfViewer1.ContextMenu.MenuItems.Add(menuItem);

                    menuItem = new MenuItem();
                    menuItem.Text = "Roteer 90° linksom";
                    menuItem.Click += pdfViewer1_customItem_RotateLeft_Click;
                    pdfViewer1.ContextMenu.MenuItems.Add(menuItem);
                }

                // A separator is added only after a non-separator, so leaving out a group never
                // leaves two in a row.
                if (pdfViewer1.ContextMenu.MenuItems.Count > 0 && pdfViewer1.ContextMenu.MenuItems[pdfViewer1.ContextMenu.MenuItems.Count - 1].Text != "-")
                {
                    pdfViewer1.ContextMenu.MenuItems.Add("-");
                }

                if (_contextMenus.Contains("V"))
                {
                    menuItem = new MenuItem();
                    menuItem.Text = "Verplaats naar boven";
                    menuItem.Click += pdfViewer1_customItem_PageUp_Click;
                    menuItem.Enabled = (pdfViewer1.CurrentPageNumber > 1);
                    pdfViewer1.ContextMenu.MenuItems.Add(menuItem);

                    menuItem = new MenuItem();
                    menuItem.Text = "Verplaats naar beneden";
                    menuItem.Click += pdfViewer1_customItem_PageDown_Click;
                    menuItem.Enabled = (pdfViewer1.CurrentPageNumber < pdfViewer1.PageCount);
                    pdfViewer1.ContextMenu.MenuItems.Add(menuItem);
                }

                if (_contextMenus.Contains("W"))
                {
                    menuItem = new MenuItem();
                    menuItem.Text = "Wis pagina";
                    menuItem.Click += pdfViewer1_customItem_DeletePage_Click;
                    // The delete entry is disabled only when the document has a single page.
                    menuItem.Enabled = (pdfViewer1.PageCount > 1);
                    pdfViewer1.ContextMenu.MenuItems.Add(menuItem);
                }

                if (pdfViewer1.ContextMenu.MenuItems.Count > 0 && pdfViewer1.ContextMenu.MenuItems[pdfViewer1.ContextMenu.MenuItems.Count - 1].Text != "-")
                {
                    pdfViewer1.ContextMenu.MenuItems.Add("-");
                }

                if (_contextMenus.Contains("P"))
                {
                    menuItem = new MenuItem();
                    menuItem.Text = "Print";
                    menuItem.Click += pdfViewer1_customItem_Print_Click;
                    pdfViewer1.ContextMenu.MenuItems.Add(menuItem);
                }
                // A trailing separator is removed when the final group added nothing.
                if (pdfViewer1.ContextMenu.MenuItems.Count > 0 && pdfViewer1.ContextMenu.MenuItems[pdfViewer1.ContextMenu.MenuItems.Count - 1].Text == "-")
                {
                    pdfViewer1.ContextMenu.MenuItems.RemoveAt(pdfViewer1.ContextMenu.MenuItems.Count - 1);
                }
                if (pdfViewer1.ContextMenu.MenuItems.Count > 0)
                {
                    // The menu is shown only when it has entries, offset 5 pixels from the click.
                    pdfViewer1.ContextMenu.Show(pdfViewer1, new Point(e.X + 5, e.Y + 5));
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes the current page locally or sends a deletepage
        /// record with the document path to the host.
        /// </summary>
        private void pdfViewer1_customItem_DeletePage_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(string.Format("Wilt u pagina {0} wissen?\r\nDit kan niet ongedaan worden gemaakt.", pdfViewer1.CurrentPageNumber), "Pagina wissen", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }

            if (EventsAllowed)
            {
                DeletePDFPage();
            }
            else
            {
                string record = "action=deletepage&filename=" + pdfViewer1.DocumentFilePath.Sanatize();
                OnRequestAction?.Invoke(SelectedReference, record);
            }
        }

        private void pdfViewer1_customItem_Print_Click(object sender, EventArgs e)
        {
            // Print goes through the viewer's page setup dialog with a status dialog.
            pdfViewer1.ShowPrintStatusDialog = true;
            pdfViewer1.ShowPrintPageSetupDialog();
        }

        /// <summary>
        /// Same pattern as the other menu handlers: local edit with EventsAllowed, otherwise a
        /// record with direction, current page and path.
        /// </summary>
        private void pdfViewer1_customItem_PageDown_Click(object sender, EventArgs e)
        {
            if (EventsAllowed)
            {
                MovePDFPage("down");
            }
            else
            {
                string record = $"action=move&direction=down&page={pdfViewer1.CurrentPageNumber}&filename={pdfViewer1.DocumentFilePath.Sanatize()}";
                OnRequestAction?.Invoke(SelectedReference, record);
            }

        }

        private void pdfViewer1_customItem_PageUp_Click(object sender, EventArgs e)
        {
            if (EventsAllowed)
            {
                MovePDFPage("up");
            }
            else
            {
                string record = $"action=move&direction=up&page={pdfViewer1.CurrentPageNumber}&filename={pdfViewer1.DocumentFilePath.Sanatize()}";
                OnRequestAction?.Invoke(SelectedReference, record);
            }
        }

        /// <summary>
        /// Rotation records carry the direction; DoeRequestAction passes it back to RotatePDFPage.
        /// </summary>
        private void pdfViewer1_customItem_RotateRight_Click(object sender, EventArgs e)
        {
            if (EventsAllowed)
            {
                RotatePDFPage("right");
            }
            else
            {
                string record = $"action=rotate&direction=right&page={pdfViewer1.CurrentPageNumber}&filename={pdfViewer1.DocumentFilePath.Sanatize()}";
                OnRequestAction?.Invoke(SelectedReference, record);
            }
        }

        private void pdfViewer1_customItem_RotateLeft_Click(object sender, EventArgs e)
        {
            if (EventsAllowed)
            {
                RotatePDFPage("left");
            }
            else
            {
                string record = $"action=rotate&direction=left&page={pdfViewer1.CurrentPageNumber}&filename={pdfViewer1.DocumentFilePath.Sanatize()}";
                OnRequestAction?.Invoke(SelectedReference, record);
            }
        }

        /// <summary>
        /// Until-this split: the pages up to and including the current one move to a new file.
        /// </summary>
        private void pdfViewer1_customItem_SplitAndBook_Click(object sender, EventArgs e)
        {
            if (EventsAllowed)
            {
                SplitPDFDocument(true);
            }
            else
            {
                string record = $"action=splituntilthis&page={pdfViewer1.CurrentPageNumber}&filename={pdfViewer1.DocumentFilePath.Sanatize()}";
                OnRequestAction?.Invoke(SelectedReference, record);
            }
        }

        /// <summary>
        /// From-here split: the pages before the current one move to a new file, and the original
        /// keeps the current page onward.
        /// </summary>
        private void pdfViewer1_customItem_Split_Click(object sender, EventArgs e)
        {
            if (EventsAllowed)
            {
                SplitPDFDocument(false);
            }
            else
            {
                string record = $"action=splitfromhere&page={pdfViewer1.CurrentPageNumber}&filename={pdfViewer1.DocumentFilePath.Sanatize()}";
                OnRequestAction?.Invoke(SelectedReference, record);
            }
        }

        /// <summary>
        /// Moves leading pages of the shown PDF into a new file and rewrites the original with the
        /// rest. Example with 5 pages on page 3: afterCurPage true gives a new file with pages 1 to
        /// 3 and leaves 4 and 5; false gives a new file with pages 1 and 2 and leaves 3 to 5.
        /// </summary>
        private void SplitPDFDocument(bool afterCurPage, string newFileName = "")
        {
            string currentSelectedReference = ((ImageListBoxItem)imageListBoxControl1.SelectedItem).Tag.ToString();
            var parent = FileDict[currentSelectedReference].Parent;

            string oldFile = pdfViewer1.DocumentFilePath;

            // A given name that differs from the current file has its directory created. An empty
            // name, or the current path itself, gets the next free "name (n).pdf" instead.
            if (!string.IsNullOrEmpty(newFileName) && newFileName != oldFile)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(newFileName));
            }
            else
            {
                int p;
                newFileName = getNextFileName(oldFile, out p);
            }

            int extra = afterCurPage ? 0 : 1;

            using (PdfDocumentProcessor processor2 = new PdfDocumentProcessor())
            {
                int curPageNo = pdfViewer1.CurrentPageNumber;
                // The current page is read before the viewer is closed, and the original is then
                // reloaded from disk by the processor.
                pdfViewer1.CloseDocument();

                processor2.LoadDocument(oldFile);

                using (PdfDocumentProcessor processor3 = new PdfDocumentProcessor())
                {
                    processor3.CreateEmptyDocument();

                    for (int i = 0; i < curPageNo - extra; i++)
                    {
                        // Page 0 is taken repeatedly, because each removal shifts the remaining
                        // pages forward.
                        processor3.Document.Pages.Add(processor2.Document.Pages[0]);
                        processor2.Document.Pages.RemoveAt(0);
                    }

                    processor3.SaveDocument(newFileName);
                    processor2.SaveDocument(oldFile);
                }
            }

            // The new file becomes a sibling under the same parent, inserted at the current
            // position with a timestamped key. The original is then reselected, which reloads its
            // shortened file.
            AddFileToList(Path.GetFileName(newFileName), string.Format("split{0:yyyyMMdd_hhmmss}", DateTime.Now), newFileName, newFileName, 0, "file", imageListBoxControl1.SelectedIndex, false, parent);
            SelectedReference = currentSelectedReference;
            try
            {
                OnNewFileCreated?.Invoke(newFileName, false);
            }
            catch (Exception e1)
            {
            }
        }

        /// <summary>
        /// Deletes the current page of the document as the viewer holds it in memory, shows the
        /// result, and writes it to newFileName, or to the viewer's own path when none is given.
        /// </summary>
        private void DeletePDFPage(string newFileName = "")
        {
            int curPageNo = (pdfViewer1.CurrentPageNumber - 1);

            string oldFile = pdfViewer1.DocumentFilePath;

            if (string.IsNullOrEmpty(newFileName))
            {
                newFileName = oldFile;
            }

            using (MemoryStream ms1 = new MemoryStream())
            {
                pdfViewer1.SaveDocument(ms1);

                using (PdfDocumentProcessor processor2 = new PdfDocumentProcessor())
                {
                    pdfViewer1.CloseDocument();
                    ms1.Seek(0, SeekOrigin.Begin);
                    processor2.LoadDocument(ms1);
                    processor2.Document.Pages.RemoveAt(curPageNo);
                    MemoryStream ms2 = new MemoryStream();
                    processor2.SaveDocument(ms2);
                    ms2.Seek(0, SeekOrigin.Begin);
                    pdfViewer1.LoadDocument(ms2);
                    // Stays on the same page number unless the last page was deleted. Example:
                    // deleting page 3 of 3 gives min(3, 2) = 2.
                    pdfViewer1.CurrentPageNumber = Math.Min(curPageNo + 1, processor2.Document.Pages.Count);

                    string currentSelectedReference = SelectedReference;
                    ms2.Seek(0, SeekOrigin.Begin);
                    byte[] b = ms2.ToArray();

                    // The entry's FileName follows the written file. Only when no name was given
                    // and the viewer reports no path are the bytes sent to the host as a base64
                    // "save=" record instead.
                    if (!string.IsNullOrEmpty(newFileName))
                    {
                        if (!Directory.Exists(Path.GetDirectoryName(newFileName)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(newFileName));
                        }
                        File.WriteAllBytes(newFileName, b);
                        if (FileDict.ContainsKey(currentSelectedReference))
                        {
                            FileDict[currentSelectedReference].FileName = newFileName;
                        }
                    }
                    else
                    {
                        var encoded = Convert.ToBase64String(b);
                        OnRequestAction?.Invoke(SelectedReference, "save=" + encoded);
                    }
                }
            }
        }

        /// <summary>
        /// Rotates the current page by 90 degrees and writes the result like DeletePDFPage.
        /// Example: right from 270 gives 360 % 360 = 0; left from 90 gives 0.
        /// </summary>
        private void RotatePDFPage(string direction, string newFileName = "")
        {
            int curPageNo = pdfViewer1.CurrentPageNumber;
            string oldFile = pdfViewer1.DocumentFilePath;

            if (string.IsNullOrEmpty(newFileName))
            {
                newFileName = oldFile;
            }

            using (MemoryStream ms1 = new MemoryStream())
            {
                pdfViewer1.SaveDocument(ms1);

                using (PdfDocumentProcessor localProcessor = new PdfDocumentProcessor())
                {
                    pdfViewer1.CloseDocument();
                    ms1.Seek(0, SeekOrigin.Begin);

                    localProcessor.LoadDocument(ms1);

                    PdfPage page1 = localProcessor.Document.Pages[curPageNo - 1];
                    int i = (((direction == "left" ? -90 : 90) + page1.Rotate) % 360);

                    page1.Rotate = i;
                    try
                    {
                        MemoryStream ms2 = new MemoryStream();
                        localProcessor.SaveDocument(ms2);

                        ms2.Seek(0, SeekOrigin.Begin);

                        pdfViewer1.LoadDocument(ms2);
                        // The viewer is returned to the rotated page after reloading.
                        pdfViewer1.CurrentPageNumber = curPageNo;

                        string currentSelectedReference = SelectedReference;

                        ms2.Seek(0, SeekOrigin.Begin);
                        byte[] b = ms2.ToArray();

                        if (!string.IsNullOrEmpty(newFileName))
                        {
                            if (!Directory.Exists(Path.GetDirectoryName(newFileName)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(newFileName));
                            }
                            File.WriteAllBytes(newFileName, b);
                            if (FileDict.ContainsKey(currentSelectedReference))
                            {
                                FileDict[currentSelectedReference].FileName = newFileName;
                            }
                        }
                        else
                        {
                            var encoded = Convert.ToBase64String(b);
                            OnRequestAction?.Invoke(SelectedReference, "save=" + encoded);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Kan het document niet opslaan:\r\n" + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Swaps the current page with its neighbour by removing it and reinserting it one index up
        /// or down, then saves and reloads. Example: page 3 (index 2) moved up is inserted at index
        /// 1 and shown as page 2. The menu enables up only after page 1 and down only before the
        /// last page.
        /// </summary>
        private void MovePDFPage(string direction, string newFileName = "")
        {
            int curPageNo = (pdfViewer1.CurrentPageNumber - 1);
            string oldFile = pdfViewer1.DocumentFilePath;
            if (!string.IsNullOrEmpty(newFileName) && newFileName != oldFile)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(newFileName));
            }
            else
            {
                newFileName = oldFile;
            }
            using (PdfDocumentProcessor processor2 = new PdfDocumentProcessor())
            {
                pdfViewer1.CloseDocument();

                // Unlike delete and rotate, the pages are read from the file on disk, not from the
                // viewer's in-memory copy.
                processor2.LoadDocument(oldFile);

                PdfPage page1 = processor2.Document.Pages[curPageNo];
                processor2.Document.Pages.RemoveAt(curPageNo);
                curPageNo = (direction == "up" ? curPageNo - 1 : curPageNo + 1);

                processor2.Document.Pages.Insert(curPageNo, page1);

                try
                {
                    processor2.SaveDocument(newFileName);
                    pdfViewer1.LoadDocument(newFileName);
                    pdfViewer1.CurrentPageNumber = curPageNo + 1;

                    string currentSelectedReference = SelectedReference;
                    if (FileDict.ContainsKey(currentSelectedReference))
                    {
                        FileDict[currentSelectedReference].FileName = newFileName;
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Kan het document niet opslaan:\r\n" + e.Message);
                }
            }
        }

        /// <summary>
        /// The page label is only meaningful for PDFs, so it follows the viewer's visibility.
        /// </summary>
        private void pdfViewer1_VisibleChanged(object sender, EventArgs e)
        {
            label1.Visible = pdfViewer1.Visible;
        }

        /// <summary>
        /// Appends or raises a " (n)" suffix until the name is free. Example: "a.pdf" becomes "a
        /// (1).pdf", then "a (2).pdf" if that also exists. i returns the last suffix used, or 0
        /// when the name was already free.
        /// </summary>
        private string getNextFileName(string fileName, out int i)
        {
            string ext = Path.GetExtension(fileName);
            i = 0;
            while (File.Exists(fileName))
            {
                if (i == 0)
                {
                    fileName = fileName.Replace(ext, string.Format(" ({0}){1}", ++i, ext));
                }
                else
                {
                    fileName = fileName.Replace(string.Format("({0}){1}", i, ext), string.Format("({0}){1}", ++i, ext));
                }
            }
            return fileName;
        }

        /// <summary>
        /// Updates the page label and reports the page whenever a document is loaded or replaced;
        /// host exceptions are swallowed.
        /// </summary>
        private void pdfViewer1_DocumentChanged(object sender, PdfDocumentChangedEventArgs e)
        {
            label1.Text = string.Format(pageLabel, pdfViewer1.CurrentPageNumber, pdfViewer1.PageCount);
            try
            {
                OnPDFPageChange?.Invoke(pdfViewer1.CurrentPageNumber);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Empties the viewer's built-in menu, so only the custom ContextMenu from
        /// pdfViewer1_MouseDown appears.
        /// </summary>
        private void pdfViewer1_PopupMenuShowing(object sender, PdfPopupMenuShowingEventArgs e)
        {
            e.ItemLinks.Clear();
        }

        private void pictureEdit1_PopupMenuShowing(object sender, DevExpress.XtraEditors.Events.PopupMenuShowingEventArgs e)
        {
            e.PopupMenu.Items.Clear();
        }

        private void spreadsheetControl1_PopupMenuShowing(object sender, DevExpress.XtraSpreadsheet.PopupMenuShowingEventArgs e)
        {
            e.Menu.Items.Clear();
        }

        private void richEditControl1_PopupMenuShowing(object sender, DevExpress.XtraRichEdit.PopupMenuShowingEventArgs e)
        {

        }

        /// <summary>
        /// Decodes base64. Decoding errors are written to the console and rethrown.
        /// </summary>
        private byte[] ConvertBase64(string contents)
        {
            byte[] content = null;
            try
            {
                content = Convert.FromBase64String(contents);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
            return content;
        }

        /// <summary>
        /// Guesses a format from the leading characters of the UTF-8-decoded bytes: "PDF" and "PNG"
        /// at offset 1, "GIF89a" at offset 0, "JFIF" at offset 6, an RTF header at 0, and zip-based
        /// office formats by markers inside the text. An empty string means no match.
        /// </summary>
        private string GetFileType(byte[] contents)
        {
            string fileContent = Encoding.UTF8.GetString(contents);
            string retval = "";
            if (fileContent.Substring(1, 3) == "PDF")
            {
                retval = "pdf";
            }
            else if (fileContent.Substring(1, 3) == "PNG")
            {
                retval = "png";
            }
            else if (fileContent.Substring(0, 6) == "GIF89a")
            {
                retval = "gif";
            }
            else if (fileContent.Substring(6, 4) == "JFIF")
            {
                retval = "jpg";
            }
            else if (fileContent.Substring(0, 7) == @"{\rtf1\")
            {
                retval = "rtf";
            }
            else
            {
                if (fileContent.Substring(0, 2) == "ÐÏ")
                {
                    retval = "doc";
                }
                if (fileContent.Substring(1, 2) == "PK" + System.Convert.ToChar(3))
                {
                    if (fileContent.Contains(@"mimetypeapplication/vnd.oasis.opendocument.textPK" + System.Convert.ToChar(3)))
                    {
                        retval = "odt";
                    }
                    if (fileContent.Contains(@"mimetypeapplication/vnd.oasis.opendocument..spreadsheetPK" + System.Convert.ToChar(3)))
                    {
                        retval = "ods";
                    }
                    if (fileContent.Contains(@"word/_rels/document.xml.rels"))
                    {
                        retval = "docx";
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Maps a status to its icon by key name. Example: 13 gives "w13.gif", index 9; -1 gives
        /// "w-1.gif", index 43; a status without an image, such as 5, gives 0.
        /// </summary>
        private int GetStatusIndex(int status)
        {
            int newindex = imageList1.Images.IndexOfKey($"w{status}.gif");
            return (newindex == -1 ? 0 : newindex);
        }

        /// <summary>
        /// Finds the clicked item. Then it refreshes the display, because a right click may leave
        /// the selection unchanged, and raises the image-click or list-click event with that item's
        /// key. Clicks on empty space are ignored, and host exceptions are swallowed.
        /// </summary>
        private void ImageListBoxControl1_MouseClick(object sender, MouseEventArgs e)
        {
            int index = imageListBoxControl1.IndexFromPoint(e.Location);
            if (index == -1) return;
            string itemKey = imageListBoxControl1.Items[index].Tag.ToString();
            string selectedfiles = string.Empty;
            if (e.Button == MouseButtons.Right && imageListBoxControl1.SelectedItems.Count > 1)
            {
                selectedfiles = string.Join(",", imageListBoxControl1.SelectedItems.Cast<ImageListBoxItem>().Select(x => x.Tag.ToString()));
            }
            imageListBoxControl1_SelectedIndexChanged(null, null);
            // The icon zone is the image width plus 5 pixels from the left edge, active only with
            // DetectImageClick.
            if (e.X < imageList1.ImageSize.Width + 5 && DetectImageClick)
            {
                try
                {
                    OnFileImageClick?.Invoke(itemKey, e.Button == MouseButtons.Right ? 2 : 1, selectedfiles);
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    OnFileListClick?.Invoke(itemKey, e.Button == MouseButtons.Right ? 2 : 1, selectedfiles);
                }
                catch (Exception e1)
                {

                }
            }
        }

        /// <summary>
        /// Opens an archive by path and renders its entry list; any error gives null, so the
        /// picture editor shows nothing.
        /// </summary>
        private Image TreeFromZip(string zipPath, string password = "")
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(zipPath))
                {
                    if (!string.IsNullOrEmpty(password))
                    {
                        zip.Password = password;
                    }
                    return TreeFromZip(zip, zipPath);
                }
            }
            catch (Exception e)
            {
            }
            return null;
        }

        /// <summary>
        /// Renders an off-screen TreeView, sized to the picture editor's client area, into a
        /// bitmap. The root node is the archive name, with one flat child per entry, or a single
        /// placeholder node when the archive is empty.
        /// </summary>
        private Image TreeFromZip(ZipFile zip, string zipPath)
        {
            //maak nieuw TreeView
            TreeView tvw = new TreeView();
            //stel grootte gelijk aan afmetingen panel
            tvw.Size = pictureEdit1.ClientSize;

            var root = tvw.Nodes.Add(Path.GetFileName(zipPath));
            var rootNode = root;
            if (zip.Entries.Count == 0)
            {
                rootNode.Nodes.Add("<geen bestanden>");
            }
            else
            {
                foreach (ZipEntry entry in zip)
                {
                    rootNode.Nodes.Add(entry.FileName);
                }
            }
            tvw.ExpandAll();
            Bitmap bmp = new Bitmap(tvw.ClientRectangle.Width, tvw.ClientRectangle.Height);
            tvw.DrawToBitmap(bmp, tvw.ClientRectangle);
            return bmp;
        }

        /// <summary>
        /// Same rendering from archive bytes in memory; fileName only labels the root node.
        /// </summary>
        private Image TreeFromZip(byte[] zipbytes, string fileName, string password = "")
        {
            using (MemoryStream ms = new MemoryStream(zipbytes))
            {
                using (ZipFile zip = ZipFile.Read(ms))
                {
                    if (!string.IsNullOrEmpty(password))
                    {
                        zip.Password = password;
                    }
                    return TreeFromZip(zip, fileName);
                }
            }
        }

        /// <summary>
        /// Paints each row itself, with the title and pinned state from FileDict rather than the
        /// item's Value. The text and icon rectangles are read from a non-public field of the event
        /// args. e.Handled stops the default drawing.
        /// </summary>
        private void imageListBoxControl1_DrawItem(object sender, DevExpress.XtraEditors.ListBoxDrawItemEventArgs e)
        {
            Brush brush = new SolidBrush(ColorTranslator.FromHtml(SelectedColor));
            var info = GetFieldReflection(e, "itemInfo") as ImageListBoxViewInfo.ImageItemInfo;
            var index = info.ImageIndex;
            string key = (imageListBoxControl1.Items[e.Index].Tag.ToString());
            var item = this.FileDict[key];
            var title = (String.IsNullOrEmpty(item.Parent) ? item.Title : ChildIndicator + item.Title);
            if (((e.State & DrawItemState.Selected) | (e.State & DrawItemState.Focus)) > 0)
            {
                e.Cache.FillRectangle(brush, e.Bounds);
                // A selected item with status -1 swaps its icon for "w-3.gif" (index 45).
                index = item.Status == -1 ? GetStatusIndex(-3) : index;
            }

            Font bold = null;
            if (item.Pinned)
            {
                // Pinned items use a bold copy of the font, which is disposed once the text is
                // drawn.
                e.Appearance.Font = bold = new Font(e.Appearance.Font, FontStyle.Bold);
            }

            e.Appearance.DrawString(e.Cache, ' ' + title, info.TextRect);
            bold?.Dispose();
            brush.Dispose();
            var image = imageList1.Images[index];
            e.Graphics.DrawImage(image, info.ImageRect);
            e.Handled = true;
        }

        /// <summary>
        /// Reads a non-public instance field by name. It depends on the library's event args type
        /// having that field; otherwise GetField returns null and GetValue throws.
        /// </summary>
        private object GetFieldReflection(DevExpress.XtraEditors.ListBoxDrawItemEventArgs e, string fieldName)
        {
            FieldInfo fieldInfo = e.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            return fieldInfo.GetValue(e);
        }

        /// <summary>
        /// Position of the item whose Tag equals reference, or -1 for an empty reference, an empty
        /// list or no match.
        /// </summary>
        private int GetItemIndex(string reference)
        {
            int idx = -1;
            if (!string.IsNullOrEmpty(reference))
            {
                if (imageListBoxControl1.Items.Count > 0)
                {
                    idx = imageListBoxControl1.Items.Select((x, i) => new { x, i }).FirstOrDefault(d => (string)d.x.Tag == reference)?.i ?? -1;
                }
            }
            return idx;
        }

        /// <summary>
        /// Each public property of FileInfo is read from a column with the same name, so the table
        /// must have one for each. Null values are skipped.
        /// </summary>
        public void RS_AddFiles(System.Data.DataTable dtFiles)
        {
            // Each row passes through AddFromFileInfo, so DefaultStatus and MaxItems apply, and
            // the first list item is selected after every row. The dictionary key comes from the
            // "Key" column.
            foreach (System.Data.DataRow row in dtFiles.Rows)
            {
                FileInfo fileInfo = new FileInfo();
                var props = fileInfo.GetType().GetProperties();
                foreach (PropertyInfo prop in props)
                {
                    if (row[prop.Name] != null && !(row[prop.Name] is System.DBNull))
                    {
                        prop.SetValue(fileInfo, row[prop.Name]);
                    }
                }
                AddFromFileInfo((string)row["Key"], fileInfo);
            }
        }

        /// <summary>
        /// The table schema is cloned from the first entry's row. The result is null when the list
        /// is empty.
        /// </summary>
        public System.Data.DataTable RS_GetAll()
        {
            System.Data.DataTable resultTable = null;
            foreach (KeyValuePair<string, FileInfo> kvp in FileDict)
            {
                var row = kvp.Value.ToDataRow(kvp.Key);
                if (resultTable == null)
                {
                    resultTable = row.Table.Clone();
                }
                resultTable.Rows.Add(row.ItemArray);
            }

            return resultTable;
        }

        /// <summary>
        /// Replaces the whole list with the table's rows.
        /// </summary>
        public void RS_SetAll(System.Data.DataTable dataTable)
        {
            ClearFileList();
            RS_AddFiles(dataTable);
        }

        /// <summary>
        /// Rows are added in reverse selection order; null when nothing is selected.
        /// </summary>
        public DataTable RS_GetSelected()
        {
            System.Data.DataTable resultTable = null;
            foreach (var id in SelectedItems.Reverse())
            {
                var row = FileDict[id].ToDataRow(id);
                if (resultTable == null)
                {
                    resultTable = row.Table.Clone();
                }
                resultTable.Rows.Add(FileDict[id].ToDataRow(id).ItemArray);
            }
            return resultTable;
        }

        /// <summary>
        /// Returns the current highlighted text on the screen (of type viewtype) and returns it as a string.
        /// </summary>
        /// <returns></returns>
        public string GetSelectedContent()
        {
            string s = string.Empty;

            // The type of the shown item decides the source: PDF or editor text as plain text, the
            // spreadsheet range as exported HTML, and the browser selection through MSHTML.
            // Pictures give an empty string.
            switch (currentItem.ViewType)
            {
                case 1:
                    PdfSelectionContent content = pdfViewer1.GetSelectionContent();
                    s = content.Text;
                    break;
                case 2:
                    DevExpress.XtraRichEdit.API.Native.DocumentRange docRange = richEditControl1.Document.Selection;
                    s = richEditControl1.Document.GetText(docRange);
                    break;
                case 4:
                    DevExpress.Spreadsheet.CellRange range = spreadsheetControl1.Selection;
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        spreadsheetControl1.Document.ExportToHtml(ms, range);
                        ms.Seek(0, SeekOrigin.Begin);
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(ms))
                        {
                            s = sr.ReadToEnd();
                        }
                    }
                    break;
                case 5:
                    var currentselection = webBrowser1.Document.DomDocument as mshtml.IHTMLDocument2;
                    var selectionRange = currentselection.selection;
                    if (selectionRange != null)
                    {
                        var range1 = selectionRange.createRange() as mshtml.IHTMLTxtRange;
                        if (range1 != null)
                        {
                            s = range1.text;
                        }
                    }
                    break;
                default:
                    s = "";
                    break;
            }
            return s;
        }

        /// <summary>
        /// The browser can also go back when its Tag holds the HTML that was shown before a
        /// navigation.
        /// </summary>
        public bool CanGoBack()
        {
            bool retVal = false;
            if (ViewType == 5)
            {
                retVal = webBrowser1.CanGoBack || webBrowser1.Tag != null;
            }
            return retVal;
        }

        /// <summary>
        /// Browser history is used first; otherwise the saved HTML is restored once and Tag is
        /// cleared, so a second call does nothing.
        /// </summary>
        public void GoBack()
        {
            if (webBrowser1.CanGoBack)
            {
                webBrowser1.GoBack();
            }
            else if (webBrowser1.Tag != null)
            {
                webBrowser1.DocumentText = webBrowser1.Tag.ToString();
                webBrowser1.Tag = null;
            }
        }

        /// <summary>
        /// Disables the browser's own menu. The MouseUp handler is removed before being added
        /// again, so repeated completions never attach it twice.
        /// </summary>
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            webBrowser1.IsWebBrowserContextMenuEnabled = false;
            if (webBrowser1.Document != null)
            {
                webBrowser1.Document.MouseUp -= webBrowser1_MouseUp;
                webBrowser1.Document.MouseUp += webBrowser1_MouseUp;
            }
        }

        /// <summary>
        /// Builds the browser's right-click menu. A click on an image first extracts the text
        /// between ";tag=" and ";base64" in its src, which enables the attachment entry; with
        /// several src matches the last one wins.
        /// </summary>
        void webBrowser1_MouseUp(object sender, HtmlElementEventArgs e)
        {
            var doc = (HtmlDocument)sender;
            string attach = "";
            var el = doc.GetElementFromPoint(e.ClientMousePosition);
            if (el.TagName.ToLowerInvariant() == "img")
            {
                Regex re = new Regex("src\\s*=\\s*[\"']?([^'\" >]+?)[ '\"][^>]*?", RegexOptions.IgnoreCase);
                MatchCollection mc = re.Matches(el.OuterHtml);
                foreach (Match xm in mc)
                {
                    if (xm.Success)
                    {
                        attach = xm.Value.Between(";tag=", ";base64");
                    }
                }
            }

            if (string.IsNullOrEmpty(_contextMenus)) return;

            if (e.MouseButtonsPressed == MouseButtons.Right)
            {
                System.Windows.Forms.MenuItem myMenuItem;
                ContextMenu webContextMenu = new ContextMenu();
                if (_contextMenus.Contains("T") && webBrowser1.CanGoBack)
                {
                    myMenuItem = new System.Windows.Forms.MenuItem() { Text = "Terug" };
                    myMenuItem.Click += webBrowser1_customItem_GoBack;
                    webContextMenu.MenuItems.Add(myMenuItem);
                }
                if (_contextMenus.Contains("B"))
                {
                    myMenuItem = new System.Windows.Forms.MenuItem() { Text = "Toon bron", Enabled = webBrowser1.Document != null };
                    myMenuItem.Click += webBrowser1_customItem_Source;
                    webContextMenu.MenuItems.Add(myMenuItem);
                }
                if (_contextMenus.Contains("H"))
                {
                    myMenuItem = new System.Windows.Forms.MenuItem() { Text = "Toon mail headers", Tag = "mailheaders" };
                    myMenuItem.Click += webBrowser1_customItem_HTMLCommand;
                    webContextMenu.MenuItems.Add(myMenuItem);
                }
                if (_contextMenus.Contains("O"))
                {
                    myMenuItem = new System.Windows.Forms.MenuItem() { Text = "Sla op als PDF..." };
                    myMenuItem.Click += webBrowser1_customItem_toPDF;
                    webContextMenu.MenuItems.Add(myMenuItem);
                }
                if (_contextMenus.Contains("D"))
                {
                    myMenuItem = new System.Windows.Forms.MenuItem() { Text = "Print..." };
                    myMenuItem.Click += webBrowser1_customItem_Print;
                    webContextMenu.MenuItems.Add(myMenuItem);
                }
                if (_contextMenus.Contains("A") && !string.IsNullOrEmpty(attach))
                {
                    myMenuItem = new System.Windows.Forms.MenuItem() { Text = "Afbeelding als bijlage", Tag = attach };
                    myMenuItem.Click += webBrowser1_customItem_ExtractInline;
                    webContextMenu.MenuItems.Add(myMenuItem);
                }
                if (webContextMenu.MenuItems.Count > 0)
                {
                    // The menu is shown from the control itself, 5 pixels from the pointer.
                    this.ContextMenu = webContextMenu;
                    this.ContextMenu.Show(this, new System.Drawing.Point(e.MousePosition.X + 5, e.MousePosition.Y + 5));
                }
            }

        }

        /// <summary>
        /// Sends the image tag found at the click to the host as a saveattachment request.
        /// </summary>
        private void webBrowser1_customItem_ExtractInline(object sender, EventArgs e)
        {

            MenuItem m = sender as MenuItem;
            if (m != null)
            {
                OnRequestAction?.Invoke(SelectedReference, $"bijlage={m.Tag}&action=saveattachment");
            }
        }

        private void webBrowser1_customItem_GoBack(object sender, EventArgs e)
        {
            this.GoBack();
        }

        private void webBrowser1_customItem_Source(object sender, EventArgs e)
        {
            OnRequestAction?.Invoke(SelectedReference, "action=messagesource");
        }

        private void webBrowser1_customItem_Print(object sender, EventArgs e)
        {
            this.webBrowser1.ShowPrintDialog();
        }

        /// <summary>
        /// Locally, the page is rendered to a PDF under the default name from HTMLToPDFDocument,
        /// then listed with the selected key, or "h2p_", plus a timestamp. Otherwise the host
        /// receives an htmltopdf record with the page's local path.
        /// </summary>
        private void webBrowser1_customItem_toPDF(object sender, EventArgs e)
        {
            if (EventsAllowed)
            {
                var record = "";
                if (HTMLToPDFDocument(webBrowser1.DocumentText, ref record))
                {
                    var key = this.SelectedReference;
                    key = (string.IsNullOrEmpty(key) ? "h2p_" : key);
                    key += DateTime.Now.ToString("yyyyMMdd-hhmmss");
                    AddFileToList(Path.GetFileNameWithoutExtension(record), key, record, "", 0, "file");
                }
            }
            else
            {
                string record = "action=htmltopdf&filename=" + webBrowser1.Document.Url.LocalPath.Sanatize();
                OnRequestAction?.Invoke(SelectedReference, record);
            }
        }

        /// <summary>
        /// The menu item's Tag is the command name passed to the host; host exceptions are
        /// swallowed.
        /// </summary>
        private void webBrowser1_customItem_HTMLCommand(object sender, EventArgs e)
        {
            string command = ((System.Windows.Forms.MenuItem)sender).Tag.ToString();
            try
            {
                OnHTMLCommand?.Invoke(command);
            }
            catch (Exception e1)
            {

            }
        }

        private static string GetCurrentMethodName()
        {
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(1);
            return sf.GetMethod().Name;
        }

        /// <summary>
        /// Keeps in-control navigation: the shown HTML is saved for GoBack, mail links go to the
        /// host, and any other URL is cancelled. Web URLs are opened by the system's default
        /// handler.
        /// </summary>
        private void webBrowser1_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {

            // && binds tighter than ||, so the text is saved when there is no document yet, or
            // when the current page has no host and a non-empty body.
            if (webBrowser1.Document == null || string.IsNullOrEmpty(webBrowser1.Document.Url.Host) && !string.IsNullOrEmpty(webBrowser1.Document.Body.InnerText))
            {
                webBrowser1.Tag = webBrowser1.DocumentText;
            }
            if (e.Url.AbsoluteUri.StartsWith("mailto:"))
            {
                e.Cancel = true;
                // Substring(7) drops "mailto:", leaving the address. The key is found by matching
                // currentItem in the dictionary.
                string emailaddress = e.Url.AbsoluteUri.Substring(7);
                var kvp = FileDict.FirstOrDefault(f => f.Value.Equals(currentItem));
                OnRequestAction?.Invoke(kvp.Key, "action=mailto&email=" + emailaddress);
            }
            else if (e.Url.AbsoluteUri != "about:blank")
            {
                e.Cancel = true;
                if (e.Url.Scheme == Uri.UriSchemeHttp || e.Url.Scheme == Uri.UriSchemeHttps)
                {
                    Process.Start(e.Url.ToString());
                }
            }
        }

        /// <summary>
        /// Replaces the "[&amp;filedir]" placeholder with filedir and inlines each IMG src that
        /// names an existing file as a data URI. For example, "logo.png" gets "image/png". The
        /// result is prefixed with "1" when anything was inlined and "0" otherwise, including when
        /// the placeholder is present but filedir is empty.
        /// </summary>
        public string ConvertHTMLEmbedded(string html, string filedir)
        {
            string retval = string.Empty;
            string result = "0";
            if (string.IsNullOrEmpty(filedir) && html.Contains("[&filedir]"))
            {
                return "0" + html;
            }

            try
            {
                retval = html.Replace("[&filedir]", filedir);
                MatchCollection mc = Regex.Matches(retval, "<IMG[^>]+src=\"([^\"]+?)\"", RegexOptions.IgnoreCase);
                foreach (Match m in mc)
                {
                    string imgsrc = m.Groups[1].Value;
                    if (File.Exists(imgsrc))
                    {
                        string filedata = Convert.ToBase64String(File.ReadAllBytes(imgsrc));
                        string mimetype = "image/" + Path.GetExtension(imgsrc).Substring(1);
                        retval = retval.Replace(m.Groups[1].Value, "data:" + mimetype + ";base64," + filedata);
                        result = "1";
                    }
                }
            }
            catch (Exception e)
            {

            }
            return result + retval;
        }

        /// <summary>
        /// Runs an action record from the host. Each action needs the keys it reads, or the lookup
        /// throws. The page value in the records is not read; the operations use the viewer's
        /// current page, so the same document must still be shown. Any record with an action key
        /// returns true, even an unknown one.
        /// </summary>
        public bool DoeRequestAction(string Key, string ValueString)
        {
            var parsed = ValueString.ToValueDictionary();
            if (parsed.ContainsKey("action"))
            {
                switch (parsed["action"])
                {
                    case "rotate":
                        RotatePDFPage(parsed["direction"], parsed["filename"]);
                        break;
                    case "move":
                        MovePDFPage(parsed["direction"], parsed["filename"]);
                        break;
                    case "deletepage":
                        DeletePDFPage(parsed["filename"]);
                        break;
                    case "splitfromhere":
                        SplitPDFDocument(false, parsed["filename"]);
                        break;
                    case "splituntilthis":
                        SplitPDFDocument(true, parsed["filename"]);
                        break;
                    case "htmltopdf":
                        string targetfilename = parsed["filename"];
                        if (HTMLToPDFDocument(webBrowser1.DocumentText, ref targetfilename))
                        {
                            var key = SelectedReference;
                            key = (string.IsNullOrEmpty(key) ? "h2p_" : key);
                            key += DateTime.Now.ToString("yyyyMMdd-hhmmss");
                            AddFileToList(Path.GetFileNameWithoutExtension(targetfilename), key, targetfilename, "", 0, "file");
                        }
                        break;
                    case "picturemenu":
                        pictureEdit1.DoRequestAction(parsed);
                        break;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Extension to editor format; anything unrecognised is handled as plain text.
        /// </summary>
        private DocumentFormat DetermineDocumentType(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".doc":
                    return DocumentFormat.Doc;
                case ".docx":
                    return DocumentFormat.OpenXml;
                case ".odt":
                    return DocumentFormat.OpenDocument;
                case ".rtf":
                    return DocumentFormat.Rtf;
                default:
                    return DocumentFormat.PlainText;
            }
        }

        /// <summary>
        /// Uses a separate viewer instance, so the shown document is not touched. Returns 0 for an
        /// empty or missing name.
        /// </summary>
        public int GetPageCount(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                if (File.Exists(fileName))
                {
                    int iRetVal = 0;
                    using (PdfViewer viewer = new PdfViewer())
                    {
                        viewer.LoadDocument(fileName);
                        iRetVal = viewer.PageCount;
                        viewer.CloseDocument();
                    }
                    return iRetVal;
                }
                else return 0;
            }
            else return 0;
        }

        /// <summary>
        /// Copies one 1-based page into a new one-page document, loads it into a hidden viewer and
        /// selects all text. An out-of-range page gives an empty string.
        /// </summary>
        public string GetPageText(string fileName, int page)
        {
            string s = string.Empty;
            using (PdfDocumentProcessor processor = new PdfDocumentProcessor())
            {
                using (PdfViewer viewer = new PdfViewer())
                {
                    processor.LoadDocument(fileName);
                    if (page > 0 && page <= processor.Document.Pages.Count)
                    {
                        var pdfpage = processor.Document.Pages[page - 1];
                        using (PdfDocumentProcessor pageDocument = new PdfDocumentProcessor())
                        {
                            pageDocument.CreateEmptyDocument();
                            pageDocument.Document.Pages.Add(pdfpage);
                            using (MemoryStream ms = new MemoryStream())
                            {
                                pageDocument.SaveDocument(ms, true);
                                ms.Seek(0, SeekOrigin.Begin);
                                viewer.LoadDocument(ms);
                                viewer.SelectAllText();
                                s = viewer.GetSelectionContent().Text;
                            }

                        }
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Fills a template and writes it as PDF, DOCX, ODT and HTML next to fileName. A
        /// "handtekening" value that names an existing file is replaced by a bitmap, so Substitute
        /// inserts it as an image.
        /// </summary>
        public string GenerateDocument(string TemplateFile, Dictionary<string, object> dict, string fileName)
        {
            using (RichEditDocumentServer reds = new RichEditDocumentServer())
            {
                var handtekeningkvp = dict.FirstOrDefault(d => d.Key == "handtekening");
                if (handtekeningkvp.Value != null && File.Exists(handtekeningkvp.Value.ToString()))
                {
                    dict[handtekeningkvp.Key] = new Bitmap(handtekeningkvp.Value.ToString());
                }
                reds.LoadDocumentTemplate(TemplateFile);
                Document document = reds.Document;
                // Maps each substituted placeholder name to the range of its inserted text.
                var bevelkeys = Substitute(dict, document);

                /*
                 * Substitution of textboxes requires document permissions for substituted content (how silly)
                 */
                foreach (Shape item in document.Shapes.Where(item => item.ShapeFormat != null))
                {
                    // Text boxes have their own sub-documents. Their substituted ranges get
                    // "everyone" permissions, so the inserted content stays editable once the
                    // document is protected.
                    var bkvp = Substitute(dict, item.ShapeFormat.TextBox.Document);
                    var permissions = item.ShapeFormat.TextBox.Document.BeginUpdateRangePermissions();
                    foreach (var k in bkvp)
                    {
                        permissions.AddRange(CreateRangePermissions(k.Value, "everyone", ""));
                    }
                    item.ShapeFormat.TextBox.Document.EndUpdateRangePermissions(permissions);
                }
                try
                {
                    // The first table repeats its header row and keeps rows whole across pages; a
                    // document without tables throws here, and that is ignored.
                    Table table = document.Tables[0];
                    table.BeginUpdate();
                    table.Rows[0].RepeatAsHeaderRow = true;
                    foreach (TableRow tr in table.Rows)
                    {
                        tr.BreakAcrossPages = false;
                    }
                    table.EndUpdate();
                }
                catch
                {
                }

                #region Permissions
                // Begin to add new range permissions at the end of a document.
                RangePermissionCollection permissions2 = document.BeginUpdateRangePermissions();

                // Substituted ranges other than "inhoud" and "rest" are excluded. Ranges derived
                // from them and the full document range through Interval.ReflectIntervals and
                // MergedIntervals get "everyone" permissions.
                List<Interval> exclude = new List<Interval>();
                foreach (var kvp in bevelkeys.Where(x => x.Key != "inhoud" && x.Key != "rest"))
                {
                    exclude.Add(Interval.FromRange(kvp.Value));
                }

                List<Interval> rev = Interval.MergedIntervals(Interval.ReflectIntervals(exclude, Interval.FromRange(document.Range)));

                foreach (var d in rev)
                {
                    permissions2.AddRange(CreateRangePermissions(d.ToRange(document), "everyone", ""));
                }

                // Return to a document.
                document.EndUpdateRangePermissions(permissions2);
                #endregion

                // Closes the BeginUpdate that Substitute opened on the main document, before
                // protecting and exporting.
                document.EndUpdate();
                document.Protect("password");
                reds.ExportToPdf(fileName.Replace(Path.GetExtension(fileName), ".pdf"));
                reds.SaveDocument(fileName.Replace(Path.GetExtension(fileName), ".docx"), DocumentFormat.OpenXml);
                reds.SaveDocument(fileName.Replace(Path.GetExtension(fileName), ".odt"), DocumentFormat.OpenDocument);
                reds.SaveDocument(fileName.Replace(Path.GetExtension(fileName), ".html"), DocumentFormat.Html);
            }
            return "";
        }

        /// <summary>
        /// Finds tokens like "[&amp;Datum]", lower-cases the name to "datum" and replaces each
        /// token. Image values are inserted as pictures, other values as HTML from ToString, and
        /// unknown names are simply removed. Dictionary keys must therefore be lower case to match,
        /// and only the first range of each name is returned.
        /// </summary>
        private Dictionary<string, DocumentRange> Substitute(Dictionary<string, object> dict, Document document)
        {
            Dictionary<string, DocumentRange> retval = new Dictionary<string, DocumentRange>();
            DocumentRange[] x = document.FindAll(new Regex(@"\[\&\w*\]"), document.Range);
            document.BeginUpdate();
            foreach (var item in x)
            {
                var bevel = document.GetText(item);
                bevel = bevel.Replace("[&", "").Replace("]", "").ToLower();

                DocumentPosition start = item.Start;

                if (dict.ContainsKey(bevel))
                {
                    Image im = dict[bevel] as Image;
                    if (im != null)
                    {
                        document.Replace(item, "");
                        document.Images.Insert(start, im);
                    }
                    else
                    {
                        document.Replace(item, "");
                        var r1 = document.InsertHtmlText(start, dict[bevel].ToString());
                        if (!retval.ContainsKey(bevel)) retval.Add(bevel, r1);
                    }

                }
                else
                {

                    document.Replace(item, "");
                }
            }
            return retval;
        }

        /// <summary>
        /// Same substitution for a sub-document such as a text box.
        /// </summary>
        private Dictionary<string, DocumentRange> Substitute(Dictionary<string, object> dict, SubDocument document)
        {
            Dictionary<string, DocumentRange> retval = new Dictionary<string, DocumentRange>();
            DocumentRange[] x = document.FindAll(new Regex(@"\[\&\w*\]"), document.Range);
            document.BeginUpdate();
            foreach (var item in x)
            {
                var bevel = document.GetText(item);
                bevel = bevel.Replace("[&", "").Replace("]", "").ToLower();

                DocumentPosition start = item.Start;

                if (dict.ContainsKey(bevel))
                {
                    Image im = dict[bevel] as Image;
                    if (im != null)
                    {
                        document.Replace(item, "");
                        document.Images.Insert(start, im);
                    }
                    else
                    {
                        document.Replace(item, "");
                        var r1 = document.InsertHtmlText(start, dict[bevel].ToString());
                        if (!retval.ContainsKey(bevel)) retval.Add(bevel, r1);
                    }

                }
                else
                {

                    document.Replace(item, "");
                }
            }
            return retval;
        }


        /// <summary>
        /// Creates one permission per user name for the range, all in userGroup; callers pass a
        /// single empty name, giving one group permission.
        /// </summary>
        private static List<RangePermission> CreateRangePermissions(DocumentRange range,
string userGroup, params String[] usernames)
        {
            List<RangePermission> list = new List<RangePermission>();
            foreach (string str in usernames)
            {
                RangePermission item = new RangePermission(range);
                item.Group = userGroup;
                item.UserName = str;
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Copies clipboard files into baseFolder and returns "files=" plus their comma-joined
        /// names. File.Copy does not overwrite, so an existing name throws. Virtual file groups are
        /// saved by CustomClipboard; otherwise a "fout: " message is returned.
        /// </summary>
        public string GetClipboardFiles(string baseFolder)
        {
            if (Clipboard.ContainsFileDropList())
            {
                string files = "files=";
                System.Collections.Specialized.StringCollection fileDropList = Clipboard.GetFileDropList();
                foreach (string file in fileDropList)
                {
                    File.Copy(file, Path.Combine(baseFolder, Path.GetFileName(file)));
                    files += Path.GetFileName(file) + ",";
                }
                return files.Trim(new char[] { ',' });
            }
            else if (Clipboard.ContainsData("FILEGROUPDESCRIPTORW"))
            {
                CustomClipboard clip = new CustomClipboard();
                var docsave = clip.SaveClipboardContent(baseFolder);
                return docsave;
            }
            else return "fout: geen files in clipboard";
        }
    }
}
