// Stand-in for DevExpress.XtraSpreadsheet (see README.md): the first sheet of a workbook in a
// DataGridView. csv is read and written here; xls, xlsx and ods go through LibreOffice headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using DevExpress.Internal;
using DevExpress.Pdf;
using DevExpress.Spreadsheet;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraSpreadsheet.API.Native;

namespace DevExpress.Spreadsheet
{
    public class CellRange
    {
        public int TopRowIndex { get; set; }
        public int LeftColumnIndex { get; set; }
        public int BottomRowIndex { get; set; }
        public int RightColumnIndex { get; set; }
    }
}

namespace DevExpress.XtraSpreadsheet.API.Native
{
    /// <summary>The workbook behind the control.</summary>
    public class SpreadsheetDocument
    {
        private readonly DataGridView grid;
        internal SpreadsheetDocument(DataGridView grid) { this.grid = grid; }

        /// <summary>Writes the cells of the range as an HTML table.</summary>
        public void ExportToHtml(Stream stream, CellRange range)
        {
            // Only the cell text is written, without the formatting that DevExpress exports with
            // it.
            var html = new StringBuilder("<html><body><table>");
            for (int r = range.TopRowIndex; r <= range.BottomRowIndex && r < grid.RowCount; r++)
            {
                html.Append("<tr>");
                for (int c = range.LeftColumnIndex; c <= range.RightColumnIndex && c < grid.ColumnCount; c++)
                    html.Append("<td>").Append(WebUtility.HtmlEncode(grid[c, r].Value?.ToString() ?? "")).Append("</td>");
                html.Append("</tr>");
            }
            html.Append("</table></body></html>");
            byte[] bytes = Encoding.UTF8.GetBytes(html.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace DevExpress.XtraSpreadsheet
{
    public class PopupMenuShowingEventArgs : EventArgs
    {
        public DevExpress.Utils.Menu.DXPopupMenu Menu { get; } = new DevExpress.Utils.Menu.DXPopupMenu();
    }

    public class SpreadsheetControl : UserControl
    {
        private const string CsvOptions = "44,34,76,1";
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };

        public SpreadsheetControl()
        {
            Document = new SpreadsheetDocument(grid);
            Controls.Add(grid);
            grid.CellValueChanged += (s, e) => OnTextChanged(EventArgs.Empty);
        }

        public SpreadsheetDocument Document { get; }
        public event EventHandler DocumentLoaded;

        public bool ReadOnly
        {
            get => grid.ReadOnly;
            set => grid.ReadOnly = value;
        }

        /// <summary>The smallest range holding the selected cells.</summary>
        public CellRange Selection
        {
            get
            {
                var cells = grid.SelectedCells.Cast<DataGridViewCell>().ToList();
                if (cells.Count == 0 && grid.CurrentCell != null) cells.Add(grid.CurrentCell);
                if (cells.Count == 0) return new CellRange { BottomRowIndex = -1, RightColumnIndex = -1 };
                return new CellRange
                {
                    TopRowIndex = cells.Min(c => c.RowIndex), BottomRowIndex = cells.Max(c => c.RowIndex),
                    LeftColumnIndex = cells.Min(c => c.ColumnIndex), RightColumnIndex = cells.Max(c => c.ColumnIndex)
                };
            }
        }

        public void CreateNewDocument()
        {
            grid.Rows.Clear();
            grid.Columns.Clear();
        }

        public void LoadDocument(string fileName) => Open(File.ReadAllBytes(fileName), Path.GetExtension(fileName).TrimStart('.').ToLower());

        public void LoadDocument(byte[] data)
        {
            string head = Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 4));
            string kind = head.StartsWith("PK") ? (Encoding.ASCII.GetString(data).Contains("xl/") ? "xlsx" : "ods")
                        : data.Length > 1 && data[0] == 0xD0 && data[1] == 0xCF ? "xls" : "csv";
            Open(data, kind);
        }

        private void Open(byte[] data, string kind)
        {
            // Cells arrive as plain text through csv, without formulas or formatting, unlike
            // DevExpress, which loads them with the workbook.
            string csv = kind == "csv" ? Encoding.UTF8.GetString(data)
                : Encoding.UTF8.GetString(Tools.Convert(data, kind, "csv", "Text - txt - csv (StarCalc):" + CsvOptions));
            CreateNewDocument();
            var rows = ParseCsv(csv);
            int columns = rows.Count == 0 ? 0 : rows.Max(r => r.Count);
            for (int c = 0; c < columns; c++)
                grid.Columns.Add("C" + c, ColumnName(c));
            foreach (var row in rows)
                grid.Rows.Add(row.Cast<object>().ToArray());
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Saves in the format that the file's extension names.</summary>
        public void SaveDocument(string fileName)
        {
            byte[] csv = Encoding.UTF8.GetBytes(ToCsv());
            string kind = Path.GetExtension(fileName).TrimStart('.').ToLower();
            string filter = kind == "xlsx" ? "Calc MS Excel 2007 XML" : kind == "xls" ? "MS Excel 97" : kind == "ods" ? "calc8" : null;
            File.WriteAllBytes(fileName, filter == null ? csv : Tools.Convert(csv, "csv", kind, filter, "CSV:" + CsvOptions));
        }

        public void ExportToPdf(Stream stream)
        {
            byte[] pdf = ToPdf();
            stream.Write(pdf, 0, pdf.Length);
        }

        private byte[] ToPdf() => Tools.Convert(Encoding.UTF8.GetBytes(ToCsv()), "csv", "pdf", "calc_pdf_Export", "CSV:" + CsvOptions);

        public void ShowPrintDialog()
        {
            using (var dialog = new PrintDialog { UseEXDialog = true })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                byte[] pdf = ToPdf();
                Tools.Print(pdf, PdfDocumentProcessor.Open(pdf).Count, dialog.PrinterSettings);
            }
        }

        /// <summary>A ribbon strip offering the commands this control carries out.</summary>
        public RibbonControl CreateRibbon()
        {
            // Only three commands here, where DevExpress fills the ribbon with its full set of
            // spreadsheet commands.
            var ribbon = new RibbonControl();
            ribbon.AddCommand("InsertRow", "Rij invoegen", () => { if (!grid.ReadOnly && grid.ColumnCount > 0) grid.Rows.Insert(Math.Max(0, grid.CurrentCell?.RowIndex ?? 0), 1); });
            ribbon.AddCommand("DeleteRow", "Rij verwijderen", () => { if (!grid.ReadOnly && grid.CurrentRow != null) grid.Rows.Remove(grid.CurrentRow); });
            ribbon.AddCommand("Copy", "Kopiëren", () => { var content = grid.GetClipboardContent(); if (content != null) Clipboard.SetDataObject(content); });
            return ribbon;
        }

        private static string ColumnName(int index) => index < 26 ? ((char)('A' + index)).ToString() : ColumnName(index / 26 - 1) + (char)('A' + index % 26);

        private string ToCsv()
        {
            var csv = new StringBuilder();
            foreach (DataGridViewRow row in grid.Rows)
                csv.Append(string.Join(",", row.Cells.Cast<DataGridViewCell>().Select(c => Quote(c.Value?.ToString() ?? "")))).Append("\n");
            return csv.ToString();
        }

        private static string Quote(string value) =>
            value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;

        private static List<List<string>> ParseCsv(string csv)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < csv.Length; i++)
            {
                char c = csv[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < csv.Length && csv[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < csv.Length && csv[i + 1] == '\n') i++;
                    row.Add(field.ToString()); field.Clear();
                    rows.Add(row); row = new List<string>();
                }
                else field.Append(c);
            }
            if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }
}
