// Stand-in for DevExpress (see README.md): runs the Debian tools that do the document work here
// (poppler-utils, LibreOffice headless) and prints rendered pages through System.Drawing.Printing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;

namespace DevExpress.Internal
{
    internal static class Tools
    {
        /// <summary>Runs a program to its end and returns what it wrote; a failing run throws with its message.</summary>
        public static string Run(string program, params string[] args)
        {
            var info = new ProcessStartInfo(program, string.Join(" ", args.Select(Quote)))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true
            };
            using (var p = Process.Start(info))
            {
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(program + " failed: " + err.Result);
                return output;
            }
        }

        public static string Quote(string arg) => "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

        public static string TempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dxstub-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Converts a file with LibreOffice headless into the folder of the result and returns the
        /// bytes written; each call has its own user profile, so calls can't collide.
        /// </summary>
        public static byte[] Convert(string inputFile, string targetExtension, string filter = null, string inFilter = null)
        {
            string dir = TempFolder();
            try
            {
                var args = new List<string> { "-env:UserInstallation=file://" + Path.Combine(dir, "profile"), "--headless", "--norestore" };
                if (inFilter != null) args.Add("--infilter=" + inFilter);
                args.AddRange(new[] { "--convert-to", filter == null ? targetExtension : targetExtension + ":" + filter, "--outdir", Path.Combine(dir, "out"), inputFile });
                Run("soffice", args.ToArray());
                string result = Path.Combine(dir, "out", Path.GetFileNameWithoutExtension(inputFile) + "." + targetExtension);
                if (!File.Exists(result))
                    throw new InvalidOperationException("LibreOffice could not convert " + Path.GetFileName(inputFile) + " to " + targetExtension);
                return File.ReadAllBytes(result);
            }
            finally { TryDelete(dir); }
        }

        /// <summary>Converts bytes saved under the given extension.</summary>
        public static byte[] Convert(byte[] input, string inputExtension, string targetExtension, string filter = null, string inFilter = null)
        {
            string dir = TempFolder();
            try
            {
                string file = Path.Combine(dir, "document." + inputExtension);
                File.WriteAllBytes(file, input);
                return Convert(file, targetExtension, filter, inFilter);
            }
            finally { TryDelete(dir); }
        }

        public static string PdfText(byte[] pdf, int firstPage = 0, int lastPage = 0)
        {
            string dir = TempFolder();
            try
            {
                string file = Path.Combine(dir, "document.pdf");
                File.WriteAllBytes(file, pdf);
                var args = new List<string> { "-enc", "UTF-8" };
                if (firstPage > 0) args.AddRange(new[] { "-f", firstPage.ToString(), "-l", lastPage.ToString() });
                args.AddRange(new[] { file, "-" });
                return Run("pdftotext", args.ToArray());
            }
            finally { TryDelete(dir); }
        }

        /// <summary>Renders pages first..last (1-based) with pdftoppm at the given resolution.</summary>
        public static List<Image> Render(byte[] pdf, int dpi, int first, int last)
        {
            string dir = TempFolder();
            try
            {
                string file = Path.Combine(dir, "document.pdf");
                File.WriteAllBytes(file, pdf);
                Run("pdftoppm", "-r", dpi.ToString(), "-f", first.ToString(), "-l", last.ToString(), "-png", file, Path.Combine(dir, "page"));
                return Directory.GetFiles(dir, "page*.png").OrderBy(f => f.Length).ThenBy(f => f, StringComparer.Ordinal)
                    .Select(f => (Image)new Bitmap(new MemoryStream(File.ReadAllBytes(f)))).ToList();
            }
            finally { TryDelete(dir); }
        }

        /// <summary>Prints pages of a PDF with the given settings, each page drawn from its rendered image.</summary>
        public static void Print(byte[] pdf, int pageCount, PrinterSettings settings, PageSettings pageSettings = null)
        {
            int from = 1, to = pageCount;
            if (settings.PrintRange == PrintRange.SomePages)
            {
                from = Math.Max(1, settings.FromPage);
                to = Math.Min(pageCount, settings.ToPage);
            }
            if (from > to) return;
            var pages = Render(pdf, 150, from, to);
            using (var document = new PrintDocument())
            {
                document.PrinterSettings = (PrinterSettings)settings.Clone();
                document.PrinterSettings.PrintRange = PrintRange.AllPages;
                if (pageSettings != null) document.DefaultPageSettings = pageSettings;
                int index = 0;
                document.PrintPage += (s, e) =>
                {
                    Image page = pages[index++];
                    Rectangle area = e.PageBounds;
                    float scale = Math.Min((float)area.Width / page.Width, (float)area.Height / page.Height);
                    e.Graphics.DrawImage(page, 0, 0, page.Width * scale, page.Height * scale);
                    e.HasMorePages = index < pages.Count;
                };
                document.Print();
            }
        }

        /// <summary>Reads a stream from its current position to its end, as a stream is read.</summary>
        public static byte[] ReadAll(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public static void TryDelete(string dir)
        {
            try { Directory.Delete(dir, true); } catch (Exception) { }
        }
    }
}
