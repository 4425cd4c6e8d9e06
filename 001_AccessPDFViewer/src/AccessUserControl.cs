using ADODB;
using System.Collections.Generic;
using System.Runtime.InteropServices;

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

        [DispId(0x60020032)]
        string Ping();

        [DispId(0x60020033)]
        string GetFileName(string Key);

        [DispId(0x60020034)]
        string GetTitle(string Key);

        [DispId(0x60020035)]
        void RS_AddFiles(ADODB.Recordset rsFiles);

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
}
