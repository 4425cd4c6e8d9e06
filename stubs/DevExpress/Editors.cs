// Stand-in for DevExpress.XtraEditors (see README.md): the user control base and the image list box,
// a WinForms ListBox whose rows are ImageListBoxItem objects, drawn by the owner through DrawItem.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.ViewInfo;

namespace DevExpress.Utils
{
    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseFont { get; set; }
    }

    public class AppearanceObject
    {
        public Color BackColor { get; set; } = Color.Empty;
        /// <summary>
        /// ForeColor starts as Black here; in DevExpress it starts empty and the skin's color is
        /// used.
        /// </summary>
        public Color ForeColor { get; set; } = Color.Black;
        public Font Font { get; set; } = Control.DefaultFont;
        public AppearanceOptions Options { get; } = new AppearanceOptions();

        /// <summary>
        /// Options are not copied, so the clone's Use flags are false; DevExpress's Clone copies
        /// them too.
        /// </summary>
        public AppearanceObject Clone() => new AppearanceObject { BackColor = BackColor, ForeColor = ForeColor, Font = Font };

        public void DrawString(GraphicsCache cache, string text, Rectangle bounds)
        {
            // Text is always centred vertically, left-aligned and cut with an ellipsis; DevExpress
            // follows the appearance's TextOptions.
            TextRenderer.DrawText(cache.Graphics, text, Font, bounds, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
        }
    }

    public class GraphicsCache
    {
        public GraphicsCache(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; }
        public void FillRectangle(Brush brush, Rectangle rect) => Graphics.FillRectangle(brush, rect);
    }
}

namespace DevExpress.Utils.Menu
{
    public class DXPopupMenu
    {
        public List<object> Items { get; } = new List<object>();
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder }
}

namespace DevExpress.XtraEditors.Events
{
    public class PopupMenuShowingEventArgs : EventArgs
    {
        public DevExpress.Utils.Menu.DXPopupMenu PopupMenu { get; } = new DevExpress.Utils.Menu.DXPopupMenu();
    }
}

namespace DevExpress.XtraEditors.ViewInfo
{
    public class ImageListBoxViewInfo
    {
        public class ImageItemInfo
        {
            public int ImageIndex { get; set; }
            public Rectangle TextRect { get; set; }
            public Rectangle ImageRect { get; set; }
        }
    }
}

namespace DevExpress.XtraEditors
{
    public class XtraUserControl : UserControl
    {
    }

    public class ImageOptions
    {
        public int ImageIndex { get; set; } = -1;
    }

    public class ImageListBoxItem
    {
        public object Value { get; set; }
        public object Tag { get; set; }
        public ImageOptions ImageOptions { get; } = new ImageOptions();
        public int ImageIndex
        {
            get => ImageOptions.ImageIndex;
            set => ImageOptions.ImageIndex = value;
        }
        public override string ToString() => Value?.ToString() ?? string.Empty;
    }

    /// <summary>The rows of the list, kept in step with the ListBox underneath.</summary>
    public class ImageListBoxItemCollection : IEnumerable<ImageListBoxItem>
    {
        private readonly ImageListBoxControl owner;
        internal ImageListBoxItemCollection(ImageListBoxControl owner) { this.owner = owner; }

        public int Count => owner.BaseItems.Count;
        public ImageListBoxItem this[int index] => (ImageListBoxItem)owner.BaseItems[index];
        public void Add(ImageListBoxItem item) => owner.BaseItems.Add(item);
        public void Insert(int index, ImageListBoxItem item) => owner.KeepSelection(() => owner.BaseItems.Insert(index, item));
        public void RemoveAt(int index) => owner.KeepSelection(() => owner.BaseItems.RemoveAt(index));
        public void Clear() => owner.BaseItems.Clear();

        public IEnumerator<ImageListBoxItem> GetEnumerator()
        {
            for (int i = 0; i < owner.Items.Count; i++)
                yield return (ImageListBoxItem)owner.Items[i];
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ListBoxDrawItemEventArgs : EventArgs
    {
        // Read by name through reflection by the owner of the list.
        private readonly ImageListBoxViewInfo.ImageItemInfo itemInfo;

        internal ListBoxDrawItemEventArgs(DrawItemEventArgs e, ImageListBoxViewInfo.ImageItemInfo info, DevExpress.Utils.AppearanceObject appearance)
        {
            itemInfo = info;
            Graphics = e.Graphics;
            Cache = new DevExpress.Utils.GraphicsCache(e.Graphics);
            Bounds = e.Bounds;
            State = e.State;
            Index = e.Index;
            Appearance = appearance;
        }

        public DevExpress.Utils.GraphicsCache Cache { get; }
        public DevExpress.Utils.AppearanceObject Appearance { get; }
        public Graphics Graphics { get; }
        public Rectangle Bounds { get; }
        public DrawItemState State { get; }
        public int Index { get; }
        public bool Handled { get; set; }
    }

    public delegate void ListBoxDrawItemEventHandler(object sender, ListBoxDrawItemEventArgs e);

    public class ImageListBoxControl : ListBox, ISupportInitialize
    {
        private ImageList imageList;

        public ImageListBoxControl()
        {
            Items = new ImageListBoxItemCollection(this);
            DrawMode = DrawMode.OwnerDrawFixed;
            IntegralHeight = false;
            ItemHeight = 20;
        }

        public new ImageListBoxItemCollection Items { get; }
        internal ObjectCollection BaseItems => base.Items;
        private bool keepingSelection;

        /// <summary>
        /// Rows inserted or removed around the selection leave the same rows selected, as a
        /// WinForms list does; the selection only changes when a selected row goes.
        /// </summary>
        internal void KeepSelection(Action change)
        {
            var selected = SelectedItems.Cast<object>().ToList();
            keepingSelection = true;
            try
            {
                change();
                ClearSelected();
                foreach (var item in selected.Where(i => base.Items.Contains(i)))
                    SetSelected(base.Items.IndexOf(item), true);
            }
            finally { keepingSelection = false; }
            if (selected.Any(i => !base.Items.Contains(i))) OnSelectedIndexChanged(EventArgs.Empty);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (!keepingSelection) base.OnSelectedIndexChanged(e);
        }

        /// <summary>Mono's ListBox raises MouseClick for the left button only; a right click is one too.</summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right) OnMouseClick(e);
        }
        public int ItemCount => Items.Count;
        public DevExpress.Utils.AppearanceObject Appearance { get; } = new DevExpress.Utils.AppearanceObject();
        public DevExpress.Utils.AppearanceObject AppearanceHighlight { get; } = new DevExpress.Utils.AppearanceObject();
        public DevExpress.Utils.AppearanceObject AppearanceSelected { get; } = new DevExpress.Utils.AppearanceObject();
        /// <summary>
        /// Kept but never read: no focus rectangle is drawn in this stub, where DevExpress draws
        /// one when it is true.
        /// </summary>
        public bool ShowFocusRect { get; set; } = true;

        public new BorderStyles BorderStyle
        {
            get => base.BorderStyle == System.Windows.Forms.BorderStyle.None ? BorderStyles.NoBorder : BorderStyles.Default;
            set => base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
        }

        public ImageList ImageList
        {
            get => imageList;
            set
            {
                imageList = value;
                if (value != null) ItemHeight = Math.Max(ItemHeight, value.ImageSize.Height + 4);
            }
        }

        public new event ListBoxDrawItemEventHandler DrawItem;

        public ImageListBoxItem GetItem(int index) => Items[index];

        public void BeginInit() { }
        public void EndInit() { }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= Items.Count) return;
            var item = Items[e.Index];
            Size imageSize = imageList?.ImageSize ?? Size.Empty;
            var info = new ImageListBoxViewInfo.ImageItemInfo
            {
                ImageIndex = item.ImageIndex,
                ImageRect = new Rectangle(e.Bounds.X + 2, e.Bounds.Y + (e.Bounds.Height - imageSize.Height) / 2, imageSize.Width, imageSize.Height)
            };
            info.TextRect = new Rectangle(info.ImageRect.Right + 2, e.Bounds.Y, Math.Max(0, e.Bounds.Right - info.ImageRect.Right - 2), e.Bounds.Height);
            var appearance = Appearance.Clone();
            // Appearance's BackColor is used whenever it is set, whatever Options.UseBackColor
            // says; in DevExpress the Use flags decide whether it applies.
            using (var back = new SolidBrush(Appearance.BackColor.IsEmpty ? BackColor : Appearance.BackColor))
                e.Graphics.FillRectangle(back, e.Bounds);
            // The handler gets a copy of the plain Appearance whatever the row's state, and a
            // selected row is filled only afterwards, when the handler leaves it unhandled;
            // DevExpress hands over the appearance for the row's state.
            var args = new ListBoxDrawItemEventArgs(e, info, appearance);
            DrawItem?.Invoke(this, args);
            if (args.Handled) return;
            // A row the owner did not draw is drawn plainly.
            if ((e.State & DrawItemState.Selected) != 0)
                using (var selected = new SolidBrush(AppearanceSelected.BackColor.IsEmpty ? SystemColors.Highlight : AppearanceSelected.BackColor))
                    e.Graphics.FillRectangle(selected, e.Bounds);
            if (imageList != null && item.ImageIndex >= 0 && item.ImageIndex < imageList.Images.Count)
                e.Graphics.DrawImage(imageList.Images[item.ImageIndex], info.ImageRect);
            appearance.DrawString(args.Cache, item.ToString(), info.TextRect);
        }
    }
}
