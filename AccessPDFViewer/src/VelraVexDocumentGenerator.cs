/*
 * A WinForms user control exposed to COM and ActiveX hosts that wraps a DocumentGenerator2Work
 * child control, docked to fill it, and forwards document generation, saving, margin, sizing and
 * text settings to that child. The constructor builds the child and subscribes to its completion
 * event, which is re-raised as OnDocumentGenerated so COM clients receive it through
 * IUserControlEvents. The static register and unregister functions add and remove the registry
 * entries a container needs to list and load the control. The properties keep no state of their
 * own; each get and set reads or writes the inner generator.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MultiDocumentViewer;
using System.Runtime.InteropServices;

namespace AccessPDFViewer {
    [ComVisible(true)]
    [ProgId("AccessPDFViewer.VelravexDocumentGenerator")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComSourceInterfaces(typeof(VelraVexDocumentGenerator.IUserControlEvents))]
    public partial class VelraVexDocumentGenerator : UserControl
    {
        /// <summary>
        /// GUID of the event interface; the ComSourceInterfaces attribute on the class links COM
        /// event sinks to IUserControlEvents through it.
        /// </summary>
        public const string EventId = "C0CE67ED-B5CE-4F43-A388-FDA0F6E1ED97";
        public delegate void DocumentGeneratedHandler(string FileName);
        public interface ICOMCallable 
        {
            bool GenerateDocument();
            bool GenerateDocumentDirect(string HTML, string header1, string header2, string footer1, string footer2, string fileName = "");
            bool GenerateDocumentDirectB64(string HTML, string header1, string header2, string footer1, string footer2, string fileName = "");
            bool SaveDocument(string fileName);
            void ResizeThis(int width, int height, int factor = 1);
            void SetPdfToolPath(string pPath);
        }

        /// <summary>
        /// Interface y clases declaradar para COM CallBack
        /// </summary>
        /// 
        [Guid(VelraVexDocumentGenerator.EventId)]
        [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        public interface IUserControlEvents {
            /// <summary>
            /// Fixed dispatch id that the COM host uses to invoke this event on its sink.
            /// </summary>
            [DispId(unchecked((int)0x60020001))]
            void OnDocumentGenerated(string FileName);
        }

        /// <summary>
        ///  Starts a  COM server registration for this class
        /// </summary>
        /// <param name="key"></param>
        /// 
        [ComRegisterFunction]
        public static void RegisterClass(string key)
        {
            // Strip off HKEY_CLASSES_ROOT\ from the passed key as I don't
            // need it
            StringBuilder sb = new StringBuilder(key);
            // The key arrives as a full path under HKEY_CLASSES_ROOT, for example
            // HKEY_CLASSES_ROOT\CLSID\{guid}; the prefix is removed so the key can be opened
            // relative to Registry.ClassesRoot.
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");
            // Open the CLSID\{guid} key for write access
            Type typ = Type.GetTypeFromProgID("AccessPDFViewer.VelraVexDocumentGenerator");
            Console.WriteLine("ProgID=AccessPDFViewer.VelraVexDocumentGenerator GUID={0}.", typ.GUID);
            // Opened writable because subkeys and values are created beneath it in the steps
            // below.
            Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

            // And create the 'Control' key - this allows it to show up in 
            // the ActiveX control container 
            Microsoft.Win32.RegistryKey ctrl = k.CreateSubKey("Control");
            // Nothing is written inside the Control key; its presence alone is what is needed, so
            // it is closed at once.
            ctrl.Close();

            // Next create the CodeBase entry - needed if not string named and GACced.
            Microsoft.Win32.RegistryKey inprocServer32 = k.OpenSubKey("InprocServer32", true);
            // Stores the assembly location in InprocServer32 so the runtime can find the assembly
            // by path when the control is created.
            inprocServer32.SetValue("CodeBase", System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            inprocServer32.Close();

            // Finally close the main key
            k.Close();
        }

        /// <summary>
        /// Ends a COM server registration for this class
        /// </summary>
        /// <param name="key"></param>
        /// 
        [ComUnregisterFunction]
        public static void UnregisterClass(string key)
        {
            // Strip off HKEY_CLASSES_ROOT\ from the passed key as I don't need it
            StringBuilder sb = new StringBuilder(key);
            // Same prefix removal as RegisterClass, so both functions act on the same CLSID key.
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");
            // Open HKCR\CLSID\{guid} for write access
            Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

            // Delete the 'Control' key, but don't throw an exception if it does not exist
            k.DeleteSubKey("Control", false);
            // CodeBase was written as a value of InprocServer32, so it is removed there.
            Microsoft.Win32.RegistryKey inprocServer32 = k.OpenSubKey("InprocServer32", true);
            // If InprocServer32 does not exist, OpenSubKey returns null and both calls are
            // skipped; passing false means a missing CodeBase value raises no exception.
            inprocServer32?.DeleteValue("CodeBase", false);
            inprocServer32?.Close();

            // Finally close the main key
            k.Close();
        }

        /// <summary>
        /// Created once in the constructor and never replaced; every public member of this control
        /// delegates to it.
        /// </summary>
        private DocumentGenerator2Work documentGenerator;

        public VelraVexDocumentGenerator()
        {
            // Runs first so the designer container and layout settings are in place before the
            // child control is added.
            InitializeComponent();
            documentGenerator = new DocumentGenerator2Work()
            {
                Name = "documentGenerator",
                Dock = DockStyle.Fill
            };
            // The inner event is subscribed before the child joins Controls, so a completion it
            // raises is always forwarded.
            documentGenerator.OnDocumentGenerated += DocumentGenerator_OnDocumentGenerated;
            this.Controls.Add(documentGenerator);
        }
        /// <summary>
        /// The event COM clients subscribe to; its name matches the IUserControlEvents method so
        /// the host can connect it.
        /// </summary>
        public event DocumentGeneratedHandler OnDocumentGenerated;
        private void DocumentGenerator_OnDocumentGenerated(string FileName){
            try
            {
                // The null check covers the case of no subscriber; any exception thrown by a
                // subscriber's handler is swallowed here and does not reach the inner generator.
                if(OnDocumentGenerated != null)
                    this.OnDocumentGenerated(FileName);
            }
            catch (Exception)
            {
            }
        }
        public bool GenerateDocument()
        {
            return documentGenerator.GenerateDocument();
        }
        /// <summary>
        /// The extra overwrite parameter is passed to the inner generator together with the other
        /// arguments.
        /// </summary>
        public bool GenerateDocumentDirect(string HTML, string header1, string header2, string footer1, string footer2, string fileName = "",bool overwrite = false)
        {
            return documentGenerator.GenerateDocumentDirect(HTML, header1, header2, footer1, footer2,fileName, overwrite);
        }
        public string GenerateDocumentDirectB64(string HTML, string header1, string header2, string footer1, string footer2)
        {
            return documentGenerator.GenerateDocumentDirectB64(HTML, header1, header2, footer1, footer2);
        }
        public byte[] GenerateDocumentDirectBytes(string HTML, string header1, string header2, string footer1, string footer2)
        {
            return documentGenerator.GenerateDocumentDirectBytes(HTML, header1, header2, footer1, footer2);
        }
        public bool SaveDocument(string fileName = "")
        {
           return documentGenerator.SaveDocument(fileName);
        }
        public void SetMargins(float TopCm, float BottomCm, float LeftCm, float RightCm)
        {
            documentGenerator.SetMargins(TopCm, BottomCm, LeftCm, RightCm);
        }
        /// <summary>
        /// Both sizes are divided by factor with integer division, so a factor of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public void ResizeThis(int width, int height, int factor = 1)
        {
            // Example: width 401, height 300 and factor 2 give 200 by 150, keeping the current
            // Left and Top.
            this.UpdateBounds(this.Left, this.Top, width/factor, height/factor);
            // Only the size is applied because of BoundsSpecified.Size, so the 0, 0 location is
            // ignored; with the numbers above the final size is 201 by 151.
            this.SetBounds(0, 0, width /factor+1, height / factor+1, BoundsSpecified.Size);
        }
        public void SetPdfToolPath(string pPath)
        {
            // Has the same effect as setting the PdfToolPath property.
            documentGenerator.PdfToolPath = pPath;
        }
        public string CompleteHTML
        {
            get { return documentGenerator.CompleteHTML; }
            set { documentGenerator.CompleteHTML = value; }
        }
        public string HTML
        {
            get { return documentGenerator.HTML; }
            set { documentGenerator.HTML = value; }
        }
        public string CSS
        {
            get { return documentGenerator.CSS; }
            set { documentGenerator.CSS = value; }
        }
        public string HeaderFirstPage
        {
            get { return documentGenerator.HeaderFirstPage; }
            set { documentGenerator.HeaderFirstPage = value; }
        }
        public string HeaderNextPage
        {
            get { return documentGenerator.HeaderNextPage; }
            set { documentGenerator.HeaderNextPage = value; }
        }
        public string FooterFirstPage
        {
            get { return documentGenerator.FooterFirstPage; }
            set { documentGenerator.FooterFirstPage = value; }
        }
        public string FooterNextPage
        {
            get { return documentGenerator.FooterNextPage; }
            set { documentGenerator.FooterNextPage = value; }
        }
        public string FileName
        {
            get { return documentGenerator.FileName; }
            set { documentGenerator.FileName = value; }
        }
        public string ZipPassword
        {
            get { return documentGenerator.ZipPassword; }
            set { documentGenerator.ZipPassword = value; }
        }
        public string PdfToolPath
        {
            get { return documentGenerator.PdfToolPath; }
            set { documentGenerator.PdfToolPath = value; }
        }
        public bool OverWrite
        {
            get { return documentGenerator.OverWrite; }
            set { documentGenerator.OverWrite = value; }
        }
        /// <summary>
        /// Returns and assigns the inner generator's array reference directly; no copy is made
        /// here.
        /// </summary>
        public float[] DocMargins
        {
            get { return documentGenerator.DocMargins; }
            set { documentGenerator.DocMargins = value; }
        }
        public bool ContextMenuVisible
        {
            get { return documentGenerator.ContextMenuVisible; }
            set { documentGenerator.ContextMenuVisible = value; }
        }
        public bool LandScape
        {
            get { return documentGenerator.LandScape; }
            set { documentGenerator.LandScape = value; }
        }

        public bool A3
        {
            get { return documentGenerator.A3; }
            set { documentGenerator.A3 = value; }
        }
    }
}
