/*
 * Defers drawing: a layout pass builds DrawCommand objects with their geometry already worked out,
 * and a later pass calls Execute on each one with the target Graphics. The base Execute draws
 * nothing, and each subclass fills a rectangle, draws part of a bitmap, a line, text or a vector
 * image. Setting Cancel on a queued command makes the runner skip it without removing it.
 */
using System.Drawing;
using WelvaRa.Drawings;

namespace WelvaRa.GdiReport
{
	public class DrawCommand
	{
		public bool Cancel = false;

		public DrawCommand()
		{
		}

		public virtual void Execute(Graphics g)
		{
		}
	}

	class DrawColorCommand : DrawCommand
	{
		public RectangleF Rectangle;
		public Color Color;

		public override void Execute(Graphics g)
		{
			// A brush is made and disposed on each call, so the command holds only a Color and no
			// GDI object.
			using (SolidBrush brush = new SolidBrush(Color))
				g.FillRectangle(brush, Rectangle);
		}
	}

	class DrawImageCommand : DrawCommand
	{
		public Image Image;
		public RectangleF DestRectangle, SrcRectangle;

		override public void Execute(Graphics g)
		{
			// SrcRectangle is read in pixels of Image, and the part it selects is scaled into
			// DestRectangle.
			g.DrawImage(Image, DestRectangle, SrcRectangle, GraphicsUnit.Pixel);
		}
	}

	class DrawLineCommand : DrawCommand 
	{
		public PointF Point1 = new PointF(), Point2 = new PointF();
		public float Width = 0;
		public Color Color = Color.Black;

		public DrawLineCommand() {}

		override public void Execute(Graphics g) {
			using (Pen pen = new Pen(Color, Width))
				g.DrawLine(pen, Point1, Point2);
		}
	}

	class DrawTextCommand : DrawCommand 
	{
		public string Text;
		public Font Font;
		public Color Color;
		public StringFormat Format;
		public RectangleF Rectangle;

		override public void Execute(Graphics g) {
			using (SolidBrush brush = new SolidBrush(Color))
				g.DrawString(Text, Font, brush, Rectangle, Format);
		}
	}

	class DrawVectorImageCommand : DrawCommand
	{
		public IVectorImage VectorImage;
		public PointF Point;

		override public void Execute(Graphics g)
		{
			// The point is truncated toward zero, so an X of 10.7 draws at 10.
			VectorImage.DrawToGraphics(g, (int) Point.X, (int) Point.Y);
		}
	}
}
