/*
 * Tests the picture editor by driving its protected mouse and key handlers through reflection and
 * reading its private element list. Each test works on a fresh Host and a 200×100 white bitmap
 * written to disk. Tools are picked by sending "action=picturemenu&drawtool=N" requests to the
 * viewer. Results are checked in three ways: through element bounds and hit tests, through the
 * request string the host receives, and through pixels of the file after it is saved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Velravex.Presentation.Controls;
using Velravex.Presentation.Controls.PictureEditorElements;
using Xunit;

namespace AccessPDFViewer.Tests
{
    public class PictureTests : IDisposable
    {
        private readonly Host host = new Host();
        public void Dispose() => host.Dispose();

        private PictureEditor Editor => host.Part<PictureEditor>("pictureEdit1");

        /// <summary>
        /// Calls the protected Control handler named by handler, such as OnMouseDown, with a single
        /// click at (x, y) and a wheel delta of 0, so no real input or window focus is needed.
        /// </summary>
        private static void Mouse(Control control, string handler, MouseButtons button, int x, int y)
        {
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
        }

        /// <summary>
        /// Sends a press at the start point and a release at the end point with no move in between,
        /// so the editor must take the shape's extent from these two events alone.
        /// </summary>
        private void Drag(int x1, int y1, int x2, int y2)
        {
            Mouse(Editor, "OnMouseDown", MouseButtons.Left, x1, y1);
            Mouse(Editor, "OnMouseUp", MouseButtons.Left, x2, y2);
        }

        /// <summary>
        /// Reads the editor's private "elements" field, so the assertions see the exact list that
        /// drawing, deleting and undo change.
        /// </summary>
        private List<DrawableElement> Elements => (List<DrawableElement>)typeof(PictureEditor).GetField("elements", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Editor);

        private string Picture(string name)
        {
            string file = host.PathOf(name);
            // The picture is filled white so that any non-white pixel found later must come from a
            // drawn element.
            using (var bmp = new Bitmap(200, 100)) { using (var g = Graphics.FromImage(bmp)) g.Clear(Color.White); bmp.Save(file); }
            return file;
        }

        [Fact]
        public void PictureMenu_GoesToTheHost_AndTheArrowDrawnIsSavedWhenLeaving()
        {
            var requests = new List<string>();
            host.Viewer.OnRequestAction += (k, v) => requests.Add(k + " " + v);
            string png = Picture("foto.png");
            host.Viewer.AddFileToList("Foto", "f", png, "", 0, "file", 0, false, "", "readonly=false");
            Assert.True(Editor.Visible);

            // A right click must not draw anything; it must raise exactly one request to the host
            // that lists the six menu entries and echoes the click point (40, 12).
            Mouse(Editor, "OnMouseDown", MouseButtons.Right, 40, 12);
            Assert.Equal("f action=picturemenu&item1=Pijl,1&item2=Text,2&item3=Rechthoek,3&item4=Elipse,4&item5=Blur,8&item6=Kopieer,6&aantal=6&x=40&y=12", requests.Single());

            host.Viewer.DoeRequestAction("f", "action=picturemenu&drawtool=1&x=40&y=12");
            // The horizontal line runs from x=20 to x=180 at y=50, so its midpoint (100, 50) is
            // the pixel checked after saving.
            Drag(20, 50, 180, 50);
            // Opening another file moves the editor away from "f"; the drawing is expected to
            // reach the file on disk at that moment, without an explicit Save call.
            host.Viewer.AddFileToList("Ander", "a", Picture("ander.png"), "");

            // The file's bytes are loaded into memory first, so the Bitmap does not hold the file
            // on disk open.
            using (var saved = new Bitmap(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(png))))
                Assert.Equal(Color.Red.ToArgb(), saved.GetPixel(100, 50).ToArgb());
        }

        [Fact]
        public void Shapes_SelectMoveDeleteUndo_AndSave()
        {
            string png = Picture("vormen.png");
            host.Viewer.AddFileToList("Vormen", "v", png, "", 0, "file", 0, false, "", "readonly=false");
            void Tool(DrawTool tool, int x = 0, int y = 0) => host.Viewer.DoeRequestAction("v", $"action=picturemenu&drawtool={(int)tool}&x={x}&y={y}");

            Tool(DrawTool.Rectangle);
            // The drag goes from bottom right to top left; the expected bounds (10, 10, 50, 50)
            // show that the corners are normalised into a rectangle with a positive size.
            Drag(60, 60, 10, 10);
            Tool(DrawTool.Blur);
            Drag(120, 10, 160, 40);
            Assert.Equal(new Rectangle(10, 10, 50, 50), ((ShapeElement)Elements[0]).Bounds);

            Tool(DrawTool.Select);
            // (130, 20) lies inside the blur area (120..160, 10..40). The move to (140, 60) shifts
            // it by (10, 40), so its location becomes (130, 50).
            Mouse(Editor, "OnMouseDown", MouseButtons.Left, 130, 20);
            Mouse(Editor, "OnMouseMove", MouseButtons.Left, 140, 60);
            Mouse(Editor, "OnMouseUp", MouseButtons.Left, 140, 60);
            Assert.Equal(new Point(130, 50), ((BlurElement)Elements[1]).Bounds.Location);

            // (20, 20) hits the rectangle, so only the blur is left; Undo then brings the
            // rectangle back.
            Tool(DrawTool.Delete, 20, 20);
            Assert.Single(Elements);
            Editor.Undo();
            Assert.Equal(2, Elements.Count);

            Assert.True(host.Viewer.Save());
            using (var saved = new Bitmap(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(png))))
                Assert.Equal(Color.Black.ToArgb(), saved.GetPixel(150, 70).ToArgb());
            // Undo still works after Save. With the delete already undone, this step reverts the
            // move and puts the blur back at (120, 10).
            Editor.Undo();
            Assert.Equal(new Point(120, 10), ((BlurElement)Elements[1]).Bounds.Location);
        }

        [Fact]
        public void TextAndCopy()
        {
            host.Viewer.AddFileToList("Foto", "f", Picture("tekst.png"), "", 0, "file", 0, false, "", "readonly=false");
            // Tool 2 at (30, 30) opens a TextBox child on the editor; pressing Return in it turns
            // its text into a TextElement.
            host.Viewer.DoeRequestAction("f", "action=picturemenu&drawtool=2&x=30&y=30");
            var box = Editor.Controls.OfType<TextBox>().Single();
            // The TextBox is looked up again on every key press, because a new box is created for
            // each text that is placed.
            void Key(Keys key) => typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Editor.Controls.OfType<TextBox>().Single(), new object[] { new KeyEventArgs(key) });
            box.Text = "Let op";
            Key(Keys.Return);
            var text = (TextElement)Elements.Single();
            Assert.Equal("Let op", text.Text);
            Assert.True(text.HitTest(new Point(32, 32)));
            Assert.False(text.HitTest(new Point(5, 5)));

            // Tool 7 is used on a point of the first text and then cancelled with Escape; the
            // later check that its location is still (30, 30) shows that nothing moved.
            host.Viewer.DoeRequestAction("f", "action=picturemenu&drawtool=7&x=32&y=32");
            Key(Keys.Escape);
            host.Viewer.DoeRequestAction("f", "action=picturemenu&drawtool=2&x=100&y=60");
            Editor.Controls.OfType<TextBox>().Single().Text = "Tweede";
            Key(Keys.Return);
            Assert.Equal(new[] { "Let op", "Tweede" }, Elements.Cast<TextElement>().Select(t => t.Text));
            Assert.Equal(new Point(30, 30), text.Location);

            // Tool 6 is expected to put the picture on the clipboard as an image.
            host.Viewer.DoeRequestAction("f", "action=picturemenu&drawtool=6&x=0&y=0");
            Assert.True(Clipboard.ContainsImage());
        }

        [Fact]
        public void HitTests()
        {
            var arrow = new ArrowElement { Start = new Point(0, 0), End = new Point(100, 0) };
            // A point 2 px from the line still counts as a hit, while a point 20 px away does not.
            Assert.True(arrow.HitTest(new Point(50, 2)));
            Assert.False(arrow.HitTest(new Point(50, 20)));
            // SetPosition moves the start point and shifts the end point by the same offset: (100,
            // 0) plus (10, 10) gives (110, 10).
            arrow.SetPosition(new Point(10, 10));
            Assert.Equal(new Point(110, 10), arrow.End);
            var shape = new ShapeElement { Bounds = new Rectangle(0, 0, 10, 10), Type = ShapeType.Ellipse };
            Assert.True(shape.HitTest(new Point(9, 9)));
            // (10, 10) lies on the right and bottom edge of the 10×10 bounds and counts as
            // outside.
            Assert.False(shape.HitTest(new Point(10, 10)));
        }
    }
}
