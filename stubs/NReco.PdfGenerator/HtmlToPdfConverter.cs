// Stand-in for NReco.PdfGenerator (see README.md): runs Debian's wkhtmltopdf, found in PdfToolPath
// when it is set, else on PATH, and returns the PDF's bytes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace NReco.PdfGenerator
{
    /// <summary>Page margins in millimetres.</summary>
    public class PageMargins
    {
        public float? Top { get; set; }
        public float? Bottom { get; set; }
        public float? Left { get; set; }
        public float? Right { get; set; }
    }

    public class HtmlToPdfConverter
    {
        /// <summary>Page size in millimetres.</summary>
        public float PageWidth { get; set; }
        public float PageHeight { get; set; }
        public PageMargins Margins { get; set; } = new PageMargins();
        public string PageHeaderHtml { get; set; }
        public string PageFooterHtml { get; set; }
        public string CustomWkHtmlArgs { get; set; }
        public string PdfToolPath { get; set; }

        public byte[] GeneratePdf(string htmlContent)
        {
            string dir = Path.Combine(Path.GetTempPath(), "wkhtml-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var args = new StringBuilder("-q");
                if (PageWidth > 0) args.Append(" --page-width ").Append(Millimetres(PageWidth));
                if (PageHeight > 0) args.Append(" --page-height ").Append(Millimetres(PageHeight));
                AppendMargin(args, "-T", Margins?.Top);
                AppendMargin(args, "-B", Margins?.Bottom);
                AppendMargin(args, "-L", Margins?.Left);
                AppendMargin(args, "-R", Margins?.Right);
                if (!string.IsNullOrEmpty(PageHeaderHtml)) args.Append(" --header-html ").Append(Quote(WriteFile(dir, "header.html", PageHeaderHtml)));
                if (!string.IsNullOrEmpty(PageFooterHtml)) args.Append(" --footer-html ").Append(Quote(WriteFile(dir, "footer.html", PageFooterHtml)));
                if (!string.IsNullOrEmpty(CustomWkHtmlArgs)) args.Append(' ').Append(CustomWkHtmlArgs);
                string output = Path.Combine(dir, "document.pdf");
                args.Append(' ').Append(Quote(WriteFile(dir, "document.html", htmlContent ?? string.Empty))).Append(' ').Append(Quote(output));

                string tool = string.IsNullOrEmpty(PdfToolPath) ? "wkhtmltopdf" : Path.Combine(PdfToolPath, "wkhtmltopdf");
                var info = new ProcessStartInfo(tool, args.ToString()) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true, CreateNoWindow = true };
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))) info.EnvironmentVariables["QT_QPA_PLATFORM"] = "offscreen";
                using (var process = Process.Start(info))
                {
                    var stdout = process.StandardOutput.ReadToEndAsync();
                    string errors = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (!File.Exists(output) || (process.ExitCode != 0 && process.ExitCode != 1))
                        throw new Exception($"wkhtmltopdf failed ({process.ExitCode}): {errors}");
                }
                return File.ReadAllBytes(output);
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }

        private static void AppendMargin(StringBuilder args, string option, float? value)
        {
            if (value.HasValue) args.Append(' ').Append(option).Append(' ').Append(Millimetres(value.Value));
        }

        private static string Millimetres(float value) => value.ToString(CultureInfo.InvariantCulture) + "mm";

        private static string Quote(string path) => "\"" + path + "\"";

        private static string WriteFile(string dir, string name, string html)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, html, new UTF8Encoding(false));
            return file;
        }
    }
}
