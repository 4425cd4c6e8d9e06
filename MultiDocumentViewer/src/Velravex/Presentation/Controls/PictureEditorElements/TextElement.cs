/*
 * Draws a text label on a translucent white box with a one-pixel border in the text color. The box
 * size is measured with TextRenderer on every Draw and HitTest, so changes to Text or Font show up
 * at once. Location is the top-left corner and serves as the position.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Velravex.Presentation.Controls.PictureEditorElements
{
	public class TextElement : DrawableElement
	{
		public string Text { get; set; }
		public Font Font { get; set; }
		public Color Color { get; set; }
		public Point Location { get; set; }

		public override void Draw(Graphics g)
		{
			var textSize = TextRenderer.MeasureText(this.Text, this.Font);

			// An alpha of 200 out of 255 leaves the backing box mostly opaque, so the text stays
			// readable while the image faintly shows through.
			using (var brush = new SolidBrush(Color.FromArgb(200, Color.White)))
			{
				g.FillRectangle(brush, new RectangleF(
					this.Location,
					textSize));
			}

			using (var brush = new SolidBrush(this.Color))
			{
				g.DrawString(this.Text, this.Font, brush, this.Location);

				using (var pen = new Pen(this.Color, 1))
				{
					g.DrawRectangle(pen, new Rectangle(
						 this.Location,
						 textSize));
				}
			}
		}

		/// <summary>
		/// The Font is cloned, so the copy owns its own Font object; Text is a string and can be
		/// shared.
		/// </summary>
		public override DrawableElement Clone()
		{
			return new TextElement
			{
				Location = this.Location,
				Text = this.Text,
				Font = (Font)this.Font.Clone(),
				Color = this.Color
			};
		}

		public override bool HitTest(Point p)
		{
			// The hit area is measured the same way as the drawn box, so clicks match what is
			// visible.
			var textSize = TextRenderer.MeasureText(this.Text, this.Font);
			var rect = new Rectangle(this.Location, textSize);
			return rect.Contains(p);
		}

		public override Point GetPosition() => this.Location;
		public override void SetPosition(Point p) => this.Location = p;
	}
}
