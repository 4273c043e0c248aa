/*
 * Draws text into a rectangle on a Graphics surface when executed, using public text, font,
 * colour, format and bounds fields that each start with a default.
 */
using System.Drawing;
using WelvaRa.GdiReport;

namespace Pelvafen.GdiReport {
	internal class DrawTextCommand : DrawCommand {
		public string Text = "";
		public Font Font = new Font("Tahoma", 7, FontStyle.Regular, GraphicsUnit.Point);
		public Color Color = Color.Black;
		public StringFormat Format = new StringFormat();
		public RectangleF Rectangle = new RectangleF(0, 0, 100, 100);
		public DrawTextCommand() {}

		public override void Execute(System.Drawing.Graphics g) {
			// A new brush is made from the colour on each call and is disposed once drawing
			// finishes.
			using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(Color))
				g.DrawString(Text, Font, brush, Rectangle, Format);
		}
	}
}
