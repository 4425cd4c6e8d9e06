/*
 * Exposes a document viewer to a COM host. ICOMCallable is the late-bound method surface and
 * IUserControlEvents the event surface; AccessUserControl implements the first and raises the
 * second. All list, selection and document state lives in one MultiDocViewer created in the
 * constructor, and events from that viewer are re-raised through Relay. Recordsets cross the
 * boundary through ToDataTable and ToRecordset, which match ADO fields to the viewer's DataTable
 * columns by name, with FieldType choosing each ADO field type. Most members only forward to the
 * viewer; resizing, Ping, the recordset conversions and the two .2wk methods do their own work
 * here.
 */
using ADODB;
using Ionic.Zip;
using MultiDocumentViewer;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AccessPDFViewer
{
    /// <summary>
    /// IDispatch-only, so the host binds every call late through the DispId values; changing a
    /// DispId or this Guid breaks callers already compiled against them.
    /// </summary>
    [Guid("83df06a5-6902-4124-99f4-61255b203a8b"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMCallable
    {
        [DispId(0x60020011)]
        bool PrintDocument();

        [DispId(0x60020012)]
        bool SaveDocument(string fileName);

        [DispId(0x60020013)]
        void ClearFileList();

        /// <summary>
        /// Optional parameters reach the host as COM optional arguments, so a caller may omit any
        /// trailing ones; the defaults shown are what an omitted argument becomes.
        /// </summary>
        [DispId(0x60020014)]
        bool AddFileToList(string Title, string Key, string FileName, string Contents, int Status = 0, string mime = "file", int Index = 0, bool pinned = false, string parent = "", string aansturing = "", string password = "");

        [DispId(0x60020015)]
        void ZetStatus(string Title, int Status, string parent = "");

        [DispId(0x60020016)]
        void SetPinned(string reference, bool pinnedStatus, string parent = "");

        [DispId(0x60020017)]
        bool GetPinStatus(string reference, string parent = "");

        [DispId(0x60020018)]
        bool RemoveFromList(string Title, string parent = "");

        [DispId(0x60020019)]
        void CloseDocument();

        /// <summary>
        /// DispIds run in hexadecimal but were assigned as if decimal, so 0x...19 is followed by
        /// 0x...20; the gap is harmless but new members must not reuse a skipped value.
        /// </summary>
        [DispId(0x60020020)]
        string CombinePDFs(string[] references, string safeFileName);

        [DispId(0x60020021)]
        void MoveItem(string reference, int direction, string parent = "");

        [DispId(0x60020022)]
        int UnzipFile(string reference, string pathToSafe, string parent = "");

        [DispId(0x60020023)]
        string ZipItems(string[] references, string pathToSafe, string velraVexPassword);

        [DispId(0x60020024)]
        string GetContents(string reference, string parent = "");

        [DispId(0x60020025)]
        bool PrintPDFDocument(string pdfFile, string printerName = null, bool duplex = false, string defaultTray = null, string firstPageTray = null);

        [DispId(0x60020026)]
        bool PrintHTMLDocument(string html, string header1, string header2, string footer1, string footer2, string printerName = null, bool duplex = true, string defaultTray = null, string firstPageTray = null);

        [DispId(0x60020027)]
        void ResizeThis(int width, int height, int factor = 1);

        [DispId(0x60020028)]
        void SetMargins(float TopCm, float BottomCm, float LeftCm, float RightCm);

        [DispId(0x60020029)]
        bool HTMLToPDFDocument(string html, string filename, string header1 = "", string footer1 = "", string header2 = "", string footer2 = "", string toolPath = "");

        [DispId(0x60020030)]
        bool RemoveFromParent(string parent);

        [DispId(0x60020031)]
        void SetReference(string reference);

        /// <summary>
        /// Answered in the class with the fixed text "Pong" and no viewer call, so a host can check
        /// that the COM link works.
        /// </summary>
        [DispId(0x60020032)]
        string Ping();

        [DispId(0x60020033)]
        string GetFileName(string Key);

        [DispId(0x60020034)]
        string GetTitle(string Key);

        /// <summary>
        /// The recordset's field names decide which viewer columns are filled: ToDataTable makes a
        /// column per field and types it from the viewer's own row when the name matches.
        /// </summary>
        [DispId(0x60020035)]
        void RS_AddFiles(ADODB.Recordset rsFiles);

        /// <summary>
        /// The recordsets returned here are built in memory by ToRecordset and positioned on the
        /// first record when there is one.
        /// </summary>
        [DispId(0x60020036)]
        ADODB.Recordset RS_GetAll();

        [DispId(0x60020037)]
        ADODB.Recordset RS_GetSelected();

        [DispId(0x60020038)]
        bool IsChild(string reference = "");

        [DispId(0x60020039)]
        void GoBack();

        [DispId(0x60020040)]
        bool CanGoBack();

        [DispId(0x60020041)]
        string ConvertHTMLEmbedded(string html, string filedir);

        [DispId(0x60020042)]
        bool DoeRequestAction(string Key, string ValueString);

        [DispId(0x60020043)]
        string ContentToZip(string pathToSafe, string fileName, string velraVexPassword, string mime = "file", string content = "", string ocrText = "");

        [DispId(0x60020044)]
        string CombineFiles(string[] fileNames, string safeFileName);

        /// <summary>
        /// The class reports failure from this method and FileFrom2wk as a string starting with
        /// "fout: " rather than as a COM error.
        /// </summary>
        [DispId(0x60020045)]
        string FileTo2wk(string zipfile, string fileToSave, string password);

        [DispId(0x60020046)]
        string FileFrom2wk(string zipFile, string pathToSave, string password);

        [DispId(0x60020047)]
        bool Save();

        [DispId(0x60020048)]
        string TextFromPdf(string fileName);

        /// <summary>
        /// The jump from 0x...49 to 0x...51 leaves 0x...50 unassigned; keep existing numbers as
        /// they are rather than closing the gap.
        /// </summary>
        [DispId(0x60020049)]
        bool RS_SetAllFiles(Recordset value);

        [DispId(0x60020051)]
        int GetPageCount(string fileName);

        [DispId(0x60020052)]
        string GetPageText(string fileName, int page);

        /// <summary>
        /// A generic Dictionary is not a COM-visible type, so a late-bound host cannot build this
        /// argument; only .NET callers can supply it.
        /// </summary>
        [DispId(0x60020053)]
        string GenerateDocument(string TemplateFile, Dictionary<string, object> dict, string fileName);

        [DispId(0x60020054)]
        string GetSelectedContent();

        [DispId(0x60020055)]
        string GetFileKey(int index);

        [DispId(0x60020056)]
        string UnzipRealFile(string zipFileName, string pathToSafe, string onlyThese = "");

        [DispId(0x60020057)]
        string ZipRealFile(string filesToZip, string pathAndNameToSafe);

        [DispId(0x60020058)]
        string CreateDocumentFromHtml(string filename, string html);

        [DispId(0x60020059)]
        string GetHtmlFromDocument(string filename);

        [DispId(0x60020060)]
        string GetClipboardFiles(string baseFolder);

    }

    /// <summary>
    /// Event source interface: the host sinks these by DispId, so each event's id must stay fixed
    /// once the host handles it.
    /// </summary>
    [Guid("1bccc851-8744-4726-b030-e75f1a98247c"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IUserControlEvents
    {
        /// <summary>
        /// selectedFiles carries the whole selection as one string so hosts without array support
        /// can read it.
        /// </summary>
        [DispId(0x60020001)]
        void OnFilelistClick(string FileName, int MouseButton, string selectedFiles);

        [DispId(0x60020002)]
        void OnPDFPageChange(int PageNumber);

        /// <summary>
        /// These ids use the 0x0600xxxx pattern, unlike the two above; they are distinct values, so
        /// changing them to match would break hosts bound to the current numbers.
        /// </summary>
        [DispId(0x06002003)]
        void OnNewFileCreated(string FileName, bool Selected);

        [DispId(0x06002004)]
        void OnFileImageClick(string FileName, int MouseButton, string selectedFiles);

        [DispId(0x06002005)]
        void OnHTMLCommand(string Command);

        [DispId(0x06002006)]
        void OnRequestAction(string Key, string ValueString);



    }

    /// <summary>
    /// The host's multi-document viewer: every ICOMCallable member is carried out by the inner
    /// MultiDocViewer, whose events are relayed to the host as IUserControlEvents.
    /// </summary>
    [ComVisible(true)]
    [Guid("5d0c3f8e-2a71-4b0e-9c43-7f2b8e61a9d4")]
    [ProgId("AccessPDFViewer.AccessUserControl")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IUserControlEvents))]
    public class AccessUserControl : UserControl, ICOMCallable
    {
        /// <summary>
        /// Each delegate's parameters match the IUserControlEvents method for the same event,
        /// because COM raises the event by calling that interface member with these arguments.
        /// </summary>
        public delegate void FileListEventHandler(string FileName, int MouseButton, string selectedFiles);
        public delegate void PDFPageEventHandler(int PageNumber);
        public delegate void NewFileCreatedHandler(string FileName, bool Selected);
        public delegate void HTMLCommandEventHandler(string Command);
        public delegate void RequestedActionEventHandler(string Key, string ValueString);

        /// <summary>
        /// Event names must equal the IUserControlEvents member names exactly, including the
        /// lower-case l in OnFilelistClick, because the COM event link is made by name.
        /// OnFileImageClick reuses FileListEventHandler because it has the same three arguments.
        /// </summary>
        public event FileListEventHandler OnFilelistClick;
        public event PDFPageEventHandler OnPDFPageChange;
        public event NewFileCreatedHandler OnNewFileCreated;
        public event FileListEventHandler OnFileImageClick;
        public event HTMLCommandEventHandler OnHTMLCommand;
        public event RequestedActionEventHandler OnRequestAction;

        /// <summary>
        /// All document and list state is held here. The field is readonly because every member
        /// below reaches it directly and none replaces it.
        /// </summary>
        private readonly MultiDocViewer viewer;

        public AccessUserControl()
        {
            // Dock Fill makes the viewer follow this control's size, so ResizeThis only has to
            // size the outer control.
            viewer = new MultiDocViewer() { Name = "multiDocViewer", Dock = DockStyle.Fill };
            // A handler's exception never reaches the viewer that raised the event.
            viewer.OnFileListClick += (f, b, s) => Relay(() => OnFilelistClick?.Invoke(f, b, s));
            viewer.OnPDFPageChange += p => Relay(() => OnPDFPageChange?.Invoke(p));
            viewer.OnNewFileCreated += (f, s) => Relay(() => OnNewFileCreated?.Invoke(f, s));
            viewer.OnFileImageClick += (f, b, s) => Relay(() => OnFileImageClick?.Invoke(f, b, s));
            viewer.OnHTMLCommand += c => Relay(() => OnHTMLCommand?.Invoke(c));
            viewer.OnRequestAction += (k, v) => Relay(() => OnRequestAction?.Invoke(k, v));
            // Adding the viewer to Controls is what shows it inside this control; its handlers are
            // already attached at that point.
            this.Controls.Add(viewer);
        }

        /// <summary>
        /// Runs one raise and discards any exception from it, with no logging. Because each event
        /// is raised through ?.Invoke, an event the host has not subscribed to does nothing and
        /// throws nothing.
        /// </summary>
        private static void Relay(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception)
            {
            }
        }

        public bool PrintDocument()
        {
            return viewer.PrintDocument();
        }
        public bool SaveDocument(string fileName)
        {
            return viewer.SaveDocument(fileName);
        }
        public void ClearFileList()
        {
            viewer.ClearFileList();
        }

        /// <summary>
        /// The defaults repeat those of ICOMCallable, so a .NET caller holding the class type gets
        /// the same values that a COM caller gets for omitted arguments.
        /// </summary>
        public bool AddFileToList(string Title, string Key, string FileName, string Contents, int Status = 0, string mime = "file", int Index = 0, bool pinned = false, string parent = "", string aansturing = "", string password = "")
        {
            return viewer.AddFileToList(Title, Key, FileName, Contents, Status, mime, Index, pinned, parent, aansturing, password);
        }

        /// <summary>
        /// The COM name stays ZetStatus even though it forwards to the viewer's SetStatus; renaming
        /// it would change the name late-bound callers look up.
        /// </summary>
        public void ZetStatus(string Title, int Status, string parent = "")
        {
            viewer.SetStatus(Title, Status, parent);
        }
        public void SetPinned(string reference, bool pinnedStatus, string parent = "")
        {
            viewer.SetPinned(reference, pinnedStatus, parent);
        }
        public bool GetPinStatus(string reference, string parent = "")
        {
            return viewer.GetPinStatus(reference, parent);
        }
        public bool RemoveFromList(string Title, string parent = "")
        {
            return viewer.RemoveFromList(Title, parent);
        }
        public void CloseDocument()
        {
            viewer.CloseDocument();
        }
        public string CombinePDFs(string[] references, string safeFileName)
        {
            return viewer.CombinePDFs(references, safeFileName);
        }
        public void MoveItem(string reference, int direction, string parent = "")
        {
            viewer.MoveItem(reference, direction, parent);
        }
        public int UnzipFile(string reference, string pathToSafe, string parent = "")
        {
            return viewer.UnzipFile(reference, pathToSafe, parent);
        }
        public string ZipItems(string[] references, string pathToSafe, string velraVexPassword)
        {
            return viewer.ZipItems(references, pathToSafe, velraVexPassword);
        }
        public string GetContents(string reference, string parent = "")
        {
            return viewer.GetContents(reference, parent);
        }

        public bool PrintPDFDocument(string pdfFile, string printerName = null, bool duplex = false, string defaultTray = null, string firstPageTray = null)
        {
            return viewer.PrintPDFDocument(pdfFile, printerName, duplex, defaultTray, firstPageTray);
        }

        /// <summary>
        /// Duplex defaults to true here but to false in PrintPDFDocument, so with the argument
        /// omitted, HTML prints two-sided and PDFs one-sided.
        /// </summary>
        public bool PrintHTMLDocument(string html, string header1, string header2, string footer1, string footer2, string printerName = null, bool duplex = true, string defaultTray = null, string firstPageTray = null)
        {
            return viewer.PrintHTMLDocument(html, header1, header2, footer1, footer2, printerName, duplex, defaultTray, firstPageTray);
        }

        /// <summary>
        /// Divides both sizes by factor with integer division before applying them. For example,
        /// 800 by 600 with factor 2 records 400 by 300 through UpdateBounds, then sets the actual
        /// size to 401 by 301. A factor of 0 throws DivideByZeroException, which reaches the
        /// caller.
        /// </summary>
        public void ResizeThis(int width, int height, int factor = 1)
        {
            this.UpdateBounds(this.Left, this.Top, width / factor, height / factor);
            // BoundsSpecified.Size makes SetBounds ignore the 0, 0 location, so only width and
            // height change and the control keeps its position.
            this.SetBounds(0, 0, width / factor + 1, height / factor + 1, BoundsSpecified.Size);
        }

        public void SetMargins(float TopCm, float BottomCm, float LeftCm, float RightCm)
        {
            // The array order is top, bottom, left, right, not the common top, right, bottom,
            // left; the DocMargins property uses the same order.
            viewer.DocMargins = new float[] { TopCm, BottomCm, LeftCm, RightCm };
        }

        public bool HTMLToPDFDocument(string html, string filename, string header1 = "", string footer1 = "", string header2 = "", string footer2 = "", string toolPath = "")
        {
            // The viewer takes filename by ref but receives this parameter's local copy, so any
            // name the viewer writes back is dropped and the COM caller gets only the bool.
            return viewer.HTMLToPDFDocument(html, ref filename, header1, footer1, header2, footer2, toolPath);
        }

        public bool RemoveFromParent(string parent)
        {
            return viewer.RemoveFromParent(parent);
        }
        public void SetReference(string reference)
        {
            viewer.SetReference(reference);
        }
        public string Ping()
        {
            return "Pong";
        }
        public string GetFileName(string Key)
        {
            return viewer.GetFileName(Key);
        }
        public string GetTitle(string Key)
        {
            return viewer.GetTitle(Key);
        }
        /// <summary>
        /// Conversion walks the host's recordset from its first record to EOF, so the recordset is
        /// left at EOF afterwards unless it had no records.
        /// </summary>
        public void RS_AddFiles(Recordset rsFiles)
        {
            viewer.RS_AddFiles(ToDataTable(rsFiles));
        }
        public Recordset RS_GetAll()
        {
            return ToRecordset(viewer.RS_GetAll());
        }
        public Recordset RS_GetSelected()
        {
            return ToRecordset(viewer.RS_GetSelected());
        }

        public bool RS_SetAllFiles(Recordset value)
        {
            viewer.RS_SetAll(ToDataTable(value));
            // True comes back whenever the viewer call returns; a failing field conversion or
            // viewer error is not caught and reaches the caller as an exception rather than as
            // false.
            return true;
        }

        public bool IsChild(string reference = "")
        {
            return viewer.IsChild(reference);
        }
        public void GoBack()
        {
            viewer.GoBack();
        }
        public bool CanGoBack()
        {
            return viewer.CanGoBack();
        }
        public string ConvertHTMLEmbedded(string html, string filedir)
        {
            return viewer.ConvertHTMLEmbedded(html, filedir);
        }
        public bool DoeRequestAction(string Key, string ValueString)
        {
            return viewer.DoeRequestAction(Key, ValueString);
        }

        public string ContentToZip(string pathToSafe, string fileName, string velraVexPassword, string mime = "file", string content = "", string ocrText = "")
        {
            return viewer.ContentToZip(pathToSafe, fileName, velraVexPassword, mime, content, ocrText);
        }

        public string CombineFiles(string[] fileNames, string safeFileName)
        {
            return viewer.CombineFiles(fileNames, safeFileName);
        }

        /// <summary>
        /// Writes the file into a password-protected .2wk zip; returns the zip's path, or "fout: ...".
        /// </summary>
        public string FileTo2wk(string zipfile, string fileToSave, string password)
        {
            try
            {
                // The string ContentToZip returns is ignored, and mime, content and ocrText take
                // their defaults. Success means only that no exception was thrown, after which the
                // given zip path is returned.
                viewer.ContentToZip(zipfile, fileToSave, password);
                return zipfile;
            }
            catch (Exception e)
            {
                // Errors come back as text instead of exceptions, so a caller must test for the
                // "fout: " prefix rather than for null.
                return "fout: " + e.Message;
            }
        }

        /// <summary>
        /// Extracts the .2wk's entry into the folder pathToSave; returns the file's path, or "fout: ...".
        /// </summary>
        public string FileFrom2wk(string zipFile, string pathToSave, string password)
        {
            try
            {
                // The using block disposes the ZipFile on every path, including when the catch
                // returns the error text.
                using (ZipFile zip = ZipFile.Read(zipFile))
                {
                    // Setting Password on the archive before extracting makes it apply to the
                    // entry extracted below; a failing Extract ends up in the catch.
                    zip.Password = password;
                    // Only the first entry is taken. An archive with no entries makes First throw
                    // InvalidOperationException, which is returned as the fout text.
                    ZipEntry entry = zip.First();
                    // Creates pathToSave and any missing parent folders when it is absent; an
                    // existing folder is left as it is.
                    Directory.CreateDirectory(pathToSave);
                    // GetFileName drops any folder part stored in the entry name, so an entry
                    // "docs/a.pdf" is written as a.pdf directly inside pathToSave.
                    string target = Path.Combine(pathToSave, Path.GetFileName(entry.FileName));
                    // File.Create overwrites a file of the same name already in pathToSave.
                    using (FileStream fs = File.Create(target))
                    {
                        entry.Extract(fs);
                    }
                    return target;
                }
            }
            catch (Exception e)
            {
                return "fout: " + e.Message;
            }
        }

        public bool Save()
        {
            return viewer.Save();
        }
        public string TextFromPdf(string fileName)
        {
            return viewer.TextFromPdf(fileName);
        }
        public int GetPageCount(string fileName)
        {
            return viewer.GetPageCount(fileName);
        }
        public string GetPageText(string fileName, int page)
        {
            return viewer.GetPageText(fileName, page);
        }
        public string GenerateDocument(string TemplateFile, Dictionary<string, object> dict, string fileName)
        {
            return viewer.GenerateDocument(TemplateFile, dict, fileName);
        }
        public string GetSelectedContent()
        {
            return viewer.GetSelectedContent();
        }
        public string GetFileKey(int index)
        {
            return viewer.GetFileKey(index);
        }
        public string UnzipRealFile(string zipFileName, string pathToSafe, string onlyThese = "")
        {
            return viewer.UnzipRealFile(zipFileName, pathToSafe, onlyThese);
        }
        public string ZipRealFile(string filesToZip, string pathAndNameToSafe)
        {
            return viewer.ZipRealFile(filesToZip, pathAndNameToSafe);
        }
        public string CreateDocumentFromHtml(string filename, string html)
        {
            return viewer.CreateDocumentFromHtml(filename, html);
        }
        public string GetHtmlFromDocument(string filename)
        {
            return viewer.GetHtmlFromDocument(filename);
        }
        public string GetClipboardFiles(string baseFolder)
        {
            return viewer.GetClipboardFiles(baseFolder);
        }

        /// <summary>
        /// These properties hold no value of their own: each get and set goes straight to the
        /// viewer, so a value set by the host is seen by the viewer at once.
        /// </summary>
        public int MaxItems
        {
            get { return viewer.MaxItems; }
            set { viewer.MaxItems = value; }
        }
        public int DefaultStatus
        {
            get { return viewer.DefaultStatus; }
            set { viewer.DefaultStatus = value; }
        }
        public string ChildIndicator
        {
            get { return viewer.ChildIndicator; }
            set { viewer.ChildIndicator = value; }
        }
        public string SelectedColor
        {
            get { return viewer.SelectedColor; }
            set { viewer.SelectedColor = value; }
        }
        public bool EventsAllowed
        {
            get { return viewer.EventsAllowed; }
            set { viewer.EventsAllowed = value; }
        }
        public string ContextMenus
        {
            get { return viewer.ContextMenus; }
            set { viewer.ContextMenus = value; }
        }
        public bool DetectImageClick
        {
            get { return viewer.DetectImageClick; }
            set { viewer.DetectImageClick = value; }
        }
        public bool MultiSelect
        {
            get { return viewer.MultiSelect; }
            set { viewer.MultiSelect = value; }
        }
        public bool ListVisible
        {
            get { return viewer.ListVisible; }
            set { viewer.ListVisible = value; }
        }
        public int ListBoxWidth
        {
            get { return viewer.ListBoxWidth; }
            set { viewer.ListBoxWidth = value; }
        }
        public bool ReadOnly
        {
            get { return viewer.ReadOnly; }
            set { viewer.ReadOnly = value; }
        }
        public string SelectedReference
        {
            get { return viewer.SelectedReference; }
            set { viewer.SelectedReference = value; }
        }
        public int SelectedIndex
        {
            get { return viewer.SelectedIndex; }
            set { viewer.SelectedIndex = value; }
        }
        /// <summary>
        /// SelectedItems, ListCount, SelectedCount and PageNumber have only a getter, so the host
        /// can read them but not assign them.
        /// </summary>
        public string[] SelectedItems
        {
            get { return viewer.SelectedItems; }
        }
        public int ListCount
        {
            get { return viewer.ListCount; }
        }
        public int SelectedCount
        {
            get { return viewer.SelectedCount; }
        }
        public int PageNumber
        {
            get { return viewer.PageNumber; }
        }
        public bool LandScape
        {
            get { return viewer.LandScape; }
            set { viewer.LandScape = value; }
        }
        public bool A3
        {
            get { return viewer.A3; }
            set { viewer.A3 = value; }
        }
        /// <summary>
        /// Holds the same four values that SetMargins builds, in the same top, bottom, left, right
        /// order.
        /// </summary>
        public float[] DocMargins
        {
            get { return viewer.DocMargins; }
            set { viewer.DocMargins = value; }
        }
        public string ZwkPassword
        {
            get { return viewer.ZwkPassword; }
            set { viewer.ZwkPassword = value; }
        }

        /// <summary>
        /// A recordset as the viewer's table: a column per field, a row per record. Fields named
        /// after a column of the viewer's own rows take that column's type.
        /// </summary>
        private static DataTable ToDataTable(Recordset rs)
        {
            // An empty FileInfo row supplies the viewer's column names and types; it is used only
            // for type lookup and contributes no rows.
            DataTable schema = new MultiDocumentViewer.FileInfo().ToDataRow("").Table;
            DataTable table = new DataTable();
            foreach (Field field in rs.Fields)
            {
                // A field whose name matches a schema column takes that column's type, for example
                // int. A field the schema lacks becomes an object column that keeps values
                // unchanged.
                table.Columns.Add(field.Name, schema.Columns.Contains(field.Name) ? schema.Columns[field.Name].DataType : typeof(object));
            }
            // Skips MoveFirst when the recordset has no records, returning a table with the
            // columns but no rows.
            if (rs.RecordCount == 0)
            {
                return table;
            }
            // Starts from the first record whatever the current position, so every record is
            // copied even if the host had moved the cursor.
            for (rs.MoveFirst(); !rs.EOF; rs.MoveNext())
            {
                DataRow row = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    // Each column was made from a field of the same name, so this lookup always
                    // finds one.
                    object value = rs.Fields[column.ColumnName].Value;
                    if (value == null || value is DBNull)
                    {
                        row[column] = DBNull.Value;
                    }
                    else if (column.DataType.IsEnum)
                    {
                        // Enum columns take the field's numeric value. For example, 2 stored as a
                        // short or a double becomes the enum member whose value is 2.
                        row[column] = Enum.ToObject(column.DataType, Convert.ToInt32(value));
                    }
                    else if (column.DataType == typeof(object))
                    {
                        row[column] = value;
                    }
                    else
                    {
                        // ChangeType converts between compatible types; for example, the text "12"
                        // going into an int column gives 12. A value it cannot convert throws, and
                        // nothing here catches the exception.
                        row[column] = Convert.ChangeType(value, column.DataType);
                    }
                }
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>The viewer's table as a recordset, "Key" first; an empty list gives no records.</summary>
        private static Recordset ToRecordset(DataTable table)
        {
            Recordset rs = new Recordset();
            // A null table gives an empty copy of the viewer's row schema, so the host still gets
            // a recordset with the usual fields and no records.
            DataTable source = table ?? new MultiDocumentViewer.FileInfo().ToDataRow("").Table.Clone();
            foreach (DataColumn column in source.Columns)
            {
                // Fields are appended before Open, as ADO requires for a recordset built in
                // memory. The defined size of 255 bounds string field length; the fixed-size types
                // do not use it.
                rs.Fields.Append(column.ColumnName, FieldType(column.DataType), 255);
            }
            // Open with no source or connection opens the appended fields as an empty,
            // disconnected recordset that AddNew can fill.
            rs.Open();
            foreach (DataRow row in source.Rows)
            {
                rs.AddNew();
                foreach (DataColumn column in source.Columns)
                {
                    // Enums are written as their int value, matching the adInteger field FieldType
                    // chose; other values, DBNull included, go in unchanged.
                    rs.Fields[column.ColumnName].Value = row[column] is Enum e ? Convert.ToInt32(e) : row[column];
                }
                rs.Update();
            }
            // After the adds the cursor sits on the last record; moving it to the first lets the
            // host read from the start, and an empty recordset is left as it is.
            if (rs.RecordCount > 0)
            {
                rs.MoveFirst();
            }
            return rs;
        }

        /// <summary>
        /// Enums share adInteger with int, which lets ToDataTable turn the number back into the
        /// enum on the way in. Any other unlisted type, such as long, double or byte[], falls
        /// through to adVariant.
        /// </summary>
        private static DataTypeEnum FieldType(Type type)
        {
            if (type == typeof(string)) return DataTypeEnum.adVarWChar;
            if (type == typeof(int) || type.IsEnum) return DataTypeEnum.adInteger;
            if (type == typeof(bool)) return DataTypeEnum.adBoolean;
            if (type == typeof(DateTime)) return DataTypeEnum.adDate;
            if (type == typeof(float)) return DataTypeEnum.adSingle;
            return DataTypeEnum.adVariant;
        }
    }
}
