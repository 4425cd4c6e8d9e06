/*
 * Draws a rectangle or ellipse outline with a pen of the set color and thickness. Hit testing and
 * moving both work on the bounding rectangle, and a move keeps the size.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Velravex.Presentation.Controls.PictureEditorElements
{
	public enum ShapeType
	{
		Rectangle,
		Ellipse
	}
	public class ShapeElement : DrawableElement
	{
		public Rectangle Bounds { get; set; }
		public Color Color { get; set; }
		public float Thickness { get; set; } = 2f;
		public ShapeType Type { get; set; }

		public override void Draw(Graphics g)
		{
			using (var pen = new Pen(this.Color, this.Thickness))
			{
				// For any other Type value nothing is drawn.
				if (this.Type == ShapeType.Rectangle)
					g.DrawRectangle(pen, this.Bounds);
				else if (this.Type == ShapeType.Ellipse)
					g.DrawEllipse(pen, this.Bounds);
			}
		}

		public override DrawableElement Clone()
		{
			return new ShapeElement
			{
				Bounds = this.Bounds,
				Color = this.Color,
				Thickness = this.Thickness,
				Type = this.Type
			};
		}

		/// <summary>
		/// An ellipse is hit anywhere in its bounding box, corners included; Contains excludes the
		/// right and bottom edges.
		/// </summary>
		public override bool HitTest(Point p) => this.Bounds.Contains(p);
		public override Point GetPosition() => this.Bounds.Location;
		public override void SetPosition(Point p)
			=> this.Bounds = new Rectangle(p, this.Bounds.Size);
	}
}
