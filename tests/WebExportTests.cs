/*
 * Exports a report, or a bare table, with GdiReportExporter into a web Control, then renders that
 * control to HTML text. The tests check the text escaping, the widths given to absolute and
 * percentage cells, the inline styles, and the image files written to the folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.UI;
using WelvaRa.GdiReport;
using WelvaRa.Web;
using Xunit;

namespace WelvaRa.Tests
{
	public class WebExportTests
	{
		/// <summary>
		/// Renders the control and everything in it into one HTML string.
		/// </summary>
		static string Render(Control control)
		{
			StringWriter sw = new StringWriter();
			control.RenderControl(new HtmlTextWriter(sw));
			return sw.ToString();
		}

		static ReportCell Cell(ReportCellSizeMode mode, float width, string text)
		{
			ReportCell cell = new ReportCell();
			cell.WidthSizeMode = mode;
			cell.Width = width;
			cell.Text = text;
			return cell;
		}

		[Fact]
		public void AReportExportsToTablesWithSharedWidthsAndStyles()
		{
			Report report = new Report();
			report.PageHeader.Text = "Head <1>\nline two";
			ReportRow row = new ReportRow();
			row.Cells.Add(Cell(ReportCellSizeMode.Absolute, 100, "fixed"));
			row.Cells.Add(Cell(ReportCellSizeMode.Percentage, 25, "quarter"));
			row.Cells.Add(Cell(ReportCellSizeMode.Percentage, 75, "rest"));
			row.Cells[0].SetBorders(1, Color.Red);
			row.Cells[0].SetMargins(2, 3, 4, 5);
			row.Cells[0].BackgroundColor = Color.FromArgb(10, 200, 5);
			row.Cells[1].SetBorders(0.5f, 2, 1, 1);
			report.Content.Table = new ReportTable();
			report.Content.Table.Rows.Add(row);

			// The export width is 500. The absolute cell takes 100, and the percentage cells split
			// the remaining 400 as 100 and 300.
			string html = Render(new GdiReportExporter().Export(report, 500, Path.GetTempPath(), "img/"));
			// The < and > are HTML-encoded, and the line break becomes a br tag.
			Assert.Contains("Head &lt;1&gt;<br>line two", html);
			// Taking out spaces and uppercasing lets the patterns ignore spacing and case in the
			// markup.
			string flat = html.Replace(" ", "").ToUpper();
			Assert.Matches("WIDTH:100;[^>]*>FIXED<", flat);
			Assert.Matches("WIDTH:100;[^>]*>QUARTER<", flat);
			Assert.Matches("WIDTH:300;[^>]*>REST<", flat);
			// CSS padding lists top, right, bottom, left, so SetMargins(2, 3, 4, 5) arrives as top
			// 4, right 3, bottom 5, left 2. The background (10, 200, 5) appears as #0AC805.
			Assert.Matches("COLOR:#000000;BACKGROUND-COLOR:#0AC805;BORDER:1SOLID#FF0000;PADDING:4352;[^>]*>FIXED<", flat);
			Assert.Matches("BORDER-STYLE:SOLID;BORDER-WIDTH:1211;BORDER-COLOR:#000000;PADDING:0;[^>]*>QUARTER<", flat);
		}

		[Fact]
		public void PicturesAreSavedInTheImageFolderUnderTheirSourceName()
		{
			// A new folder for each run means the file count below sees only this export.
			string dir = Path.Combine(Path.GetTempPath(), "welvara-web-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			ReportRow row = new ReportRow();
			ReportCell picture = new ReportCell();
			picture.Image = new Bitmap(40, 30);
			ReportCell chart = new ReportCell();
			chart.VectorImage = ChartTests.NewBarChart();
			row.Cells.Add(picture);
			row.Cells.Add(chart);
			ReportTable table = new ReportTable();
			table.Rows.Add(row);

			string html = Render(new GdiReportExporter().Export(table, 800, dir, "img/"));
			MatchCollection sources = Regex.Matches(html, "src=\"img/([^\"]+)\"");
			Assert.Equal(2, sources.Count);
			foreach (Match source in sources)
				Assert.True(File.Exists(Path.Combine(dir, source.Groups[1].Value)), source.Value);
			// The bitmap and the chart each give exactly one file, and it is the one named in its
			// img tag.
			Assert.Equal(2, Directory.GetFiles(dir).Length);
			Directory.Delete(dir, true);
		}
	}
}
