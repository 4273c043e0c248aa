/*
 * Prints a report page by page. Each DrawToGraphics call lays out the page header, the content
 * cell and the page footer within the margin bounds, gathers the DrawCommands that result, runs
 * them on the Graphics and reports whether content remains. Paging state lives in the cells and in
 * the page counters here, so each call goes on where the last stopped, and ResetStates must run
 * before printing again from the start. The settings and the three cell trees can also be written
 * to a ReportData data set and rebuilt from one, together with the preferred paper kind, margins
 * and orientation.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using WelvaRa.Drawings;

namespace WelvaRa.GdiReport
{
	public partial class Report
	{
		private string title = "Untitled Report";
		private ReportCell content = new ReportCell();
		private ReportCell pageHeader = new ReportCell();
		private ReportCell pageFooter = new ReportCell();
		private bool insertPageNumber = true;
		private StringAlignment pageNumberAlignment = StringAlignment.Center;
		/// <summary>
		/// pagePrinted counts pages drawn since the last ResetStates, and currentPage is the number
		/// the next page shows: after three pages they are 3 and 4.
		/// </summary>
		private int pagePrinted = 0;
		private int currentPage = 1;
		
		/// <summary>
		/// In this file these values are only copied to and from the data set. Layout uses the
		/// bounds in the ReportPageInfo it is given.
		/// </summary>
		public PaperKind PreferredPaperKind = PaperKind.A4;
		public int PreferredPaperLeftMargin = 50;
		public int PreferredPaperRightMargin = 50;
		public int PreferredPaperTopMargin = 50;
		public int PreferredPaperBottomMargin = 50;
		public bool PreferredLanscape = false;

		public Report()
		{
		}

		public Report(ReportData ds)
		{
			// Only the first Report row is read. With no rows, the defaults and the empty cells
			// stay. The three cells are rebuilt from the ids stored in that row.
			if (ds.Report.Rows.Count > 0)
			{
				ReportData.ReportRow reportRow = (ReportData.ReportRow) ds.Report.Rows[0];
				this.Title = reportRow.Title;
				this.InsertPageNumber = reportRow.InsertPageNumber;
				this.PageNumberAlignment = (StringAlignment) reportRow.PageNumberAlignment;
				this.PageHeader = new ReportCell(ds, reportRow.HeaderCellID);
				this.Content = new ReportCell(ds, reportRow.ContentCellID);
				this.PageFooter = new ReportCell(ds, reportRow.FooterCellID);

				this.PreferredPaperKind = (PaperKind) reportRow.PaperKind;
				this.PreferredPaperLeftMargin = reportRow.LeftMargin;
				this.PreferredPaperRightMargin = reportRow.RightMargin;
				this.PreferredPaperTopMargin = reportRow.TopMargin;
				this.PreferredPaperBottomMargin = reportRow.BottomMargin;
				this.PreferredLanscape = reportRow.Landscape;
			}
		}

		public virtual string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				this.title = value;
			}
		}

		public virtual ReportCell Content
		{
			get
			{
				return this.content;
			}
			set
			{
				this.content = value;
			}
		}

		public virtual ReportCell PageHeader
		{
			get
			{
				return this.pageHeader;
			}
			set
			{
				this.pageHeader = value;
			}
		}

		public virtual ReportCell PageFooter
		{
			get
			{
				return this.pageFooter;
			}
			set
			{
				this.pageFooter = value;
			}
		}

		public bool InsertPageNumber
		{
			get
			{
				return this.insertPageNumber;
			}
			set
			{
				this.insertPageNumber = value;
			}
		}

		public StringAlignment PageNumberAlignment
		{
			get
			{
				return this.pageNumberAlignment;
			}
			set
			{
				this.pageNumberAlignment = value;
			}
		}

		public int PagePrinted
		{
			get
			{
				return this.pagePrinted;
			}
		}

		public bool DrawToGraphics(Graphics gph, ReportPageInfo pageInfo)
		{
			// A display resolution of 100 makes a bitmap printed at actual size take one hundredth
			// of an inch per pixel.
			return DrawToGraphics(gph, pageInfo, 100);
		}

		/// <summary>
		/// Prints the next page: the paper, the page header at the top of the margins, the page
		/// footer and page number at their bottom and as much content as fits between. Returns
		/// true while the content has more pages.
		/// </summary>
		public bool DrawToGraphics(Graphics gph, ReportPageInfo pageInfo, int displaydpi)
		{
			// Commands are collected first and run only at the end, so the paper fill added first
			// lies under everything else.
			ArrayList drawcommands = new ArrayList();
			RectangleF bounds = pageInfo.MarginBounds;
			DrawColorCommand paper = new DrawColorCommand();
			paper.Rectangle = new RectangleF(new PointF(0, 0), pageInfo.PageSize);
			paper.Color = pageInfo.PaperColor;
			drawcommands.Add(paper);
			// When Lib.Demo is set, a large light gray repeated text covering the whole paper is
			// queued right after the paper and below all report content.
			if (Lib.Demo)
			{
				DrawTextCommand sample = new DrawTextCommand();
				sample.Text = "S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  ";
				sample.Font = new Font("Tahoma", 80, GraphicsUnit.Pixel);
				sample.Color = Color.LightGray;
				sample.Format = new StringFormat();
				sample.Format.Alignment = StringAlignment.Center;
				sample.Rectangle = paper.Rectangle;
				drawcommands.Add(sample);
			}

			// The page number is a new cell on each call, so no paging state carries over between
			// pages.
			ReportCell pageNumber = new ReportCell();
			pageNumber.Text = "Page " + this.currentPage;
			pageNumber.Format.Alignment = this.PageNumberAlignment;
			float headerHeight, footerHeight, numberHeight = 0, contentHeight;
			bool hasMorePages, cellHasPages;
			// Footer and page number are measured first, so that the content gets the room left.
			if (this.InsertPageNumber)
			{
				// This measuring pass moves the cell's print position and its commands are thrown
				// away, so ResetStates puts the cell back for the real pass below.
				GetPageCellCommands(pageNumber, gph, pageInfo, bounds, displaydpi, out numberHeight, out cellHasPages);
				pageNumber.ResetStates();
			}
			GetPageCellCommands(this.PageFooter, gph, pageInfo, bounds, displaydpi, out footerHeight, out cellHasPages);
			this.PageFooter.ResetStates();

			// The header is laid out at the top of bounds. The content then gets what remains:
			// bounds 1000 high with header 50, footer 30 and number 20 leave 900, and the height
			// never goes below 0.
			drawcommands.AddRange(GetPageCellCommands(this.PageHeader, gph, pageInfo, bounds, displaydpi, out headerHeight, out cellHasPages));
			this.PageHeader.ResetStates();
			RectangleF rect = new RectangleF(bounds.X, bounds.Y + headerHeight, bounds.Width,
				Math.Max(0, bounds.Height - headerHeight - footerHeight - numberHeight));
			drawcommands.AddRange(GetPageCellCommands(this.Content, gph, pageInfo, rect, displaydpi, out contentHeight, out hasMorePages));
			// The footer sits at the bottom of the content's reserved area, not right below the
			// content actually printed, so it stays in the same place on every page.
			rect = new RectangleF(bounds.X, rect.Bottom, bounds.Width, footerHeight);
			drawcommands.AddRange(GetPageCellCommands(this.PageFooter, gph, pageInfo, rect, displaydpi, out footerHeight, out cellHasPages));
			this.PageFooter.ResetStates();
			if (this.InsertPageNumber)
			{
				rect = new RectangleF(bounds.X, rect.Bottom, bounds.Width, numberHeight);
				drawcommands.AddRange(GetPageCellCommands(pageNumber, gph, pageInfo, rect, displaydpi, out numberHeight, out cellHasPages));
			}

			// The counters advance on every call, whether or not more pages follow.
			this.pagePrinted++;
			this.currentPage++;
			foreach (DrawCommand command in drawcommands)
			{
				if (!command.Cancel)
					command.Execute(gph);
			}
			// Only the content decides whether more pages follow. The header, footer and number
			// are drawn again on each page.
			return hasMorePages;
		}

		/// <summary>
		/// Lays a cell out in rect as at the top of a page of rect's height, so it prints even where
		/// it does not fit.
		/// </summary>
		ArrayList GetPageCellCommands(ReportCell cell, Graphics gph, ReportPageInfo pageInfo, RectangleF rect, int displaydpi, out float height, out bool hasMorePages)
		{
			// MaxAvailableHeight is narrowed to rect's height and restored afterwards, so the
			// change never leaks to the caller. height is the part of rect the cell used: rect 30
			// high with 10 left unused gives 20.
			float bkMaxH = pageInfo.MaxAvailableHeight;
			pageInfo.MaxAvailableHeight = rect.Height;
			RectangleF nextRect;
			ArrayList drawcommands = cell.GetDrawCommands(gph, pageInfo, rect, displaydpi, out nextRect, out hasMorePages);
			pageInfo.MaxAvailableHeight = bkMaxH;
			height = rect.Height - nextRect.Height;
			return drawcommands;
		}

		public void ResetStates()
		{
			// Sets the counters and every cell's print position back to the start. Call this
			// before printing the report a second time.
			this.pagePrinted = 0;
			this.currentPage = 1;
			this.Content.ResetStates();
			this.PageHeader.ResetStates();
			this.PageFooter.ResetStates();
		}

		public ReportData SaveToDataSet()
		{
			// Writes one Report row plus the cell rows. The ids returned by each cell's
			// SaveToDataSet link this row to its header, content and footer, which the ReportData
			// constructor reads back. Top-level cells are saved with row id 0.
			ReportData ds = new ReportData();
			ReportData.ReportRow row = ds.Report.NewReportRow();
			ds.Report.Rows.Add(row);
			row.Title = this.Title;
			row.InsertPageNumber = this.InsertPageNumber;
			row.PageNumberAlignment = (int) this.PageNumberAlignment;
			row.HeaderCellID = this.PageHeader.SaveToDataSet(ds, 0);
			row.ContentCellID = this.Content.SaveToDataSet(ds, 0);
			row.FooterCellID = this.PageFooter.SaveToDataSet(ds, 0);

			row.PaperKind = (int) PreferredPaperKind;
			row.LeftMargin = PreferredPaperLeftMargin;
			row.RightMargin = PreferredPaperRightMargin;
			row.TopMargin = PreferredPaperTopMargin;
			row.BottomMargin = PreferredPaperBottomMargin;
			row.Landscape = PreferredLanscape;

			return ds;
		}
	}
}
