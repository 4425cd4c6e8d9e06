/*
 * Covers a rectangle of the picture with a solid black fill, and moves, hit tests and copies by
 * that rectangle.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Velravex.Presentation.Controls.PictureEditorElements
{
    public class BlurElement : DrawableElement
    {
        public Rectangle Bounds { get; set; }
        public Color Color { get; set; }
        public float Thickness { get; set; } = 2f;
        public ShapeType Type { get; set; }

        /// <summary>
        /// Only Bounds is used here; the box is filled black whatever Color holds.
        /// </summary>
        public override void Draw(Graphics g)
        {
            using (SolidBrush b = new SolidBrush(Color.Black))
                g.FillRectangle(b, Bounds);
        }

        public override DrawableElement Clone()
        {
            return new BlurElement() { Bounds = Bounds, Color = Color, Thickness = Thickness, Type = Type };
        }

        public override bool HitTest(Point p) => Bounds.Contains(p);
        public override Point GetPosition() => Bounds.Location;
        /// <summary>
        /// Moving keeps the size and places the top left corner at p.
        /// </summary>
        public override void SetPosition(Point p) => Bounds = new Rectangle(p, Bounds.Size);

    }
}
