/*
 * Base for every picture annotation. Subclasses draw and copy themselves; by default they never
 * report a hit and ignore moves.
 */
using System;
using System.Drawing;

namespace Velravex.Presentation.Controls.PictureEditorElements
{
    public abstract class DrawableElement
    {
		public Guid Id { get; set; } = Guid.NewGuid();

		/// <summary>
		/// Equality and hashing go by Id alone, so two objects are equal only when they share an
		/// Id.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj is DrawableElement element && this.Id.Equals(element.Id);
		}
		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}

        public abstract void Draw(Graphics g);
        public abstract DrawableElement Clone();
        public virtual bool HitTest(Point p) => false;
        public virtual Point GetPosition() => Point.Empty;
        public virtual void SetPosition(Point p) { }
    }
}
