/*
 * Tests the report engine in two ways. Some tests print a whole Report page by page to bitmaps and
 * look at pixel areas. Others ask a single cell or row for its draw commands and inspect the text,
 * image, colour and line commands. Together they cover paging of tables and long text, rows that
 * must stay whole, forced page breaks, content taller than a page, how a row shares its width,
 * binding to DataSets and templates, and the DataSet round trip. Every page loop fails after 50 or
 * 100 pages instead of running forever.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using WelvaRa.Drawings;
using WelvaRa.GdiReport;
using Xunit;

namespace WelvaRa.Tests
{
	public class ReportTests
	{
		static readonly Color HeaderColor = Color.FromArgb(255, 200, 0);
		static readonly Color FooterColor = Color.FromArgb(0, 200, 255);

		/// <summary>
		/// The margin is the same on all four sides, and one ReportPageInfo serves every page. The
		/// report keeps its progress between calls, which is why the first test calls ResetStates
		/// before printing the same report a second time.
		/// </summary>
		internal static List<Bitmap> PrintAll(Report report, int width, int height, int margin)
		{
			List<Bitmap> pages = new List<Bitmap>();
			ReportPageInfo info = new ReportPageInfo(new SizeF(width, height), new RectangleF(margin, margin, width - 2 * margin, height - 2 * margin));
			bool more = true;
			while (more)
			{
				Assert.True(pages.Count < 50, "printing does not end");
				Bitmap page = new Bitmap(width, height);
				using (Graphics g = Graphics.FromImage(page))
					more = report.DrawToGraphics(g, info);
				pages.Add(page);
			}
			return pages;
		}

		/// <summary>
		/// A row's saved state carries a Printed flag, which lets a test see which rows a page has
		/// printed so far.
		/// </summary>
		static bool Printed(ReportRow row)
		{
			return row.SaveStates().Printed;
		}

		/// <summary>
		/// The area runs from Left/Top up to but not including Right/Bottom. The search stops at
		/// the first pixel that passes the test.
		/// </summary>
		static bool HasColorIn(Bitmap bmp, Rectangle area, Func<Color, bool> test)
		{
			for (int y = area.Top; y < area.Bottom; y++)
				for (int x = area.Left; x < area.Right; x++)
					if (test(bmp.GetPixel(x, y)))
						return true;
			return false;
		}

		/// <summary>
		/// Each data row holds "Item i" and i. The header and footer are filled with colours used
		/// nowhere else, so their areas can be found by pixel.
		/// </summary>
		static Report NewTableReport(int rows)
		{
			DataTable table = new DataTable("Stock");
			table.Columns.Add("Item");
			table.Columns.Add("Qty", typeof(int));
			for (int i = 0; i < rows; i++)
				table.Rows.Add("Item " + i, i);
			Report report = new Report();
			report.Content = new ReportCell(table);
			report.PageHeader.Text = "Stock list";
			report.PageHeader.BackgroundColor = HeaderColor;
			report.PageFooter.Text = "Company";
			report.PageFooter.BackgroundColor = FooterColor;
			report.PageNumberAlignment = StringAlignment.Far;
			return report;
		}

		[Fact]
		public void ATableReportPrintsOnSeveralPagesWithHeaderFooterAndPageNumber()
		{
			Report report = NewTableReport(60);
			// A cell built from a DataTable keeps the table's group in row 2, and the group's
			// content table holds one report row for each data row.
			ReportRowCollection dataRows = report.Content.Table.Rows[2].Cells[0].Group.Content.Table.Rows;
			ReportPageInfo info = new ReportPageInfo(new SizeF(400, 300), new RectangleF(20, 20, 360, 260));
			List<Bitmap> pages = new List<Bitmap>();
			// For each data row, this records the 1-based page on which it was first seen as
			// printed; 0 means it never was.
			int[] printedOn = new int[dataRows.Count];
			bool more = true;
			while (more)
			{
				Assert.True(pages.Count < 50, "printing does not end");
				Bitmap page = new Bitmap(400, 300);
				using (Graphics g = Graphics.FromImage(page))
					more = report.DrawToGraphics(g, info);
				pages.Add(page);
				for (int i = 0; i < dataRows.Count; i++)
					if (Printed(dataRows[i]) && printedOn[i] == 0)
						printedOn[i] = pages.Count;
			}
			Assert.True(pages.Count > 2);
			Assert.Equal(pages.Count, report.PagePrinted);
			Assert.DoesNotContain(0, printedOn);
			// The last data row must end on the last page, and the page numbers must never go
			// down, so rows print in order and none goes missing.
			Assert.Equal(pages.Count, printedOn[printedOn.Length - 1]);
			for (int i = 1; i < printedOn.Length; i++)
				Assert.True(printedOn[i] >= printedOn[i - 1]);
			foreach (Bitmap page in pages)
			{
				// The header band runs from y 20 to 40 and the footer band from 240 to 270. The
				// page number is looked for in the bottom 10 pixels. "Dark" means R and G both
				// under 100, which neither the header colour (G 200) nor the footer colour (G 200)
				// meets.
				Assert.True(HasColorIn(page, new Rectangle(20, 20, 360, 20), c => c.ToArgb() == HeaderColor.ToArgb()));
				Assert.True(HasColorIn(page, new Rectangle(20, 240, 360, 30), c => c.ToArgb() == FooterColor.ToArgb()));
				// The page number stands at the right of the last line.
				Assert.True(HasColorIn(page, new Rectangle(300, 270, 80, 10), c => c.R < 100 && c.G < 100));
				Assert.False(HasColorIn(page, new Rectangle(20, 270, 200, 10), c => c.R < 100 && c.G < 100));
			}

			// After ResetStates, printing again must give the same page count and the same pixels,
			// sampled on every third row and column.
			report.ResetStates();
			List<Bitmap> again = PrintAll(report, 400, 300, 20);
			Assert.Equal(pages.Count, again.Count);
			for (int p = 0; p < pages.Count; p++)
				for (int y = 0; y < 300; y += 3)
					for (int x = 0; x < 400; x += 3)
						Assert.Equal(pages[p].GetPixel(x, y), again[p].GetPixel(x, y));
		}

		/// <summary>
		/// Calls GetDrawCommands on the cell until it reports no more, giving one ArrayList of
		/// commands per page. The margin bounds cover the whole 300-wide page, and next is not
		/// used. The small bitmap only supplies a Graphics, because commands are collected instead
		/// of drawn.
		/// </summary>
		static List<ArrayList> Pages(ReportCell cell, float height)
		{
			List<ArrayList> pages = new List<ArrayList>();
			using (Bitmap bmp = new Bitmap(10, 10))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				bool more = true;
				while (more)
				{
					Assert.True(pages.Count < 100, "printing does not end");
					ReportPageInfo info = new ReportPageInfo(new SizeF(300, height), new RectangleF(0, 0, 300, height));
					RectangleF next;
					pages.Add(cell.GetDrawCommands(g, info, info.MarginBounds, 100, out next, out more));
				}
			}
			return pages;
		}

		/// <summary>
		/// Joins the text of the DrawTextCommands only, with | after each one, so "a|b|" means two
		/// text commands.
		/// </summary>
		static string Texts(ArrayList commands)
		{
			StringBuilder sb = new StringBuilder();
			foreach (object c in commands)
				if (c is DrawTextCommand)
					sb.Append(((DrawTextCommand) c).Text + "|");
			return sb.ToString();
		}

		static ReportCell TableCell(params ReportRow[] rows)
		{
			ReportCell cell = new ReportCell();
			cell.Table = new ReportTable();
			foreach (ReportRow row in rows)
				cell.Table.Rows.Add(row);
			return cell;
		}

		static ReportRow TextRow(string text)
		{
			ReportRow row = new ReportRow();
			ReportCell cell = new ReportCell();
			cell.Text = text;
			row.Cells.Add(cell);
			return row;
		}

		[Fact]
		public void LongTextGoesOnToTheNextPageWithNoCharacterLostOrRepeated()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < 300; i++)
				sb.Append("word" + i + (i % 17 == 0 ? "\n" : " "));
			ReportCell cell = new ReportCell();
			cell.Text = sb.ToString();
			cell.SetMargins(3);
			cell.SetBorders(1, Color.Black);
			List<ArrayList> pages = Pages(cell, 100);
			Assert.True(pages.Count > 3);
			StringBuilder printed = new StringBuilder();
			foreach (ArrayList page in pages)
				foreach (object c in page)
					if (c is DrawTextCommand)
						printed.Append(((DrawTextCommand) c).Text);
			// Joining the text of every page must rebuild the cell text exactly, spaces and line
			// breaks included, so no character is dropped or drawn twice at a page split.
			Assert.Equal(cell.Text, printed.ToString());
		}

		[Fact]
		public void RowsAndCellsThatMustStayWholeMoveToTheNextPage()
		{
			ReportRow whole = TextRow("one\ntwo\nthree\nfour");
			whole.AutoPageBreak = false;
			ReportCell cell = TableCell(TextRow("a\nb\nc\nd\ne"), whole);
			List<ArrayList> pages = Pages(cell, 100);
			// On a 100-high page the four-line row does not fit after the five-line row. Because
			// AutoPageBreak is off it is not split, and the whole row moves to page 2.
			Assert.Equal(new string[] { "a\nb\nc\nd\ne|", "one\ntwo\nthree\nfour|" }, pages.ConvertAll(Texts).ToArray());

			ReportRow forced = TextRow("new page");
			forced.Cells[0].ForceNewPage = true;
			pages = Pages(TableCell(TextRow("first"), forced, TextRow("after")), 100);
			// ForceNewPage on the middle row's cell starts page 2 with that row, and the row after
			// it follows on the same page.
			Assert.Equal(new string[] { "first|", "new page|after|" }, pages.ConvertAll(Texts).ToArray());
		}

		[Fact]
		public void ContentTallerThanAWholePageStillEnds()
		{
			ReportRow tall = TextRow("x");
			tall.AutoPageBreak = false;
			// A 200-pixel font cannot fit on a 100-high page. The row still gets a page of its
			// own, and printing goes on to "after".
			tall.Cells[0].Font = new Font("Tahoma", 200, GraphicsUnit.Pixel);
			ReportCell picture = new ReportCell();
			picture.Image = new Bitmap(50, 500);
			List<ArrayList> pages = Pages(TableCell(TextRow("before"), tall, TextRow("after")), 100);
			Assert.Equal(new string[] { "before|", "x|", "after|" }, pages.ConvertAll(Texts).ToArray());

			ReportRow pictureRow = new ReportRow();
			pictureRow.Cells.Add(picture);
			pages = Pages(TableCell(TextRow("before"), pictureRow, TextRow("after")), 100);
			Assert.Equal(3, pages.Count);
			DrawImageCommand image = (DrawImageCommand) pages[1][0];
			// Only the top 100 rows of the 50×500 picture are drawn, at the same size: source and
			// destination are both (0, 0, 50, 100).
			Assert.Equal(new RectangleF(0, 0, 50, 100), image.DestRectangle);
			Assert.Equal(new RectangleF(0, 0, 50, 100), image.SrcRectangle);
		}

		[Fact]
		public void RowCellsShareTheWidthAndStretchToTheRowBottom()
		{
			// Of the 500 width, the absolute cell takes 100, and the two percentage cells share
			// the 400 left over: 25% gives 100 and 75% gives 300. That puts the cells at x 10, 110
			// and 210.
			ReportRow row = new ReportRow();
			float[] widths = { 100, 25, 75 };
			for (int i = 0; i < 3; i++)
			{
				ReportCell cell = new ReportCell();
				cell.Width = widths[i];
				cell.WidthSizeMode = i == 0 ? ReportCellSizeMode.Absolute : ReportCellSizeMode.Percentage;
				cell.BackgroundColor = Color.FromArgb(10 * i, 0, 0);
				cell.SetBorders(2, Color.Blue);
				// Only the middle cell has three lines, so it sets the row height.
				cell.Text = i == 1 ? "one\ntwo\nthree" : "one";
				row.Cells.Add(cell);
			}
			// The third cell does not stretch its background or borders to the row bottom, so its
			// background ends at its own one-line text height.
			row.Cells[2].ExtendBordersToBottom = false;
			row.Cells[2].ExtendBackgroundColorToBottom = false;
			ArrayList commands;
			RectangleF next;
			bool more;
			using (Bitmap bmp = new Bitmap(10, 10))
			using (Graphics g = Graphics.FromImage(bmp))
				commands = row.GetDrawCommands(g, new ReportPageInfo(new SizeF(600, 600), new RectangleF(10, 10, 500, 500)), new RectangleF(10, 10, 500, 500), 100, out next, out more);
			List<RectangleF> backgrounds = new List<RectangleF>();
			List<DrawLineCommand> bottoms = new List<DrawLineCommand>();
			foreach (object c in commands)
			{
				if (c is DrawColorCommand)
					backgrounds.Add(((DrawColorCommand) c).Rectangle);
				// Only horizontal lines lying lower than y 11 are kept, which leaves out the top
				// borders near y 10 and keeps the bottom borders.
				if (c is DrawLineCommand && ((DrawLineCommand) c).Point1.Y == ((DrawLineCommand) c).Point2.Y && ((DrawLineCommand) c).Point1.Y > 11)
					bottoms.Add((DrawLineCommand) c);
			}
			Assert.Equal(new float[] { 10, 110, 210 }, backgrounds.ConvertAll(r => r.X).ToArray());
			Assert.Equal(new float[] { 100, 100, 300 }, backgrounds.ConvertAll(r => r.Width).ToArray());
			// next starts right below the row, so its Y minus the top of 10 gives the row height.
			float rowHeight = next.Y - 10;
			Assert.Equal(rowHeight, backgrounds[0].Height);
			Assert.Equal(rowHeight, backgrounds[1].Height);
			Assert.True(backgrounds[2].Height < rowHeight / 2);
			// Each bottom border is drawn at its cell's bottom minus 1: at the row bottom for the
			// first two cells, and at the third cell's own bottom.
			Assert.Equal(new float[] { 10 + rowHeight - 1, 10 + rowHeight - 1, 10 + backgrounds[2].Height - 1 }, bottoms.ConvertAll(l => l.Point1.Y).ToArray());
			Assert.False(more);
		}

		[Fact]
		public void DataSetsAndTemplatesBindTheirColumns()
		{
			DataSet ds = new DataSet("Shop");
			DataTable stock = ds.Tables.Add("Stock");
			stock.Columns.Add("Item");
			stock.Columns.Add("Qty", typeof(int));
			stock.Rows.Add("Pen", DBNull.Value);
			DataTable staff = ds.Tables.Add("Staff");
			staff.Columns.Add("Name");
			staff.Rows.Add("Ann");
			ReportCell cell = new ReportCell(ds);
			// For a DataSet, row 0 holds the DataSet name, and rows 2 and 3 each hold one table,
			// whose own first row holds the table name.
			Assert.Equal(5, cell.Table.Rows.Count);
			Assert.Equal("Shop", cell.Table.Rows[0].Cells[0].Text);
			Assert.Equal("Stock", cell.Table.Rows[2].Cells[0].Table.Rows[0].Cells[0].Text);
			Assert.Equal("Staff", cell.Table.Rows[3].Cells[0].Table.Rows[0].Cells[0].Text);

			ReportRow template = new ReportRow();
			ReportCell qty = new ReportCell();
			qty.Name = "Qty";
			qty.Text = "n/a";
			ReportCell item = new ReportCell();
			item.Name = "Item";
			template.Cells.Add(qty);
			template.Cells.Add(item);
			// Template cells are matched to columns by Name, not by position, so Qty comes first
			// even though it is the second column. The DBNull quantity leaves the template text
			// "n/a" in place, while Item receives "Pen".
			ReportGroup group = new ReportCell(stock, template).Table.Rows[2].Cells[0].Group;
			ReportRow body = group.Content.Table.Rows[0];
			Assert.Equal("n/a", body.Cells[0].Text);
			Assert.Equal("Pen", body.Cells[1].Text);
			// The group header follows the template's order too, so its first cell is Qty.
			Assert.Equal("Qty", group.Header.Table.Rows[0].Cells[0].Text);
		}

		[Fact]
		public void AReportRoundTripsThroughItsDataSet()
		{
			Report report = new Report();
			report.Title = "Round trip";
			report.PreferredPaperKind = PaperKind.Letter;
			report.PreferredPaperLeftMargin = 70;
			report.PreferredLanscape = true;
			report.InsertPageNumber = false;
			report.PageHeader.Text = "Header";
			report.PageHeader.SetMargins(1, 2, 3, 4);
			report.PageHeader.SetBorders(1.5f, Color.Red);
			ReportRow row = new ReportRow();
			row.AutoPageBreak = false;
			ReportCell picture = new ReportCell();
			picture.Image = new Bitmap(30, 20);
			ReportCell chart = new ReportCell();
			chart.VectorImage = ChartTests.NewBarChart();
			chart.ImageSizeMode = ReportCellImageSizeMode.BestFit;
			chart.WidthSizeMode = ReportCellSizeMode.Absolute;
			chart.Width = 250;
			ReportCell grouped = new ReportCell();
			grouped.Group = new ReportGroup();
			grouped.Group.Content.Text = "in group";
			row.Cells.Add(picture);
			row.Cells.Add(chart);
			row.Cells.Add(grouped);
			report.Content = TableCell(row, TextRow("last"));

			MemoryStream ms = new MemoryStream();
			report.SaveToDataSet().WriteXml(ms);
			ReportData ds = new ReportData();
			// WriteXml leaves the stream at its end, so it is rewound before ReadXml into the
			// typed ReportData.
			ms.Position = 0;
			ds.ReadXml(ms);
			Report back = new Report(ds);

			Assert.Equal("Round trip", back.Title);
			Assert.Equal(PaperKind.Letter, back.PreferredPaperKind);
			Assert.Equal(70, back.PreferredPaperLeftMargin);
			Assert.True(back.PreferredLanscape);
			Assert.False(back.InsertPageNumber);
			Assert.Equal("Header", back.PageHeader.Text);
			Assert.Equal(4, back.PageHeader.BottomMargin);
			Assert.Equal(1.5f, back.PageHeader.RightBorderWidth);
			Assert.Equal(Color.Red.ToArgb(), back.PageHeader.RightBorderColor.ToArgb());
			Assert.Equal(2, back.Content.Table.Rows.Count);
			ReportRow backRow = back.Content.Table.Rows[0];
			Assert.False(backRow.AutoPageBreak);
			Assert.Equal(3, backRow.Cells.Count);
			Assert.Equal(new Size(30, 20), backRow.Cells[0].Image.Size);
			Assert.IsType<BarChart>(backRow.Cells[1].VectorImage);
			Assert.Equal(ReportCellImageSizeMode.BestFit, backRow.Cells[1].ImageSizeMode);
			Assert.Equal(ReportCellSizeMode.Absolute, backRow.Cells[1].WidthSizeMode);
			Assert.Equal("in group", backRow.Cells[2].Group.Content.Text);
			Assert.Equal("last", back.Content.Table.Rows[1].Cells[0].Text);

			string jpeg = Path.GetTempFileName();
			backRow.Cells[1].SetMargins(10);
			// The JPEG is 300 wide less the cell's 10 + 10 side margins, so 280.
			backRow.Cells[1].SaveVectorImage(300, jpeg);
			using (Image saved = Image.FromFile(jpeg))
			{
				Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, saved.RawFormat.Guid);
				Assert.Equal(280, saved.Width);
			}
			File.Delete(jpeg);
		}
	}
}
