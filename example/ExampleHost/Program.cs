using System;
using System.IO;
using System.Windows.Forms;
using AccessPDFViewer;

namespace ExampleHost
{
    /// <summary>
    /// Plays the part of the MS Access form that hosts the two controls: the files named on the
    /// command line go into the viewer's list, an HTML file is generated into a PDF, and the
    /// events the controls raise are written to the console.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var form = new Form { Text = "AccessPDFViewer", Width = 1100, Height = 700 };
            var viewer = new AccessUserControl { Dock = DockStyle.Fill };
            var generator = new VelraVexDocumentGenerator { Dock = DockStyle.Right, Width = 350 };
            form.Controls.Add(viewer);
            form.Controls.Add(generator);

            viewer.OnFilelistClick += (f, b, s) => Console.WriteLine($"OnFilelistClick {f} {b} {s}");
            viewer.OnFileImageClick += (f, b, s) => Console.WriteLine($"OnFileImageClick {f} {b} {s}");
            viewer.OnPDFPageChange += p => Console.WriteLine($"OnPDFPageChange {p}");
            viewer.OnNewFileCreated += (f, s) => Console.WriteLine($"OnNewFileCreated {f} {s}");
            viewer.OnHTMLCommand += c => Console.WriteLine($"OnHTMLCommand {c}");
            viewer.OnRequestAction += (k, v) => Console.WriteLine($"OnRequestAction {k} {v}");
            generator.OnDocumentGenerated += f => Console.WriteLine($"OnDocumentGenerated {f}");

            form.Shown += (s, e) =>
            {
                foreach (string file in args)
                {
                    string ext = Path.GetExtension(file).ToLower();
                    if (ext == ".html" || ext == ".htm")
                    {
                        generator.CompleteHTML = File.ReadAllText(file);
                        generator.GenerateDocument();
                    }
                    viewer.AddFileToList(Path.GetFileName(file), Path.GetFullPath(file), Path.GetFullPath(file), "");
                }
            };
            Application.Run(form);
        }
    }
}
