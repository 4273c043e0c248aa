/*
 * Builds a three-row sales DataSet and turns it into a bar chart. The chart is written to XML and
 * read back, and only the reloaded copy is used after that: saved as a PNG, inserted as a row into
 * a report built from the DataSet, and shown beside a ListView in a form. The report is printed
 * page by page to PNG files, saved as XML and exported to HTML with its images under img. The
 * ListView's selected rows are then printed through ListViewReport, and the page counts of both
 * prints are summed for the closing message.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.UI;
using System.Windows.Forms;
using WelvaRa.Drawings;
using WelvaRa.GdiReport;
using WelvaRa.Web;
using WelvaRa.Windows.Controls;

namespace WelvaRa.Example
{
	/// <summary>
	/// A caller of the library: charts a small DataSet, prints it as a report, saves and exports the
	/// report, and prints a ListView of the same data. Usage: WelvaRaExample.exe OUTDIR
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			// With no argument the output goes to "out". Creating out/img also creates out, and
			// the HTML export refers to its images as "img/", so report.html only finds them when
			// it sits in outDir.
			string outDir = args.Length > 0 ? args[0] : "out";
			Directory.CreateDirectory(Path.Combine(outDir, "img"));

			DataSet ds = new DataSet("Shop");
			DataTable sales = ds.Tables.Add("Sales");
			sales.Columns.Add("Region");
			sales.Columns.Add("Q1", typeof(int));
			sales.Columns.Add("Q2", typeof(int));
			sales.Rows.Add("North", 40, 30);
			sales.Rows.Add("South", -15, 25);
			sales.Rows.Add("East", 20, 35);

			// The bar chart has one bar per quarter and one item per region.
			BarChart chart = new BarChart();
			chart.Name = "Sales by region";
			chart.Width = 500;
			chart.Height = 300;
			Color[] colors = { Color.SteelBlue, Color.Orange };
			// Column 0 is Region, so q starts at 1. Column q becomes bar q-1 with colour q-1,
			// which means colors needs one entry for each quarter column.
			for (int q = 1; q < sales.Columns.Count; q++)
				chart.Bars.Add(new BarChartBar(sales.Columns[q].ColumnName, colors[q - 1], false, false));
			foreach (DataRow row in sales.Rows)
			{
				BarChartItem item = new BarChartItem(row[0].ToString());
				// The (int) unboxing works because Q1 and Q2 were declared as int columns.
				for (int q = 1; q < sales.Columns.Count; q++)
					item.Values.Add(chart.Bars[q - 1], (int) row[q]);
				chart.Items.Add(item);
			}
			string chartXml = Path.Combine(outDir, "chart.xml");
			chart.SaveToDataSet().WriteXml(chartXml);
			// Reading the chart back from the file means the PNG, the report cell and the form all
			// show what survived the XML round trip, not the chart object built above.
			IVectorImage loaded = ChartLib.GetChartFromDataSet(chartXml);
			using (Bitmap bmp = new Bitmap(loaded.Width, loaded.Height))
			{
				using (Graphics g = Graphics.FromImage(bmp))
					loaded.DrawToGraphics(g, 0, 0);
				bmp.Save(Path.Combine(outDir, "chart.png"), ImageFormat.Png);
			}

			Report report = new Report();
			report.PageHeader.Text = "Shop sales";
			report.PageHeader.Format.Alignment = StringAlignment.Far;
			report.Content = new ReportCell(ds);
			ReportRow chartRow = new ReportRow();
			ReportCell chartCell = new ReportCell();
			chartCell.VectorImage = loaded;
			chartCell.ImageSizeMode = ReportCellImageSizeMode.BestFit;
			chartRow.Cells.Add(chartCell);
			// A cell built from a DataSet holds its first table in row 2 (ReportTests finds it
			// there), so inserting at 2 puts the chart ahead of the Sales table.
			report.Content.Table.Rows.Insert(2, chartRow);
			int pages = PrintPages(report, Path.Combine(outDir, "report"));
			report.SaveToDataSet().WriteXml(Path.Combine(outDir, "report.xml"));

			StringWriter html = new StringWriter();
			// Export takes the report width, the folder the images are written to and the URL
			// prefix the img tags use. The returned control is rendered into the StringWriter.
			new GdiReportExporter().Export(report, 600, Path.Combine(outDir, "img"), "img/").RenderControl(new HtmlTextWriter(html));
			File.WriteAllText(Path.Combine(outDir, "report.html"), "<html><body>" + html + "</body></html>");

			using (Form form = new Form())
			{
				form.ClientSize = new Size(800, 320);
				ListView list = new ListView();
				list.View = View.Details;
				list.Bounds = new Rectangle(0, 0, 290, 320);
				foreach (DataColumn col in sales.Columns)
					list.Columns.Add(col.ColumnName, 90, col.DataType == typeof(int) ? HorizontalAlignment.Right : HorizontalAlignment.Left);
				foreach (DataRow row in sales.Rows)
					list.Items.Add(new ListViewItem(Array.ConvertAll(row.ItemArray, v => v.ToString())));
				VectorImageControl chartControl = new VectorImageControl();
				chartControl.VectorImage = loaded;
				chartControl.Bounds = new Rectangle(295, 0, 500, 320);
				form.Controls.Add(list);
				form.Controls.Add(chartControl);
				form.Show();
				// This selects every region except South, whose Q1 is -15. The form is shown and
				// messages are pumped before ListViewReport reads the list, the same order
				// WindowsControlsTests uses.
				foreach (ListViewItem item in list.Items)
					item.Selected = item.SubItems[1].Text != "-15";
				Application.DoEvents();
				pages += PrintPages(new ListViewReport(list, "Sales", "Regions with no loss"), Path.Combine(outDir, "listview"));
			}
			Console.WriteLine("Wrote chart.xml, chart.png, report.xml, report.html and " + pages + " page(s) to " + outDir);
		}

		/// <summary>
		/// Prints every page of the report on an A4 page at 100 units an inch, with its preferred
		/// margins.
		/// </summary>
		static int PrintPages(Report report, string prefix)
		{
			SizeF a4 = new SizeF(827, 1169);
			// The margin rectangle takes its left and top from the preferred margins and is
			// narrowed by both margins on each axis. For example, margins of 50 on every side give
			// (50, 50, 727, 1069).
			RectangleF margins = new RectangleF(report.PreferredPaperLeftMargin, report.PreferredPaperTopMargin,
				a4.Width - report.PreferredPaperLeftMargin - report.PreferredPaperRightMargin,
				a4.Height - report.PreferredPaperTopMargin - report.PreferredPaperBottomMargin);
			ReportPageInfo pageInfo = new ReportPageInfo(a4, margins);
			bool more = true;
			// DrawToGraphics draws one page onto a fresh bitmap and returns true while pages
			// remain. The same pageInfo is passed on every call.
			while (more)
			{
				using (Bitmap page = new Bitmap((int) a4.Width, (int) a4.Height))
				{
					using (Graphics g = Graphics.FromImage(page))
						more = report.DrawToGraphics(g, pageInfo);
					// PagePrinted is read after the draw. At the end it equals the number of pages
					// drawn, as ReportTests checks.
					page.Save(prefix + "-" + report.PagePrinted + ".png", ImageFormat.Png);
				}
			}
			return report.PagePrinted;
		}
	}
}
