/*
 * Draws a straight line with an arrowhead at its start point, and hit tests, moves and copies it
 * as a picture annotation.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Velravex.Presentation.Controls.PictureEditorElements
{
    public class ArrowElement : DrawableElement
    {
        public Point Start { get; set; }
        public Point End { get; set; }
        public Color Color { get; set; } = Color.Red;
        public float Thickness { get; set; } = 3f;
        /// <summary>
        /// The arrowhead cap sits at Start, so the head points back to where the drag began.
        /// </summary>
        public override void Draw(Graphics g)
        {
            using (Pen pen = new Pen(Color, Thickness)
            {
                CustomStartCap = new AdjustableArrowCap(5, 5),
            })
            {
                g.DrawLine(pen, Start, End);
            }
        }

        public override DrawableElement Clone()
        {
            // The copy gets a new Id, so it does not Equal the original.
            return new ArrowElement { Start = Start, End = End, Color = Color, Thickness = Thickness };
        }

        public override bool HitTest(Point p)
        {
            // A widened pen (Thickness + 4) makes thin arrows easier to hit.
            using (var pen = new Pen(Color, Thickness + 4))
            using (var path = new GraphicsPath())
            {
                // A point hits when it lies on the line's outline as drawn by that pen.
                path.AddLine(Start, End);
                return path.IsOutlineVisible(p, pen);
            }
        }

        public override Point GetPosition()
        {
            return Start;
        }

        /// <summary>
        /// Moves Start to p and shifts End by the same amount: Start (0,0) and End (10,5), moved to
        /// (3,4), give End (13,9).
        /// </summary>
        public override void SetPosition(Point p)
        {
            int dx = p.X - Start.X;
            int dy = p.Y - Start.Y;
            Start = p;
            End = new Point(End.X + dx, End.Y + dy);
        }
    }
}
