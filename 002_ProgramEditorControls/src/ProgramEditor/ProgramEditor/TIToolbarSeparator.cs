/*
 * A toolbar separator that fills its background and draws a vertical etched line at the centre of
 * its width. It cannot be selected, so it never takes focus.
 */
using System.Windows.Forms;
using System.Drawing;


namespace ProgramEditorControls
{
    /// <summary>
    /// A very simple separator control
    /// </summary>
    public class TIToolbarSeparator : Control
    {
        public TIToolbarSeparator()
        {
            CreateTIToolbarSeparator();
        }
        private void CreateTIToolbarSeparator()
        {
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.Selectable, false);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush backColorBrush = new SolidBrush(this.BackColor);
            SolidBrush dkBrush = new SolidBrush(Color.FromArgb(128, 128, 128));
            SolidBrush ltBrush = new SolidBrush(Color.FromArgb(255, 255, 255));
            Pen dkPen = new Pen(dkBrush);
            Pen ltPen = new Pen(ltBrush);
            e.Graphics.FillRectangle(backColorBrush, 0, 0, this.Size.Width , this.Size.Height); // base it all on backcolor, default button background...

            // A dark line at the centre with a white line one pixel right and one pixel lower,
            // joined at the bottom by a short white segment, gives the engraved look. A width of
            // 15 puts the dark line at x 7.
            int topY = 1;
            int bottomY = Size.Height - 2;
            int xpos = Width >> 1;
            e.Graphics.DrawLine(dkPen, xpos, topY, xpos, bottomY);
            e.Graphics.DrawLine(ltPen, xpos + 1, topY + 1, xpos + 1, bottomY + 1);
            e.Graphics.DrawLine(ltPen, xpos, bottomY + 1, xpos + 1, bottomY + 1);


        }
    }
}
