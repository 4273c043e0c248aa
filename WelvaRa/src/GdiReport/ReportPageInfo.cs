/*
 * Page size, margins, paper colour and the height a fresh page offers, passed down through layout.
 */
namespace WelvaRa.GdiReport
{
	using System.Drawing;
	using System.Drawing.Printing;

	public class ReportPageInfo
	{
		public SizeF PageSize = new SizeF();
		public RectangleF MarginBounds = new RectangleF();
		public float MaxAvailableHeight = 0;
		public Color PaperColor = Color.White;
		public ReportPageInfo(SizeF page, RectangleF margin, float maxH)
		{
			this.PageSize = page;
			this.MarginBounds = margin;
			this.MaxAvailableHeight = maxH;
		}

		/// <summary>
		/// Uses the margin box height as the full-page available height.
		/// </summary>
		public ReportPageInfo(SizeF page, RectangleF margin)
		{
			this.PageSize = page;
			this.MarginBounds = margin;
			this.MaxAvailableHeight = margin.Height;
		}
	}
}
