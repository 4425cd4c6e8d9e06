// Stand-in for DevExpress.XtraRichEdit.API.Native (see README.md): a rich-text document held by a
// WinForms RichTextBox. Positions are character offsets in its text and follow the edits made
// through this API; an inline picture takes one position (U+FFFC). Mono's RichTextBox drops
// pictures, so the document keeps them itself and writes them back into everything it saves.
// It has no shapes or tables: Shapes and Tables are always empty, so a template's text boxes are
// not filled and its first table's header row is not set to repeat.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Internal;
using DevExpress.XtraRichEdit;

namespace DevExpress.XtraRichEdit.API.Native
{
    /// <summary>
    /// Imitates the DevExpress rich-text API over a RichTextBox. SubDocument routes every text
    /// change through Edit, which keeps the picture list and each tracked DocumentPosition in step.
    /// DocumentIO turns the box's RTF, with page setup and pictures added, into the other formats.
    /// </summary>
    public class DocumentPosition
    {
        internal int Offset;
        internal DocumentPosition(int offset) { Offset = offset; }
        public int ToInt() => Offset;
        public override string ToString() => Offset.ToString();
    }

    public class DocumentRange
    {
        internal DocumentRange(DocumentPosition start, DocumentPosition end) { Start = start; End = end; }
        public DocumentPosition Start { get; }
        public DocumentPosition End { get; }
        public int Length => End.Offset - Start.Offset;
    }

    public class DocumentImage
    {
        internal DocumentImage(Image image) { Image = image; }
        public Image Image { get; }
        /// <summary>In document units (1/300 inch).</summary>
        public SizeF Size => new SizeF(Image.Width * 300f / Dpi(Image.HorizontalResolution), Image.Height * 300f / Dpi(Image.VerticalResolution));
        internal static float Dpi(float resolution) => resolution > 1 ? resolution : 96f;
    }

    public class DocumentImageCollection
    {
        private readonly SubDocument document;
        internal DocumentImageCollection(SubDocument document) { this.document = document; }
        public DocumentImage Append(Image image) => Insert(document.Range.End, image);
        public DocumentImage Insert(DocumentPosition position, Image image) => document.InsertImage(position.Offset, image);
    }

    public class RangePermission
    {
        public RangePermission(DocumentRange range) { Range = range; }
        public DocumentRange Range { get; }
        public string Group { get; set; }
        public string UserName { get; set; }
    }

    public class RangePermissionCollection : List<RangePermission>
    {
    }

    public class TableRow
    {
        public bool RepeatAsHeaderRow { get; set; }
        public bool BreakAcrossPages { get; set; }
    }

    public class Table
    {
        public List<TableRow> Rows { get; } = new List<TableRow>();
        /// <summary>
        /// These do nothing in this stub, and no table is ever created here.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
    }

    public class TextBox
    {
        public SubDocument Document { get; set; }
    }

    public class ShapeFormat
    {
        public TextBox TextBox { get; set; }
    }

    public class Shape
    {
        public ShapeFormat ShapeFormat { get; set; }
    }

    /// <summary>Units are 1/300 inch.</summary>
    public class Margins
    {
        public float Left { get; set; } = 300;
        public float Right { get; set; } = 300;
        public float Top { get; set; } = 300;
        public float Bottom { get; set; } = 300;
    }

    public class SectionPage
    {
        private System.Drawing.Printing.PaperKind paperKind = System.Drawing.Printing.PaperKind.A4;
        public float Width { get; set; } = 2480;
        public float Height { get; set; } = 3508;
        public bool Landscape { get; set; }
        public System.Drawing.Printing.PaperKind PaperKind
        {
            get => paperKind;
            set
            {
                paperKind = value;
                // Only A3 and A4 resize the page. Any other paper kind keeps the previous Width
                // and Height, whereas DevExpress sizes the page for each kind.
                if (value == System.Drawing.Printing.PaperKind.A3) { Width = 3508; Height = 4961; }
                else if (value == System.Drawing.Printing.PaperKind.A4) { Width = 2480; Height = 3508; }
            }
        }
    }

    public class Section
    {
        public SectionPage Page { get; } = new SectionPage();
        public Margins Margins { get; } = new Margins();
    }

    public class SubDocument
    {
        internal readonly RichTextBox Box;
        internal readonly List<Image> Pictures = new List<Image>();
        private readonly List<WeakReference<DocumentPosition>> positions = new List<WeakReference<DocumentPosition>>();
        internal const char PictureMark = '\uFFFC';

        internal SubDocument(RichTextBox box)
        {
            Box = box;
            Images = new DocumentImageCollection(this);
        }

        public DocumentImageCollection Images { get; }
        public DocumentRange Range => CreateRange(0, Box.TextLength);
        public List<Shape> Shapes { get; } = new List<Shape>();
        public List<Table> Tables { get; } = new List<Table>();
        /// <summary>
        /// These permissions change nothing while editing in this stub. They only take effect in
        /// the protected docx that DocumentIO writes, while DevExpress also applies them in the
        /// control once the document is protected.
        /// </summary>
        internal RangePermissionCollection Permissions { get; private set; } = new RangePermissionCollection();

        public DocumentRange CreateRange(int start, int length) => new DocumentRange(Position(start), Position(start + length));

        internal DocumentPosition Position(int offset)
        {
            var position = new DocumentPosition(offset);
            positions.Add(new WeakReference<DocumentPosition>(position));
            return position;
        }

        /// <summary>
        /// Empty in this stub, unlike DevExpress, which holds back layout between the two calls.
        /// Here each change reaches the RichTextBox at once.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }

        public string GetText(DocumentRange range) => Box.Text.Substring(range.Start.Offset, range.Length).Replace(PictureMark.ToString(), "");

        public DocumentRange[] FindAll(Regex regex, DocumentRange range)
        {
            string text = Box.Text.Substring(range.Start.Offset, range.Length);
            return regex.Matches(text).Cast<Match>().Select(m => CreateRange(range.Start.Offset + m.Index, m.Length)).ToArray();
        }

        public void Replace(DocumentRange range, string text) => Edit(range.Start.Offset, range.Length, () => Box.SelectedText = text);

        public void Delete(DocumentRange range) => Replace(range, string.Empty);

        /// <summary>Plain text is inserted as it is; HTML with markup goes through LibreOffice into RTF.</summary>
        public DocumentRange InsertHtmlText(DocumentPosition position, string html)
        {
            int start = position.Offset, before = Box.TextLength;
            if (!html.Contains("<"))
                Edit(start, 0, () => Box.SelectedText = WebUtility.HtmlDecode(html));
            else
            {
                string rtf = Encoding.GetEncoding(1252).GetString(Tools.Convert(Encoding.UTF8.GetBytes(html), "html", "rtf", null, "HTML (StarWriter)"));
                Edit(start, 0, () => Box.SelectedRtf = rtf);
            }
            return CreateRange(start, Box.TextLength - before);
        }

        internal DocumentImage InsertImage(int offset, Image image)
        {
            int index = Box.Text.Substring(0, offset).Count(c => c == PictureMark);
            Edit(offset, 0, () => Box.SelectedText = PictureMark.ToString());
            Pictures.Insert(index, image);
            return new DocumentImage(image);
        }

        /// <summary>Replaces a stretch of text, dropping the pictures in it and moving the positions after it.</summary>
        private void Edit(int start, int removed, Action change)
        {
            int firstPicture = Box.Text.Substring(0, start).Count(c => c == PictureMark);
            int removedPictures = Box.Text.Substring(start, removed).Count(c => c == PictureMark);
            Pictures.RemoveRange(firstPicture, removedPictures);
            int before = Box.TextLength;
            bool readOnly = Box.ReadOnly;
            Box.ReadOnly = false;
            Box.Select(start, removed);
            change();
            Box.ReadOnly = readOnly;
            int delta = Box.TextLength - before;
            positions.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var weak in positions)
            {
                if (!weak.TryGetTarget(out var p)) continue;
                if (p.Offset >= start + removed && (removed > 0 || p.Offset > start)) p.Offset += delta;
                else if (p.Offset > start) p.Offset = start;
            }
        }

        public RangePermissionCollection BeginUpdateRangePermissions()
        {
            var copy = new RangePermissionCollection();
            copy.AddRange(Permissions);
            return copy;
        }

        public void EndUpdateRangePermissions(RangePermissionCollection permissions) => Permissions = permissions;

        internal void Clear()
        {
            Box.Clear();
            Pictures.Clear();
            Permissions = new RangePermissionCollection();
        }
    }

    public class Document : SubDocument
    {
        internal Document(RichTextBox box) : base(box) { }

        /// <summary>
        /// There is always exactly one section here, and ToRtf applies its page and margins to the
        /// whole document. DevExpress instead keeps one section per section break in the content.
        /// </summary>
        public List<Section> Sections { get; } = new List<Section> { new Section() };
        public DocumentRange Selection => CreateRange(Box.SelectionStart, Box.SelectionLength);
        internal string ProtectionPassword { get; private set; }

        /// <summary>
        /// Only stores the password, and the control stays editable. The password has an effect
        /// only when exporting to OpenXml, where it makes DocumentIO write a read-only docx with
        /// the permitted ranges.
        /// </summary>
        public void Protect(string password) => ProtectionPassword = password;

        public string HtmlText
        {
            get => Encoding.UTF8.GetString(DocumentIO.Export(this, DocumentFormat.Html));
            set
            {
                Clear();
                DocumentIO.Load(this, Encoding.UTF8.GetBytes(value ?? string.Empty), DocumentFormat.Html);
            }
        }
    }

    /// <summary>Reading and writing the document: RTF and plain text here, the rest through LibreOffice.</summary>
    internal static class DocumentIO
    {
        private static readonly Encoding Rtf = Encoding.GetEncoding(1252);

        public static DocumentFormat FromExtension(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".rtf": return DocumentFormat.Rtf;
                case ".doc": return DocumentFormat.Doc;
                case ".docx": case ".dotx": return DocumentFormat.OpenXml;
                case ".odt": case ".ott": return DocumentFormat.OpenDocument;
                case ".htm": case ".html": return DocumentFormat.Html;
                default: return DocumentFormat.PlainText;
            }
        }

        public static DocumentFormat FromContent(byte[] data)
        {
            string head = Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 2000));
            if (head.StartsWith("{\\rtf")) return DocumentFormat.Rtf;
            if (head.StartsWith("PK")) return Encoding.ASCII.GetString(data).Contains("word/") ? DocumentFormat.OpenXml : DocumentFormat.OpenDocument;
            if (data.Length > 1 && data[0] == 0xD0 && data[1] == 0xCF) return DocumentFormat.Doc;
            if (head.TrimStart().StartsWith("<")) return DocumentFormat.Html;
            return DocumentFormat.PlainText;
        }

        private static string Extension(DocumentFormat format)
        {
            switch (format)
            {
                case DocumentFormat.Doc: return "doc";
                case DocumentFormat.OpenXml: return "docx";
                case DocumentFormat.OpenDocument: return "odt";
                case DocumentFormat.Html: return "html";
                case DocumentFormat.Rtf: return "rtf";
                default: return "txt";
            }
        }

        public static void Load(Document document, byte[] data, DocumentFormat format)
        {
            document.Clear();
            if (format == DocumentFormat.PlainText)
                document.Box.Text = Encoding.Default.GetString(data);
            else if (format == DocumentFormat.Rtf)
                document.Box.Rtf = Rtf.GetString(data);
            else
                document.Box.Rtf = Rtf.GetString(Tools.Convert(data, Extension(format), "rtf", null, format == DocumentFormat.Html ? "HTML (StarWriter)" : null));
        }

        public static byte[] Export(Document document, DocumentFormat format)
        {
            if (format == DocumentFormat.PlainText)
                return Encoding.Default.GetBytes(document.Box.Text.Replace(SubDocument.PictureMark.ToString(), ""));
            if (format == DocumentFormat.OpenXml && document.ProtectionPassword != null)
                return ProtectedDocx(document);
            byte[] rtf = Rtf.GetBytes(ToRtf(document));
            switch (format)
            {
                case DocumentFormat.Rtf: return rtf;
                case DocumentFormat.Html: return Tools.Convert(rtf, "rtf", "html", "XHTML Writer File:UTF8");
                case DocumentFormat.Doc: return Tools.Convert(rtf, "rtf", "doc", "MS Word 97");
                case DocumentFormat.OpenXml: return Tools.Convert(rtf, "rtf", "docx", "MS Word 2007 XML");
                case DocumentFormat.OpenDocument: return Tools.Convert(rtf, "rtf", "odt", "writer8");
                default: return Tools.Convert(rtf, "rtf", "pdf", "writer_pdf_Export");
            }
        }

        /// <summary>The text as RTF with the section's page setup, and the pictures put back in place.</summary>
        private static string ToRtf(Document document)
        {
            string rtf = document.Box.Rtf;
            var section = document.Sections[0];
            float width = section.Page.Width, height = section.Page.Height;
            if (section.Page.Landscape && width < height) { float w = width; width = height; height = w; }
            string setup = $"\\paperw{Twips(width)}\\paperh{Twips(height)}\\margl{Twips(section.Margins.Left)}\\margr{Twips(section.Margins.Right)}" +
                           $"\\margt{Twips(section.Margins.Top)}\\margb{Twips(section.Margins.Bottom)}{(section.Page.Landscape ? "\\landscape" : "")} ";
            int at = rtf.IndexOf("\\pard", StringComparison.Ordinal);
            rtf = at >= 0 ? rtf.Insert(at, setup) : rtf.Insert(rtf.LastIndexOf('}'), setup);
            int index = 0;
            return Regex.Replace(rtf, @"\\'FFFC|\\u-4\??|\\u65532\??", m => index < document.Pictures.Count ? Picture(document.Pictures[index++]) : "");
        }

        private static int Twips(float units) => (int)(units * 4.8f);

        private static string Picture(Image image)
        {
            byte[] png;
            using (var ms = new MemoryStream())
            {
                new Bitmap(image).Save(ms, ImageFormat.Png);
                png = ms.ToArray();
            }
            int goalWidth = (int)(image.Width * 1440f / DocumentImage.Dpi(image.HorizontalResolution));
            int goalHeight = (int)(image.Height * 1440f / DocumentImage.Dpi(image.VerticalResolution));
            return $"{{\\pict\\pngblip\\picw{image.Width}\\pich{image.Height}\\picwgoal{goalWidth}\\pichgoal{goalHeight} {BitConverter.ToString(png).Replace("-", "")}}}";
        }

        /// <summary>
        /// A docx that is read-only but for the permitted ranges: marks put into the text at the
        /// ranges' ends become w:permStart / w:permEnd in the written document.
        /// </summary>
        private static byte[] ProtectedDocx(Document document)
        {
            var permissions = document.Permissions.Where(p => p.Range.Length > 0).ToList();
            var marks = permissions.SelectMany((p, i) => new[] { (At: p.Range.Start.Offset, Text: $"PERMSTART{i}X", Order: 0), (At: p.Range.End.Offset, Text: $"PERMEND{i}X", Order: 1) })
                                   .OrderByDescending(m => m.At).ThenBy(m => m.Order).ToList();
            var box = document.Box;
            bool readOnly = box.ReadOnly;
            box.ReadOnly = false;
            foreach (var mark in marks) { box.Select(mark.At, 0); box.SelectedText = mark.Text; }
            byte[] rtf = Rtf.GetBytes(ToRtf(document));
            foreach (var mark in marks) { box.Select(box.Text.IndexOf(mark.Text, StringComparison.Ordinal), mark.Text.Length); box.SelectedText = ""; }
            box.ReadOnly = readOnly;

            var docx = new MemoryStream();
            byte[] converted = Tools.Convert(rtf, "rtf", "docx", "MS Word 2007 XML");
            docx.Write(converted, 0, converted.Length);
            using (var zip = new ZipArchive(docx, ZipArchiveMode.Update, true))
            {
                Rewrite(zip, "word/document.xml", xml => Regex.Replace(xml, @"<w:r>((?:(?!</w:r>).)*?)<w:t(?: [^>]*)?>([^<]*PERM(?:START|END)\d+X[^<]*)</w:t></w:r>", run =>
                    string.Concat(Regex.Split(run.Groups[2].Value, @"(PERM(?:START|END)\d+X)").Where(part => part.Length > 0).Select(part =>
                    {
                        var mark = Regex.Match(part, @"^PERM(START|END)(\d+)X$");
                        if (!mark.Success) return $"<w:r>{run.Groups[1].Value}<w:t xml:space=\"preserve\">{part}</w:t></w:r>";
                        int id = int.Parse(mark.Groups[2].Value);
                        return mark.Groups[1].Value == "START" ? $"<w:permStart w:id=\"{id}\" w:edGrp=\"{permissions[id].Group}\"/>" : $"<w:permEnd w:id=\"{id}\"/>";
                    }))));
                Rewrite(zip, "word/settings.xml", xml =>
                {
                    const string protection = "<w:documentProtection w:edit=\"readOnly\" w:enforcement=\"1\"/>";
                    int at = xml.IndexOf("<w:defaultTabStop", StringComparison.Ordinal);
                    return at >= 0 ? xml.Insert(at, protection) : Regex.Replace(xml, "(<w:settings[^>]*>)", "$1" + protection);
                });
            }
            return docx.ToArray();
        }

        private static void Rewrite(ZipArchive zip, string name, Func<string, string> change)
        {
            var entry = zip.GetEntry(name);
            string xml;
            using (var reader = new StreamReader(entry.Open())) xml = reader.ReadToEnd();
            entry.Delete();
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false))) writer.Write(change(xml));
        }
    }
}
