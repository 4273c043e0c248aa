/*
 * Tests the Windows Forms side. One test builds a ListViewReport from a ListView, and the other
 * checks that VectorImageControl resizes and repaints its chart. Each one shows a form and pumps
 * messages with Application.DoEvents before checking, so that the selection or the new size has
 * been applied.
 */
using System.Drawing;
using System.Windows.Forms;
using WelvaRa.Drawings;
using WelvaRa.GdiReport;
using WelvaRa.Windows.Controls;
using Xunit;

namespace WelvaRa.Tests
{
	public class WindowsControlsTests
	{
		/// <summary>
		/// Returns the Text of each cell in the row, in order.
		/// </summary>
		static string[] Texts(ReportRow row)
		{
			string[] texts = new string[row.Cells.Count];
			for (int i = 0; i < texts.Length; i++)
				texts[i] = row.Cells[i].Text;
			return texts;
		}

		[Fact]
		public void AListViewReportPrintsTheSelectedItemsOfTheWideColumns()
		{
			using (Form form = new Form())
			{
				ListView list = new ListView();
				list.View = View.Details;
				list.Columns.Add("Name", 100, HorizontalAlignment.Left);
				// At width 10 the Tiny column is left out of the report. Both the header and the
				// footer list only Name, Qty and Note.
				list.Columns.Add("Tiny", 10, HorizontalAlignment.Left);
				list.Columns.Add("Qty", 60, HorizontalAlignment.Right);
				list.Columns.Add("Note", 80, HorizontalAlignment.Center);
				list.Items.Add(new ListViewItem(new string[] { "Pen", "x", "3", "blue" }));
				list.Items.Add(new ListViewItem(new string[] { "Ink", "y", "9", "red" }));
				// Pad has only two subitems, so its Qty and Note come out empty.
				list.Items.Add(new ListViewItem(new string[] { "Pad", "z" }));
				form.Controls.Add(list);
				form.Show();
				list.Items[0].Selected = true;
				list.Items[2].Selected = true;
				Application.DoEvents();

				ListViewReport report = new ListViewReport(list, "Stock", "All shops");
				ReportGroup group = report.Content.Table.Rows[2].Cells[0].Group;
				Assert.Equal(new string[] { "Name", "Qty", "Note" }, Texts(group.Header.Table.Rows[0]));
				Assert.Equal(new string[] { "Name", "Qty", "Note" }, Texts(group.Footer.Table.Rows[0]));
				ReportRowCollection body = group.Content.Table.Rows;
				Assert.Equal(2, body.Count);
				Assert.Equal(new string[] { "Pen", "3", "blue" }, Texts(body[0]));
				Assert.Equal(new string[] { "Pad", "", "" }, Texts(body[1]));
				// The column alignments Left, Right and Center become Near, Far and Center, and
				// the Qty cell keeps its column width of 60.
				Assert.Equal(StringAlignment.Near, body[0].Cells[0].Format.Alignment);
				Assert.Equal(StringAlignment.Far, body[0].Cells[1].Format.Alignment);
				Assert.Equal(StringAlignment.Center, body[0].Cells[2].Format.Alignment);
				Assert.Equal(60, body[0].Cells[1].Width);
				// Two short rows fit on one 400×300 page.
				Assert.Equal(1, ReportTests.PrintAll(report, 400, 300, 20).Count);
				Assert.Equal(1, report.PagePrinted);
			}
		}

		[Fact]
		public void AVectorImageControlRedrawsItsImageAtItsSize()
		{
			using (Form form = new Form())
			{
				form.ClientSize = new Size(600, 400);
				VectorImageControl control = new VectorImageControl();
				PieChart chart = new PieChart();
				chart.Items.Add(new PieChartItem("A", Color.FromArgb(200, 0, 0), 1f, 0));
				control.VectorImage = chart;
				form.Controls.Add(control);
				form.Show();
				control.Size = new Size(350, 250);
				Application.DoEvents();
				// Resizing the control sets the chart's own Width and Height to the new size.
				Assert.Equal(350, chart.Width);
				Assert.Equal(250, chart.Height);
				Bitmap painted = new Bitmap(350, 250);
				control.DrawToBitmap(painted, new Rectangle(0, 0, 350, 250));
				Assert.True(ChartTests.HasColor(painted, Color.FromArgb(200, 0, 0)));
				// Shrinking to 0×0 and redrawing only has to complete without throwing.
				control.Size = new Size(0, 0);
				control.RedrawImage();
			}
		}
	}
}
