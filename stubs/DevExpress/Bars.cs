// Stand-in for DevExpress.XtraBars (see README.md): the menu model that the picture editor fills,
// and a plain ribbon strip for the editors whose quick-access links are kept as XML.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DevExpress.XtraBars
{
    public class BarManager
    {
        public Control Form { get; set; }
    }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarItem : IDisposable
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public object Tag { get; set; }
        public string SearchTags { get; set; }
        public List<BarItemLink> Links { get; } = new List<BarItemLink>();
        public event ItemClickEventHandler ItemClick;

        public void PerformClick() => ItemClick?.Invoke(this, new ItemClickEventArgs(this));

        public void Dispose()
        {
            Links.Clear();
            ItemClick = null;
        }
    }

    public class BarButtonItem : BarItem
    {
    }

    public class BarItemLink
    {
        internal BarItemLink(BarItem item)
        {
            Item = item;
            item.Links.Add(this);
        }

        public BarItem Item { get; }
        public bool BeginGroup { get; set; }
    }

    public class BarItemLinkCollection : Collection<BarItemLink>
    {
        public event CollectionChangeEventHandler CollectionChanged;

        public BarItemLink Add(BarItem item)
        {
            var link = new BarItemLink(item);
            Add(link);
            return link;
        }

        protected override void InsertItem(int index, BarItemLink item)
        {
            base.InsertItem(index, item);
            CollectionChanged?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, item));
        }

        protected override void RemoveItem(int index)
        {
            var link = this[index];
            base.RemoveItem(index);
            link.Item.Links.Remove(link);
            CollectionChanged?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, link));
        }
    }

    public class PopupMenu : IDisposable
    {
        /// <summary>
        /// The manager argument is ignored here; in DevExpress the popup menu is shown through its
        /// manager.
        /// </summary>
        public PopupMenu(BarManager manager) { }
        public void Dispose() => ItemLinks.Clear();
        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();

        public BarItemLink AddItem(BarItem item) => ItemLinks.Add(item);

        public BarItemLink InsertItem(BarItemLink before, BarItem item)
        {
            var link = new BarItemLink(item);
            int index = ItemLinks.IndexOf(before);
            ItemLinks.Insert(index < 0 ? ItemLinks.Count : index, link);
            return link;
        }
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    /// <summary>The quick-access links; their layout is saved and restored as XML.</summary>
    public class RibbonQuickAccessToolbar
    {
        private readonly RibbonControl ribbon;

        internal RibbonQuickAccessToolbar(RibbonControl ribbon)
        {
            this.ribbon = ribbon;
            ItemLinks.CollectionChanged += (s, e) => LinksChanged?.Invoke(this, e);
        }

        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
        public event CollectionChangeEventHandler LinksChanged;

        public void SaveLayoutToXml(string fileName)
        {
            // Only each link's item name is written, in a format of this stub's own rather than
            // DevExpress's layout XML, so a layout saved by DevExpress restores no links here.
            new XElement("QuickAccessToolbar", ItemLinks.Select(l => new XElement("Item", new XAttribute("Name", l.Item.Name)))).Save(fileName);
        }

        public void RestoreLayoutFromXml(string fileName)
        {
            ItemLinks.Clear();
            foreach (var name in XElement.Load(fileName).Elements("Item").Select(e => (string)e.Attribute("Name")))
            {
                var item = ribbon.Commands.FirstOrDefault(i => i.Name == name);
                if (item != null) ItemLinks.Add(item);
            }
        }
    }

    /// <summary>
    /// A plain strip docked above its editor: the quick-access links first, then every command the
    /// editor carries out. A command's context menu adds it to or removes it from quick access.
    /// </summary>
    public class RibbonControl : ToolStrip
    {
        public RibbonControl()
        {
            Dock = DockStyle.Top;
            GripStyle = ToolStripGripStyle.Hidden;
            Toolbar = new RibbonQuickAccessToolbar(this);
            Toolbar.LinksChanged += (s, e) => Rebuild();
        }

        public RibbonQuickAccessToolbar Toolbar { get; }
        public List<BarItem> Commands { get; } = new List<BarItem>();

        internal void AddCommand(string name, string caption, Action action)
        {
            var item = new BarButtonItem { Name = name, Caption = caption };
            item.ItemClick += (s, e) => action();
            Commands.Add(item);
            Rebuild();
        }

        private void Rebuild()
        {
            Items.Clear();
            foreach (var link in Toolbar.ItemLinks)
                Items.Add(Button(link.Item, "Verwijderen van werkbalk Snelle toegang", () => Toolbar.ItemLinks.Remove(link)));
            if (Toolbar.ItemLinks.Count > 0) Items.Add(new ToolStripSeparator());
            foreach (var item in Commands)
                Items.Add(Button(item, "Toevoegen aan werkbalk Snelle toegang", () => Toolbar.ItemLinks.Add(item)));
        }

        private ToolStripButton Button(BarItem item, string menuText, Action menuAction)
        {
            var button = new ToolStripButton(item.Caption) { Name = item.Name };
            button.Click += (s, e) => item.PerformClick();
            button.MouseUp += (s, e) =>
            {
                if (e.Button != MouseButtons.Right) return;
                var menu = new ContextMenuStrip();
                menu.Items.Add(menuText, null, (s2, e2) => menuAction());
                menu.Show(this, PointToClient(Cursor.Position));
            };
            return button;
        }
    }
}
