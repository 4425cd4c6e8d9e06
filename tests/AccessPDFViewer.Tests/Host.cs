/*
 * Shared scaffolding for every test class. Host puts the viewer control into a shown form with its
 * own scratch folder and reaches the viewer's private parts by reflection. Samples writes small
 * PDFs and reads results back through pdftotext, pdfinfo and the cups-pdf output folder. Real
 * input goes through xdotool, so the tests need an X display. Parallel runs are off for the
 * assembly because all tests share one display, pointer, clipboard and printer folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using AccessPDFViewer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AccessPDFViewer.Tests
{
    /// <summary>A shown form holding the controls, as the host's form holds them, and a scratch folder.</summary>
    public sealed class Host : IDisposable
    {
        public readonly Form Form = new Form { Width = 900, Height = 600 };
        public readonly AccessUserControl Viewer = new AccessUserControl { Dock = DockStyle.Fill };
        /// <summary>
        /// Each Host gets its own folder under the temp path, named with a GUID in its 32-digit N
        /// form, so tests never share files; Dispose removes it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "apv-" + Guid.NewGuid().ToString("N"));

        public Host()
        {
            Directory.CreateDirectory(Dir);
            Form.Controls.Add(Viewer);
            // Showing the form and pumping messages once creates the window handles and runs
            // layout before a test reads screen positions or draws the list.
            Form.Show();
            Application.DoEvents();
        }

        public string PathOf(string name) => System.IO.Path.Combine(Dir, name);

        /// <summary>The viewer's own part, as the user would reach it on screen.</summary>
        public T Part<T>(string name) => (T)Inner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Inner);

        /// <summary>
        /// The viewer's first child control; the tests cast it to MultiDocViewer. Part reads its
        /// non-public instance fields by name, so a wrong name makes GetField return null and the
        /// call throw NullReferenceException.
        /// </summary>
        public object Inner => Viewer.Controls[0];

        /// <summary>A real X event from xdotool on the tests' display, then the form's messages until it is handled.</summary>
        public static void Xdotool(string args)
        {
            Samples.Run("xdotool", args);
            // Pumps messages for about half a second (25 × 20 ms) so the form receives and handles
            // the X event before the test goes on.
            for (int i = 0; i < 25; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>Clicks a point of the control with a real mouse button: 1 left, 3 right.</summary>
        public static void Click(Control control, System.Drawing.Point at, int button)
        {
            // xdotool moves the pointer in screen coordinates, so the client point is converted
            // first.
            var screen = control.PointToScreen(at);
            Xdotool($"mousemove {screen.X} {screen.Y} click {button}");
        }

        public void Dispose()
        {
            Form.Dispose();
            // Removes the folder with its contents; a failure, such as a file still held open, is
            // ignored so it cannot fail the test.
            try { Directory.Delete(Dir, true); } catch (Exception) { }
        }
    }

    public static class Samples
    {
        /// <summary>Writes a small PDF whose pages hold the given lines of text.</summary>
        public static string Pdf(string path, params string[] pages)
        {
            // Object 1 is the catalog, 2 the page tree and 3 the font. Page i (from 0) becomes
            // object 4 + 2i and its content stream 5 + 2i, so two pages give Kids [4 0 R 6 0 R].
            var objects = new System.Collections.Generic.List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Length + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            foreach (string text in pages)
            {
                // The text goes into a PDF string literal unchanged, so it is expected to hold no
                // parentheses or backslashes.
                string stream = "BT /F1 24 Tf 72 700 Td (" + text + ") Tj ET";
                // Before this add objects.Count is 3 + 2i, so the page becomes object Count + 1
                // and its contents, added next, Count + 2.
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (objects.Count + 2) + " 0 R >>");
                objects.Add("<< /Length " + stream.Length + " >>\nstream\n" + stream + "\nendstream");
            }
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new System.Collections.Generic.List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                // Character positions equal byte offsets only because the whole file is ASCII, and
                // the xref table needs byte offsets.
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // The table has one entry more than there are objects: entry 0 is the free list head,
            // then one 10-digit offset per object in order.
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
            return path;
        }

        /// <summary>The text of a PDF, page by page, as poppler-utils reads it.</summary>
        public static string[] PdfPages(string path)
        {
            // pdftotext ends each page with a form feed, so the split leaves a trailing empty
            // piece that Take(PageCount) drops.
            return Run("pdftotext", "-layout \"" + path + "\" -").Split('\f').Take(PageCount(path)).Select(p => p.Trim()).ToArray();
        }

        /// <summary>
        /// Takes the text after the 6-character "Pages:" prefix of pdfinfo's report.
        /// </summary>
        public static int PageCount(string path) => int.Parse(Run("pdfinfo", "\"" + path + "\"").Split('\n').First(l => l.StartsWith("Pages:")).Substring(6).Trim());

        /// <summary>
        /// With -f and -l pdfinfo prints a "Page N size:" line; the text after its first colon is
        /// returned, e.g. the width by height in points.
        /// </summary>
        public static string PageSize(string path, int page = 1) => Run("pdfinfo", "-f " + page + " -l " + page + " \"" + path + "\"").Split('\n').First(l => l.StartsWith("Page")  && l.Contains("size")).Split(':')[1].Trim();

        public static string Run(string program, string args)
        {
            var info = new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(info))
            {
                // Output is read to the end before waiting, so a child that fills the pipe cannot
                // stall; standard error is not captured.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>Waits for cups-pdf to write count jobs newer than the given time; returns their paths, oldest first.</summary>
        public static string[] PrintedPdfs(DateTime after, int count = 1)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // Polls up to 150 times at 300 ms, about 45 seconds, in the PDF folder of the user's
            // home.
            for (int i = 0; i < 150; i++)
            {
                var files = Directory.Exists(folder) ? new DirectoryInfo(folder).GetFiles("*.pdf").Where(f => f.LastWriteTimeUtc > after).OrderBy(f => f.LastWriteTimeUtc).Select(f => f.FullName).ToArray() : new string[0];
                // A job counts only once pdfinfo reports its pages, so a file still being written
                // is not returned. When more than count files are new, all of them are returned.
                if (files.Length >= count && files.All(f => Run("pdfinfo", "\"" + f + "\"").Contains("Pages:")))
                    return files;
                System.Threading.Thread.Sleep(300);
            }
            throw new TimeoutException("the printed jobs did not arrive at cups-pdf");
        }

        public static string PrintedPdf(DateTime after) => PrintedPdfs(after)[0];
    }
}
