using System;
using System.Drawing;

namespace Velravex.Presentation.Controls.PictureEditorElements
{
	public abstract class DrawableElement
	{
		public Guid Id { get; set; } = Guid.NewGuid();

		/// <summary>
		/// Equality is by Id only, so a clone made with the same Id counts as the same element in
		/// lists and sets.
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
		/// <summary>
		/// Copies get a fresh Id from the initializer, so they are distinct under Equals.
		/// </summary>
		public abstract DrawableElement Clone();
		public abstract bool HitTest(Point p);
		public abstract Point GetPosition();
		public abstract void SetPosition(Point p);
	}
}
