/*
 * Lets a user annotate a picture with arrows, rectangles, ellipses, filled boxes and text, and
 * export the result as one bitmap. Mouse down starts an action for the current tool. Mouse move
 * drags an element or repaints a dashed preview, and mouse up turns the drag into an element. The
 * tool then resets to None, so each tool acts once. A right click opens no menu itself: it
 * describes one as a query-style string through RequestMenu, and DoRequestAction later selects a
 * tool at the clicked point. Each edit made through the tools or Clear first pushes a cloned copy
 * of the element list so Undo can restore it.
 */
using DevExpress.XtraBars;
using MultiDocumentViewerExt;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Velravex.Presentation.Controls.PictureEditorElements;

namespace Velravex.Presentation.Controls
{
    public class PictureEditor : PictureBox
    {
        /// <summary>
        /// Elements are painted and exported in list order, so the last one is on top; hit tests
        /// use LastOrDefault to pick that topmost element.
        /// </summary>
        private List<DrawableElement> elements = new List<DrawableElement>();
        /// <summary>
        /// Each entry is a full list of cloned elements taken before an edit; Undo swaps the live
        /// list for the newest entry, and there is no redo.
        /// </summary>
        private Stack<List<DrawableElement>> undoStack = new Stack<List<DrawableElement>>();
        private Image image;
        private bool isDrawing = false;
        /// <summary>
        /// Anchor of the current drag; it is non-null only between a drawing mouse down and its
        /// mouse up, and OnPaint reads it for the preview.
        /// </summary>
        private Point? arrowStart;
        /// <summary>
        /// At most one inline box exists; ShowInlineTextBox removes any previous one before adding
        /// a new box.
        /// </summary>
        private TextBox inlineTextBox = null;
        /// <summary>
        /// Set while an existing text element is edited, so CommitText changes it in place instead
        /// of adding a new one.
        /// </summary>
        private TextElement editingTextElement = null;
        private DrawableElement selectedElement = null;
        /// <summary>
        /// Cursor position minus the selected element's position at mouse down, so the element
        /// keeps its offset under the cursor while dragged.
        /// </summary>
        private Point dragOffset;
        /// <summary>
        /// Set by CancelText so the LostFocus raised while the box is removed does not commit its
        /// text.
        /// </summary>
        private bool cancelText = false;
        /// <summary>
        /// Scale applied to the measured text size when sizing the inline box.
        /// </summary>
        private const double factor = 1.77;

        public PictureEditor()
        {
            this.DoubleBuffered = true;
            SetStyle(ControlStyles.ResizeRedraw, true);
            this.MouseDown += OnMouseDown;
            this.MouseMove += OnMouseMove;
            this.MouseUp += OnMouseUp;
        }
        public event EventHandler<string> RequestMenu;
        public Image ImageSource
        {
            get => image;
            // Loading a new image drops all elements and the undo history, so annotations never
            // carry over to another picture.
            set { image = value; elements.Clear(); undoStack?.Clear(); Invalidate(); }
        }
        public BarManager BarManager { get; set; }
        public bool ReadOnly { get; set; }
        public Font CurrentFont { get; set; } = new Font("Segoe UI", 14, FontStyle.Bold);
        public Color CurrentColor { get; set; } = Color.Blue;
        public DrawTool CurrentTool { get; set; } = DrawTool.None;


        /// <summary>
        /// Restores the newest snapshot; with an empty stack nothing happens. The restored list
        /// holds the cloned copies, not the objects that were on screen.
        /// </summary>
        public void Undo()
        {
            if (undoStack.Count > 0)
            {
                elements = undoStack.Pop();
                Invalidate();
            }
        }

        public void SetStyle(Font font, Color color)
        {
            CurrentFont = font;
            CurrentColor = color;
        }

        public void Clear()
        {
            // The snapshot comes first, so Undo brings the cleared elements back.
            SaveStateForUndo();
            elements.Clear();
            Invalidate();
        }

        /// <summary>
        /// Renders the unscaled image with all elements onto a new bitmap of the image's size,
        /// which the caller owns; it returns null when there is no image.
        /// </summary>
        public Image ExportImage()
        {
            if (image == null) return null;
            Bitmap result = new Bitmap(image.Width, image.Height);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(image, Point.Empty);
                foreach (var e in elements)
                    e.Draw(g);
            }
            return result;
        }

        private void SaveStateForUndo()
        {
            // Each element is cloned, so moving a live element afterwards does not move its copy
            // in the snapshot.
            undoStack.Push(elements.Select(e => e.Clone()).ToList());
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (image == null) return;
            // A right click on a read-only editor skips the menu and falls through to the tool
            // handling below, as every other button does.
            if (e.Button == MouseButtons.Right && !ReadOnly) 
            {
                // The menu is built only to collect its items; the click location is stored in
                // every item's SearchTags as x and y.
                PopupMenu pm = new PopupMenu(this.BarManager);
                // isHitted is true when any element lies under the cursor; isText is true only
                // when the topmost hit element is exactly a TextElement.
                bool isHitted = elements.Any(el=>el.HitTest(e.Location));
                bool isText = (elements.LastOrDefault(el => el.HitTest(e.Location)))?.GetType() == typeof(TextElement);
                BarItem tmpBarItem;
                BarItemLink firstItemLink;
                firstItemLink = pm.AddItem(tmpBarItem = new BarButtonItem 
                    { Caption = "Pijl", Tag = DrawTool.Arrow
                    , SearchTags = $"x={e.Location.X}&y={e.Location.Y}" 
                });
                tmpBarItem.ItemClick += SelectCurrentTool;
                tmpBarItem = new BarButtonItem
                {
                    Caption = "Text",
                    Tag = DrawTool.Text,
                    SearchTags = $"x={e.Location.X}&y={e.Location.Y}"
                };
                tmpBarItem.ItemClick += SelectCurrentTool;
                pm.AddItem(tmpBarItem);
                tmpBarItem = new BarButtonItem
                {
                    Caption = "Rechthoek",
                    Tag = DrawTool.Rectangle,
                    SearchTags = $"x={e.Location.X}&y={e.Location.Y}"
                };
                tmpBarItem.ItemClick += SelectCurrentTool;
                pm.AddItem(tmpBarItem);
                tmpBarItem = new BarButtonItem
                {
                    Caption = "Elipse",
                    Tag = DrawTool.Ellipse,
                    SearchTags = $"x={e.Location.X}&y={e.Location.Y}",
                };
                tmpBarItem.ItemClick += SelectCurrentTool;
                pm.AddItem(tmpBarItem);
                tmpBarItem = new BarButtonItem
                {
                    Caption = "Blur",
                    Tag = DrawTool.Blur,
                    SearchTags = $"x={e.Location.X}&y={e.Location.Y}",
                };
                tmpBarItem.ItemClick += SelectCurrentTool;
                pm.AddItem(tmpBarItem);
                tmpBarItem = new BarButtonItem
                {
                    Caption = "Kopieer",
                    Tag = DrawTool.Copy,
                    SearchTags = $"x={e.Location.X}&y={e.Location.Y}",
                };
                tmpBarItem.ItemClick += SelectCurrentTool;
                if (tmpBarItem.Links.Count > 0) tmpBarItem.Links[0].BeginGroup = true;
                pm.AddItem(tmpBarItem);
                // Edit Text is offered only over a text element, and Verwijder only over some
                // element.
                if(isText)
                {
                    tmpBarItem = new BarButtonItem
                    {
                        Caption = "Edit Text",
                        Tag = DrawTool.Edit,
                        SearchTags = $"x={e.Location.X}&y={e.Location.Y}",
                    };
                    tmpBarItem.ItemClick += SelectCurrentTool;
                    pm.AddItem(tmpBarItem);
                }
                if (isHitted)
                {
                    tmpBarItem = new BarButtonItem
                    {
                        Caption = "Verwijder",
                        Tag = DrawTool.Delete,
                        SearchTags = $"x={e.Location.X}&y={e.Location.Y}",
                    };
                    tmpBarItem.ItemClick += SelectCurrentTool;
                    pm.AddItem(tmpBarItem);
                }
                // Selecteer is inserted before the first link, so it heads the menu whenever any
                // element exists.
                if (elements.Count != 0)
                {
                    tmpBarItem = new BarButtonItem
                    {
                        Caption = "Selecteer",
                        Tag = DrawTool.Select,
                        SearchTags = $"x={e.Location.X}&y={e.Location.Y}",
                    };
                    tmpBarItem.ItemClick += SelectCurrentTool;
                    pm.InsertItem(firstItemLink, tmpBarItem);
                }
                try
                {
                    // The items become a query-style string. For a plain click with no elements it
                    // runs item1=Pijl,... up to item6=Kopieer,..., each caption followed by the
                    // tool's integer value, then aantal=6 and the click's x and y. Over a text
                    // element the count is 9: Selecteer, the six base items, Edit Text and
                    // Verwijder.
                    string action = "action=picturemenu&";
                    int i = 1;
                    foreach (BarItemLink l in pm.ItemLinks)
                        action += string.Format("item{0}={1},{2}&", i++, l.Item.Caption, (int)(DrawTool)l.Item.Tag);
                    action += string.Format("aantal={0}&", i - 1);
                    action += string.Format("x={0}&y={1}", e.Location.X, e.Location.Y);
                    RequestMenu?.Invoke(this, action);
                }
                catch (Exception ex)
                {
                    using (StreamWriter sw = new StreamWriter(@"d:\2workxk\trace.log", true))
                        sw.WriteLine(ex.Message);
                }
                // The menu is only described, never shown, so it and its items are released here.
                foreach (BarItemLink l in pm.ItemLinks.ToList())
                    l.Item.Dispose();
                pm.Dispose();
                return;
            }

            switch (CurrentTool)
            {
                case DrawTool.Edit:
                    EditTextElement(e.Location);
                    break;
                case DrawTool.Text:
                    {
                        ShowInlineTextBox(e.Location);
                    } break;
                case DrawTool.Select:
                    // The topmost element under the cursor is picked; clicking empty space leaves
                    // nothing selected and takes no snapshot.
                    selectedElement = elements.LastOrDefault(el => el.HitTest(e.Location));
                    if (selectedElement != null)
                    {
                        // The snapshot is taken before the move, so Undo puts the element back.
                        SaveStateForUndo();
                        // For example, an element at (10,10) clicked at (15,20) gives an offset of
                        // (5,10); moving to (30,40) then places it at (25,30).
                        dragOffset = new Point(e.X - selectedElement.GetPosition().X, e.Y - selectedElement.GetPosition().Y);
                    }
                    break;
                case DrawTool.Rectangle:
                case DrawTool.Ellipse:
                case DrawTool.Blur:

                    // Shapes and arrows only record the start here; OnMouseUp builds the element
                    // from this point and the release point.
                    isDrawing = true;
                    arrowStart = e.Location;
                    break;
                case DrawTool.Arrow:
                    isDrawing = true; 
                    arrowStart = e.Location;
                    break;
            }
        }
        private void EditTextElement(Point location)
        {
            // Only text elements are searched, taking the topmost one under the point; a miss does
            // nothing.
            var textElement = elements.OfType<TextElement>().LastOrDefault(t => t.HitTest(location));
            if (textElement != null)
            {
                // The box opens at the element's own location, which CommitText keeps as its
                // position.
                ShowInlineTextBox(textElement.Location, textElement);
            }
        }
        private void SelectCurrentTool(object sender, ItemClickEventArgs e)
        {
            // Items whose Tag is not a DrawTool are ignored; the SearchTags string carries the
            // right-click point.
            if (e.Item.Tag is DrawTool tag)
            {
                SetCurrentTool(tag, e.Item.SearchTags);
            }
        }
        /// <summary>
        /// Expects the keys drawtool, x and y; the location string is built only when both x and y
        /// are present, otherwise it stays empty.
        /// </summary>
        public void DoRequestAction(Dictionary<string, string> dict)
        {
            string locationStr = string.Empty;
            int mode = dict.GetAs<int>("drawtool", 0);
            if (dict.TryGetValue("x", out string xStr) && dict.TryGetValue("y", out string yStr))
            {
                locationStr = $"x={xStr}&y={yStr}";
            }
            // With no location, Edit and Text stay as the current tool and act on the next mouse
            // down instead of at once.
            SetCurrentTool((DrawTool)mode, locationStr);
        }
        private void SetCurrentTool(DrawTool drawTool,string locationStr)
        {
            // Parses the x and y string back into a point, passing 0 as the default for each
            // coordinate.
            Dictionary<string, string> locationDico = locationStr.ToValueDictionary(false, true);
            Point location = new Point(locationDico.GetAs<int>("x", 0), locationDico.GetAs<int>("y", 0));
            // Copy puts the exported, annotated bitmap on the clipboard and leaves CurrentTool as
            // it was.
            if (drawTool == DrawTool.Copy)
            {
                Image bmp = ExportImage();
                Clipboard.SetImage(bmp);
            }
            else if (drawTool == DrawTool.Delete)
            {
                // Removes the topmost element under the point after a snapshot; with no hit
                // nothing changes, and either way the tool resets.
                DrawableElement de = elements.LastOrDefault(el => el.HitTest(location));
                if (de != null)
                {
                    SaveStateForUndo();
                    elements.Remove(de);
                    Invalidate();
                }
                CurrentTool = DrawTool.None;
            }
            else
            {
                CurrentTool = drawTool;
            }
            // When the tool came with a point, Edit and Text act there at once and then reset the
            // tool to None.
            if (CurrentTool == DrawTool.Edit && !string.IsNullOrEmpty(locationStr))
            {
                EditTextElement(location);
                CurrentTool = DrawTool.None;
            }
            else if (CurrentTool == DrawTool.Text && !string.IsNullOrEmpty(locationStr))
            {
                ShowInlineTextBox(location);
                CurrentTool = DrawTool.None;
            }
        }
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Dragging needs the left button held; the element's position is set to the cursor
            // minus dragOffset.
            if (CurrentTool == DrawTool.Select && selectedElement != null && e.Button == MouseButtons.Left)
            {
                Point newPos = new Point(e.X - dragOffset.X, e.Y - dragOffset.Y);
                selectedElement.SetPosition(newPos);
                this.Invalidate();
            }
            else if (isDrawing && arrowStart != null)
            {
                // During a draw only a repaint is needed; OnPaint reads the cursor itself for the
                // preview.
                this.Invalidate();
            }
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            // With no tool set, a release does nothing but the reset at the end.
            if (CurrentTool != DrawTool.None)
            {
                // The drag ends at release, so a later move no longer moves the element.
                selectedElement = null;
                if (isDrawing && (CurrentTool == DrawTool.Rectangle || CurrentTool == DrawTool.Ellipse) && arrowStart != null)
                {
                    // Rectangles and ellipses take the current color at thickness 2.
                    SaveStateForUndo();
                    var rect = GetRectangleFromPoints(arrowStart.Value, e.Location);
                    elements.Add(new ShapeElement
                    {
                        Bounds = rect,
                        Type = CurrentTool == DrawTool.Rectangle ? ShapeType.Rectangle : ShapeType.Ellipse,
                        Color = CurrentColor,
                        Thickness = 2
                    });
                    isDrawing = false;
                    arrowStart = null;


                    this.Invalidate();
                }
                else if (CurrentTool == DrawTool.Blur && arrowStart != null)
                {
                    // This branch needs only a start point, not isDrawing; the element is given a
                    // half-transparent red color, and BlurElement's own Draw decides how it looks.
                    SaveStateForUndo();
                    var rect = GetRectangleFromPoints(arrowStart.Value, e.Location);
                    elements.Add(new BlurElement()
                    {
                        Bounds = rect,
                        Color = Color.FromArgb(128, Color.Red),
                        Thickness = 2,
                        Type = ShapeType.Rectangle
                    });
                    isDrawing = false;
                    arrowStart = null;
                    this.Invalidate();
                }
                else if (isDrawing && arrowStart != null)
                {
                    // Only the arrow tool reaches here with isDrawing set; arrows are red at
                    // thickness 3, whatever CurrentColor is.
                    SaveStateForUndo();
                    Point end = e.Location;
                    elements.Add(new ArrowElement
                    {
                        Start = arrowStart.Value,
                        End = end,
                        Color = Color.Red,
                        Thickness = 3
                    });
                    isDrawing = false;
                    arrowStart = null;
                    this.Invalidate();
                }
            }
            // Every release ends the tool, so each tool serves one action before it must be chosen
            // again.
            CurrentTool = DrawTool.None;

        }

        /// <summary>
        /// Normalises two corners into a rectangle with non-negative size: (50,40) and (20,10) give
        /// x 20, y 10, width 30, height 30.
        /// </summary>
        private Rectangle GetRectangleFromPoints(Point value, Point location)
        {
            return new Rectangle(
                Math.Min(value.X, location.X),
                Math.Min(value.Y, location.Y),
                Math.Abs(value.X - location.X),
                Math.Abs(value.Y - location.Y));
        }

        /// <summary>
        /// Paints the image unscaled at the top left, then each element in list order, then a
        /// dashed, half-transparent red preview of a drag in progress.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (image != null)
                e.Graphics.DrawImage(image, 0, 0);

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            foreach (var element in elements)
                element.Draw(e.Graphics);
            if (isDrawing && arrowStart != null)
            {
                using (var pen = new Pen(Color.FromArgb(128, Color.Red), 2)
                { DashStyle = DashStyle.Dash })
                {

                    // Like the committed arrow, the preview puts its arrowhead at the start point
                    // and runs to the cursor.
                    if (CurrentTool == DrawTool.Arrow)
                    {
                        pen.CustomStartCap = new AdjustableArrowCap(5, 5);
                        e.Graphics.DrawLine(pen, arrowStart.Value, PointToClient(Cursor.Position));
                    }
                    else
                    {
                        Point p = PointToClient(Cursor.Position);
                        // The preview starts at the upper left corner of the dragged box, as the
                        // committed shape does, so dragging up or left shows it too.
                        Point o = new Point(Math.Min(arrowStart.Value.X, p.X), Math.Min(arrowStart.Value.Y, p.Y));
                        Size s = new Size(Math.Abs(arrowStart.Value.X - p.X), Math.Abs(arrowStart.Value.Y - p.Y));
                        // Blur previews as a rectangle; the remaining shape tool, Ellipse,
                        // previews as an ellipse.
                        if (CurrentTool == DrawTool.Rectangle || CurrentTool == DrawTool.Blur)
                            e.Graphics.DrawRectangle(pen, new Rectangle(o, s));
                        else
                            e.Graphics.DrawEllipse(pen, new Rectangle(o, s));
                    }
                }
            }
        }
        /// <summary>
        /// Replaces any open box with a new one at the point; passing an element fills in its text
        /// and marks it for in-place editing.
        /// </summary>
        private void ShowInlineTextBox(Point location, TextElement editing = null)
        {
            if (inlineTextBox != null)
            {
                Controls.Remove(inlineTextBox);
                inlineTextBox?.Dispose();
                inlineTextBox = null;
            }

            inlineTextBox = new TextBox
            {
                Font = CurrentFont,
                ForeColor = CurrentColor,
                BorderStyle = BorderStyle.FixedSingle,
                Location = location,
                Multiline = true,
                Width = 200,
                Height = 25
            };

            if (editing != null)
            {
                inlineTextBox.Text = editing.Text;
                editingTextElement = editing;
            }
            cancelText = false;
            // The box height comes from the control's Font, not CurrentFont, measured with an
            // extra "Q". A measured height of 15 gives 15 × 1.77 = 26.55, rounded to 27, plus 22,
            // so 49 pixels.
            Size initialSize = TextRenderer.MeasureText(inlineTextBox.Text +"Q", this.Font);
            inlineTextBox.Height = Convert.ToInt32(initialSize.Height * factor) + 22;
            Controls.Add(inlineTextBox);
            inlineTextBox.Focus();

            // Ctrl+Enter adds a line break, Enter commits and Escape cancels; after each key the
            // box is resized unless it was just closed.
            inlineTextBox.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Return && e.Modifiers == Keys.Control)
                {
                    inlineTextBox.Text += "\r\n";
                    inlineTextBox.SelectionStart = inlineTextBox.Text.Length;
                    e.SuppressKeyPress = true;
                }
                else if (e.KeyCode == Keys.Return)
                {
                    CommitText(location);
                    e.SuppressKeyPress = true;
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    CancelText();
                }
                if (inlineTextBox != null)
                {
                    Size ss = TextRenderer.MeasureText(inlineTextBox.Text + "Q", this.Font);
                    inlineTextBox.Height = Convert.ToInt32(ss.Height * factor) + 22;
                    // The width only grows: a measured width of 120 scales to 212, past the 200
                    // start width, so the box becomes 312 wide.
                    if (Convert.ToInt32(ss.Width * factor) > inlineTextBox.Width)
                        inlineTextBox.Width = Convert.ToInt32(ss.Width*factor)+100;
                }
            };
            // Leaving the box commits it at the original point unless Escape cancelled it first.
            inlineTextBox.LostFocus += (s, e) => { if (!cancelText) CommitText(location); };
        }
        private void CancelText()
        {
            if (inlineTextBox != null)
            {
                // The flag is set before the removal, which can raise LostFocus, so the text is
                // discarded.
                cancelText = true;
                Controls.Remove(inlineTextBox);
                inlineTextBox?.Dispose();
                inlineTextBox = null;
                editingTextElement = null;
            }
        }
        private void CommitText(Point location)
        {
            if (inlineTextBox != null)
            {
                string text = inlineTextBox.Text;
                // Empty or whitespace text adds nothing and leaves an edited element unchanged,
                // but the box still closes.
                if (!string.IsNullOrWhiteSpace(text))
                {
                    SaveStateForUndo();
                    if (editingTextElement != null)
                    {
                        // An edited element keeps its font and color; only its text and location
                        // change.
                        editingTextElement.Text = text;
                        editingTextElement.Location = location;
                    }
                    else
                    {
                        // A new element takes the current font and color.
                        editingTextElement = new TextElement
                        {
                            Location = location,
                            Text = text,
                            Font = CurrentFont,
                            Color = CurrentColor
                        };
                        elements.Add(editingTextElement);
                    }
                }
                // The field is cleared first: removing or disposing the focused box raises
                // LostFocus, which must find no box left to commit.
                TextBox box = inlineTextBox;
                inlineTextBox = null;
                Controls.Remove(box); box.Dispose();
                editingTextElement = null;
                this.Invalidate();
            }
        }
    }
}
