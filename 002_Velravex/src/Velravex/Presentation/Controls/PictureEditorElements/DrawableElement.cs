using System.Drawing;

namespace Velravex.Presentation.Controls.PictureEditorElements
{
    /// <summary>
    /// Base for all marks. Clone must return an independent copy, since undo snapshots depend on
    /// it.
    /// </summary>
    public abstract class DrawableElement
    {
        public abstract void Draw(Graphics g);
        public abstract DrawableElement Clone();
        /// <summary>
        /// By default an element cannot be hit, so it can never be selected, moved or deleted.
        /// </summary>
        public virtual bool HitTest(Point p) => false;
        public virtual Point GetPosition() => Point.Empty;
        public virtual void SetPosition(Point p) { }
    }
}
