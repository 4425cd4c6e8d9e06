/*
 * Renders HTML to PDF bytes with NReco's HtmlToPdfConverter, using page size, margins and
 * first-page/next-page header and footer settings held in the control's properties. GeneratePDF
 * reads all of that state at call time, so every property must be set before a generate call.
 * GenerateDocument shows the PDF in the DevExpress viewer and can save it. The Direct variants set
 * the HTML and header/footer properties themselves, then return bytes, a stream or Base64, or
 * write a file. SaveDocumentFromBytes does all writing: it picks a free name unless OverWrite is
 * set, creates the folder, and zips ".2wk" targets.
 */
using DevExpress.XtraPdfViewer;
using System.IO;
using System.Windows.Forms;
using NReco.PdfGenerator;
using System.Collections.Generic;
using System;

namespace MultiDocumentViewer
{
    public partial class DocumentGenerator2Work : UserControl
	{
        /// <summary>
        /// An empty first-page and next-page pair means no header; see SetHeader for how the two
        /// values are combined.
        /// </summary>
        public string HeaderFirstPage { get; set; } = string.Empty;
        public string HeaderNextPage { get; set; } = string.Empty;

        public string FooterFirstPage { get; set; } = string.Empty;
        public string FooterNextPage { get; set; } = string.Empty;

        /// <summary>
        /// While false, saving never replaces an existing file: GetNextFileName picks a numbered
        /// name instead.
        /// </summary>
        public bool OverWrite { get; set; } = false;

        /// <summary>
        /// Read by PdfViewer1_PopupMenuShowing each time the viewer's context menu opens, so a
        /// change takes effect on the next right-click.
        /// </summary>
        public bool ContextMenuVisible { get; set; } = false;

        /// <summary>
        /// Swaps the page width and height in GeneratePDF; A3 selects the larger sheet.
        /// </summary>
        public bool LandScape { get; set; } = false;

        public bool A3 { get; set; } = false;

        /// <summary>
        /// Wrapper used only when first-page and next-page content differ. Its script reads the
        /// page's query string, fills elements whose class is a name such as page or topage, then
        /// hides headfoot2 on page 1 and headfoot1 on every other page.
        /// </summary>
        private readonly string HeaderFooterHTML = @"<html><head><meta http-equiv=""Content-Type"" content=""text/html; charset=UTF-8"" /><style>body { font-family:calibri; }</style><script>function subst(){var e={},t=document.location.search.substring(1).split(""&"");for(var n in t){var s=t[n].split(""="",2);e[s[0]]=unescape(s[1])}t=[""frompage"",""topage"",""page"",""webpage"",""section"",""subsection"",""subsubsection""];for(var n in t)for(var o=document.getElementsByClassName(t[n]),a=0;a<o.length;++a)o[a].textContent=e[t[n]];1==e.page?document.getElementById(""headfoot2"").style.display=""none"":document.getElementById(""headfoot1"").style.display=""none""}</script></head><body style=""border:0;margin:0;"" onload=""subst()""><div id=""headfoot1"">{headerfooterHTML1}</div><div id=""headfoot2"">{headerfooterHTML2}</div></body></html>";

        /// <summary>
        /// All four margins default to zero until SetMargins or DocMargins replaces this object.
        /// </summary>
        private PageMargins pageMargins = new PageMargins() { Top = 0, Bottom = 0, Left = 0, Right = 0 };
        /// <summary>
        /// Tokens users may put in header or footer text; each becomes an empty span whose class
        /// the wrapper script fills with the current page number or the page count.
        /// </summary>
        private readonly Dictionary<string, string> replaceWords = new Dictionary<string, string>()
        {
            {  "[&pagina]", "<span class='page'></span>" },
            {  "[&aantalpaginas]", "<span class='topage'></span>" }
        };

        public DocumentGenerator2Work()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Receives the name the PDF was written to, or "Memory" when there was no file name or the
        /// save failed.
        /// </summary>
        public delegate void DocumentGeneratedHandler (string FileName);
        public event DocumentGeneratedHandler OnDocumentGenerated;

        /// <summary>
        /// Always returns true; whether a file was written is reported only through
        /// OnDocumentGenerated. The viewer is loaded before saving because the file save goes
        /// through SaveDocument, which only saves an opened document.
        /// </summary>
        public bool GenerateDocument() {
            var pdfContents = GeneratePDF();
            
            using (var stream = new MemoryStream()) {
                stream.Write(pdfContents, 0, pdfContents.Length);
                stream.Seek(0, SeekOrigin.Begin);
                pdfViewer1.LoadDocument(stream);

                bool success = false;
                if (!string.IsNullOrEmpty(FileName))
                {
                    success = SaveDocument(FileName);
                }
                // FileName here is the name actually written, because a successful save replaces
                // it with the numbered name.
                OnDocumentGenerated?.Invoke((success ? FileName : "Memory"));
            }         

            return true;
        }

        /// <summary>
        /// Writes the file straight from the generated bytes and never loads the viewer. With an
        /// empty fileName nothing is written and false is returned. The properties are stored so
        /// later calls reuse them.
        /// </summary>
        public bool GenerateDocumentDirect(string HTML, string header1, string header2, string footer1, string footer2, string fileName = "", bool overwrite = false) {
            CompleteHTML = HTML;
            HeaderFirstPage = header1;
            HeaderNextPage = header2;
            FooterFirstPage = footer1;
            FooterNextPage = footer2;
            FileName = fileName;
            OverWrite = overwrite;
            return SaveDocumentFromBytes(GenerateDocumentDirectBytes(HTML, header1, header2, footer1, footer2), fileName);
        }

        /// <summary>
        /// The returned MemoryStream starts at position 0 and is owned by the caller.
        /// </summary>
        public Stream GenerateDocumentDirectStream(string HTML, string header1, string header2, string footer1, string footer2)
        {
            CompleteHTML = HTML;
            HeaderFirstPage = header1;
            HeaderNextPage = header2;
            FooterFirstPage = footer1;
            FooterNextPage = footer2;
            return new MemoryStream(GenerateDocumentDirectBytes(HTML, header1, header2, footer1, footer2));
        }

        /// <summary>
        /// Same result as GenerateDocumentDirectBytes, encoded as Base64.
        /// </summary>
        public string GenerateDocumentDirectB64(string HTML, string header1, string header2, string footer1, string footer2)
        {
            CompleteHTML = HTML;
            HeaderFirstPage = header1;
            HeaderNextPage = header2;
            FooterFirstPage = footer1;
            FooterNextPage = footer2;
            var pdfContents = GeneratePDF();
            return System.Convert.ToBase64String(pdfContents);
        }
        public byte[] GenerateDocumentDirectBytes(string HTML, string header1, string header2, string footer1, string footer2)
        {
            CompleteHTML = HTML;
            HeaderFirstPage = header1;
            HeaderNextPage = header2;
            FooterFirstPage = footer1;
            FooterNextPage = footer2;
            return GeneratePDF();
        }

        /// <summary>
        /// Falls back to the FileName property when no name is given. It saves what the viewer
        /// currently holds, not fresh output, and returns false when no name is known or no
        /// document is open.
        /// </summary>
        public bool SaveDocument(string fileName = "")
        {
            bool returnValue = false;
            fileName = string.IsNullOrEmpty(fileName) ? FileName : fileName;
            if (!string.IsNullOrEmpty(fileName))                                                             //  Filename is optioneel. Als deze niet bekend is dan word er niet opgeslagen.
            {
                if (pdfViewer1.IsDocumentOpened)
                {                                                                                             //  Opgegeven PDF moet geopend zijn in viewer.
                    var stream = new MemoryStream();
                    pdfViewer1.SaveDocument(stream);                                                         //  In memory PDF in stream zetten.

                    return SaveDocumentFromBytes(stream.ToArray(), fileName);

                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns false for an empty name or a failed plain write. Errors from the zip branch are
        /// not caught and reach the caller.
        /// </summary>
        private bool SaveDocumentFromBytes(byte[] pdfContents, string fileName = "") {
            bool returnValue = false;
            // With OverWrite false, "report.pdf" becomes "report (1).pdf" when the original
            // already exists.
            fileName = OverWrite ? fileName : GetNextFileName(fileName);
            if (!string.IsNullOrEmpty(fileName))
            {
                // A bare file name has no directory part. Creation is skipped and the file goes to
                // the current directory.
                var directory = Path.GetDirectoryName(fileName);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));                                 // directory aanmaken als niet bestaat.
                }

                if (string.IsNullOrEmpty(directory) ||
                    (Directory.Exists(Path.GetDirectoryName(fileName))))
                {                                                                                               // Als de directory niet bestaat dan wordt het bestand niet opgeslagen. (directory name mag leeg zijn.)

                    // The extension check ignores case, so ".2WK" also produces a zip.
                    if (Path.GetExtension(fileName).ToLower() == ".2wk")
                    {                                                                                           //  Bij .2wk PDF opslaan in zipfile.
                        using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                        {
                            if (!string.IsNullOrEmpty(ZipPassword))
                            {                                                                                   // Indien nodig zip encrypten.
                                zip.Encryption = Ionic.Zip.EncryptionAlgorithm.WinZipAes256;
                                zip.Password = ZipPassword;
                            }
                            // The entry keeps the target's base name, so "out.2wk" holds
                            // "out.pdf".
                            zip.AddEntry(Path.GetFileNameWithoutExtension(fileName) + ".pdf", pdfContents);
                            zip.Save(OverWrite ? fileName : GetNextFileName(fileName));
                        }
                        returnValue = true;
                    }
                    else
                    {                                                                                           //  PDF opslaan in bestand.
                        try
                        {
                            // Any write exception is swallowed and only turns into a false return.
                            System.IO.File.WriteAllBytes(fileName, pdfContents);
                            returnValue = true;

                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            if (returnValue)
            {
                // Stored so later SaveDocument calls without a name reuse the last written file.
                FileName = fileName;
            }
            return returnValue;
        }

        /// <summary>
        /// Values are handed to the converter unchanged; the parameter names say centimetres, but
        /// no conversion happens here.
        /// </summary>
        public void SetMargins(float TopCm, float BottomCm, float LeftCm, float RightCm)
        {
            pageMargins = new PageMargins() { Top = TopCm, Bottom = BottomCm, Left = LeftCm, Right = RightCm };
        }

        public string CompleteHTML { get; set; }
        public string HTML { get; set; }
        public string CSS { get; set; }
        /// <summary>
        /// Order is Top, Bottom, Left, Right. Missing trailing values become 0, and entries past
        /// the fourth are ignored. For example, {1, 2} sets Top 1, Bottom 2, Left 0, Right 0.
        /// </summary>
        public float[] DocMargins 
        {
            get => new float[] {pageMargins.Top.GetValueOrDefault(), pageMargins.Bottom.GetValueOrDefault(),
                                pageMargins.Left.GetValueOrDefault(), pageMargins.Right.GetValueOrDefault() };
            set 
            { 
                switch(value.Length)
                {
                    case 0: SetMargins(0.0F, 0.0F, 0.0F, 0.0F); break;
                    case 1: SetMargins(value[0], 0.0F, 0.0F, 0.0F); break;
                    case 2: SetMargins(value[0], value[1], 0.0F, 0.0F); break;
                    case 3: SetMargins(value[0], value[1], value[2], 0.0F); break;
                    default: SetMargins(value[0], value[1], value[2], value[3]); break;
                }
            }
        }
        public string FileName { get; set; }
        public string ZipPassword { get; set; }
        public string PdfToolPath { get; set; }

        /// <summary>
        /// Both empty gives no header (null). Equal values are used as-is without the wrapper.
        /// Otherwise both go into HeaderFooterHTML, so one empty side gives a blank header on those
        /// pages. Token replacement runs in every case.
        /// </summary>
        private void SetHeader(HtmlToPdfConverter pdfConverter) {
            string headerHtml;
            if (string.IsNullOrEmpty(HeaderFirstPage) && string.IsNullOrEmpty(HeaderNextPage))
            {   // Beide headers niet ingevuld
                headerHtml = string.Empty;
            }
            else if (HeaderFirstPage == HeaderNextPage)
            {   // Headers zijn hetzelfde.
                headerHtml = HeaderFirstPage;
            }
            else 
            {  // Headers zijn anders
                // Haal html op met css en scripts.
                headerHtml = HeaderFooterHTML;
                // Vervang de placeholders in de html met de gegeven html voor header 1 en header 2
                headerHtml = headerHtml.Replace("{headerfooterHTML1}", HeaderFirstPage).Replace("{headerfooterHTML2}", HeaderNextPage);
            }
            // Vervang alle defaults, zowel bij de HTML met css als de HTML die los is opgegeven.
            foreach (var item in replaceWords)
            {
                headerHtml = headerHtml.Replace(item.Key, item.Value);
            }
            pdfConverter.PageHeaderHtml = String.IsNullOrEmpty(headerHtml) ? null : headerHtml;
        }

        /// <summary>
        /// Same three cases as SetHeader, applied to the footer values and PageFooterHtml.
        /// </summary>
        private void SetFooter(HtmlToPdfConverter pdfConverter)
        {
            string footerHtml;
            if (string.IsNullOrEmpty(FooterFirstPage) && string.IsNullOrEmpty(FooterNextPage))
            {   // Beide footers niet ingevuld
                footerHtml = string.Empty;
            }
            else if (FooterFirstPage == FooterNextPage)
            {   // Footers zijn hetzelfde.
                footerHtml = FooterFirstPage;
            }
            else
            {  // Footers zijn anders
               // Haal html op met css en scripts.
                footerHtml = HeaderFooterHTML;
                // Vervang de placeholders in de html met de gegeven html voor footer 1 en footer 2
                footerHtml = footerHtml.Replace("{headerfooterHTML1}", FooterFirstPage).Replace("{headerfooterHTML2}", FooterNextPage);
            }
            // Vervang alle defaults, zowel bij de HTML met css als de HTML die los is opgegeven.
            foreach (var item in replaceWords)
            {
                footerHtml = footerHtml.Replace(item.Key, item.Value);
            }
            pdfConverter.PageFooterHtml = String.IsNullOrEmpty(footerHtml) ? null : footerHtml;
        }

        /// <summary>
        /// Repeats until the name does not exist. The first step adds " (1)". Later steps strip the
        /// "(n)" suffix by its length and append "(n+1)". Example: "a (1).pdf" minus "(1)" gives "a
        /// ", then "a (2).pdf". Because the digit count is measured, going from 9 to 10 also works.
        /// </summary>
        private string GetNextFileName(string fileName) {
            var extension = Path.GetExtension(fileName);
            int sequence = 0;
            while (File.Exists(fileName))
            {
                // The extension is cut off each pass so the number goes before it.
                var baseName = fileName.Substring(0, fileName.Length - extension.Length);
                if (sequence == 0) { 
                    fileName = string.Format("{0} ({1}){2}", baseName, ++sequence, extension);
                }
                else
                {
                    baseName = baseName.Substring(0, baseName.Length - string.Format("({0})", sequence).Length);
                    fileName = string.Format("{0}({1}){2}", baseName, ++sequence, extension);
                }

            }

            return fileName;
        }


        /// <summary>
        /// Clearing the item links leaves an empty menu rather than cancelling the event.
        /// </summary>
        private void PdfViewer1_PopupMenuShowing(object sender, PdfPopupMenuShowingEventArgs e)
        {
            if (!ContextMenuVisible)
            {
                e.ItemLinks.Clear();
            }

        }

        private byte[] GeneratePDF()
        {
            // Portrait A4 gives width 210 and height 297, landscape A4 gives 297 by 210, and
            // portrait A3 gives 297 by 420, in A4's millimetre units.
            int iA4Height = A3 ? 297 : 210;
            int iA4Width = A3 ? 420 : 297;

            // The wkhtmltopdf flag lets the HTML load local files such as images or style sheets
            // from disk.
            var pdfConverter = new HtmlToPdfConverter
            {
                PageWidth = LandScape ? iA4Width : iA4Height,
                PageHeight = LandScape ? iA4Height : iA4Width,
                PdfToolPath = PdfToolPath,
                Margins = pageMargins,
                CustomWkHtmlArgs = "--enable-local-file-access"
            };

            // Both must run before GeneratePdf, since the converter reads PageHeaderHtml and
            // PageFooterHtml during generation.
            SetHeader(pdfConverter);
            SetFooter(pdfConverter);

            // All properties are read at this point, so they must be set before generating. Without
            // CompleteHTML the page is made from HTML, with CSS as its style sheet.
            return pdfConverter.GeneratePdf(string.IsNullOrEmpty(CompleteHTML) ? $"<html><head><meta charset=\"UTF-8\"><style>{CSS}</style></head><body>{HTML}</body></html>" : CompleteHTML);
        }
    }
}
