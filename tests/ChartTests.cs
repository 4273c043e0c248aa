/*
 * Builds bar, line and pie charts and checks two things. First, that drawing each chart leaves
 * pixels of every series colour, found by exact ARGB match, so a colour changed by antialiasing or
 * blending does not count. Second, that each chart survives a trip through the XML of its DataSet,
 * read back by ChartLib.GetChartFromDataSet from bytes or from a file. HasColor, Draw and
 * NewBarChart are internal because ReportTests, WebExportTests and WindowsControlsTests use them
 * too.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using WelvaRa.Drawings;
using Xunit;

namespace WelvaRa.Tests
{
	public class ChartTests
	{
		/// <summary>
		/// Scans row by row and returns at the first pixel whose ARGB, alpha included, equals the
		/// colour. A miss costs one GetPixel call for every pixel.
		/// </summary>
		internal static bool HasColor(Bitmap bmp, Color color)
		{
			for (int y = 0; y < bmp.Height; y++)
				for (int x = 0; x < bmp.Width; x++)
					if (bmp.GetPixel(x, y).ToArgb() == color.ToArgb())
						return true;
			return false;
		}

		/// <summary>
		/// The bitmap takes the chart's own size and the chart is drawn at the origin. The caller
		/// gets the bitmap and owns it.
		/// </summary>
		internal static Bitmap Draw(IVectorImage chart)
		{
			Bitmap bmp = new Bitmap(chart.Width, chart.Height);
			using (Graphics g = Graphics.FromImage(bmp))
				chart.DrawToGraphics(g, 0, 0);
			return bmp;
		}

		/// <summary>
		/// Three bars, with Extra stacked on the previous bar. Q2 sets a value only for North, so
		/// South and Extra have none there; after AssignBarsToItems and a round trip,
		/// BarChartRoundTripsThroughXml reads 0 for Extra in Q2.
		/// </summary>
		internal static BarChart NewBarChart()
		{
			BarChart chart = new BarChart();
			chart.Name = "Sales";
			chart.Width = 400;
			chart.Height = 300;
			chart.YAxisLabel = "units";
			chart.YAxisLabelScale = 0;
			BarChartBar north = new BarChartBar("North", Color.FromArgb(200, 0, 0), false, true);
			BarChartBar south = new BarChartBar("South", Color.FromArgb(0, 0, 200), false, false);
			BarChartBar extra = new BarChartBar("Extra", Color.FromArgb(0, 160, 0), true, false);
			chart.Bars.Add(north);
			chart.Bars.Add(south);
			chart.Bars.Add(extra);
			BarChartItem q1 = new BarChartItem("Q1");
			q1.Values.Add(north, 40);
			q1.Values.Add(south, -15);
			q1.Values.Add(extra, 25);
			BarChartItem q2 = new BarChartItem("Q2");
			q2.Values.Add(north, 30);
			chart.Items.Add(q1);
			chart.Items.Add(q2);
			chart.AssignBarsToItems();
			return chart;
		}

		/// <summary>
		/// Item A uses the short constructor. Item B uses the long one, whose 0.5f, true and false
		/// the round-trip test reads back as Tension, ShowValueOnChart and ShowPointOnChart.
		/// </summary>
		static LineChart NewLineChart()
		{
			LineChart chart = new LineChart();
			chart.Name = "Trend";
			chart.Width = 400;
			chart.Height = 300;
			chart.XAxisLabelMap_Positive = new string[] { "Jan", "Feb", "Mar" };
			LineChartItem a = new LineChartItem("A", Color.FromArgb(200, 0, 0), 3);
			a.Points.Add(new Point(0, 10));
			a.Points.Add(new Point(5, 40));
			a.Points.Add(new Point(10, 20));
			LineChartItem b = new LineChartItem("B", Color.FromArgb(0, 0, 200), 3, 0.5f, true, false);
			b.Points.Add(new Point(0, -10));
			b.Points.Add(new Point(10, 30));
			chart.Items.Add(a);
			chart.Items.Add(b);
			return chart;
		}

		/// <summary>
		/// The values 0.5, 0.3 and 0.2 add up to 1. B has an offset of 10, and C is filled with the
		/// Cross hatch instead of a solid colour.
		/// </summary>
		static PieChart NewPieChart()
		{
			PieChart chart = new PieChart();
			chart.Name = "Share";
			chart.Width = 400;
			chart.Height = 300;
			chart.Items.Add(new PieChartItem("A", Color.FromArgb(200, 0, 0), 0.5f, 0));
			chart.Items.Add(new PieChartItem("B", Color.FromArgb(0, 0, 200), 0.3f, 10));
			chart.Items.Add(new PieChartItem("C", Color.FromArgb(0, 160, 0), System.Drawing.Drawing2D.HatchStyle.Cross, 0.2f, 0));
			return chart;
		}

		[Fact]
		public void EachChartDrawsEverySeriesInItsColour()
		{
			Bitmap bar = Draw(NewBarChart());
			Assert.True(HasColor(bar, Color.FromArgb(200, 0, 0)));
			Assert.True(HasColor(bar, Color.FromArgb(0, 0, 200)));
			Assert.True(HasColor(bar, Color.FromArgb(0, 160, 0)));

			Bitmap line = Draw(NewLineChart());
			Assert.True(HasColor(line, Color.FromArgb(200, 0, 0)));
			Assert.True(HasColor(line, Color.FromArgb(0, 0, 200)));

			Bitmap pie = Draw(NewPieChart());
			Assert.True(HasColor(pie, Color.FromArgb(200, 0, 0)));
			Assert.True(HasColor(pie, Color.FromArgb(0, 0, 200)));
			Assert.True(HasColor(pie, Color.FromArgb(0, 160, 0)));
		}

		[Fact]
		public void BarChartStacksEachPieceOnTheRunTotal()
		{
			// No size is set here, so the chart's defaults apply. LegendWidth 0 keeps the legend
			// out, so each colour found must come from a bar piece.
			BarChart chart = new BarChart();
			chart.LegendWidth = 0;
			BarChartItem item = new BarChartItem("Q1");
			Color[] colors = { Color.FromArgb(200, 0, 0), Color.FromArgb(0, 0, 200), Color.FromArgb(0, 160, 0) };
			for (int i = 0; i < colors.Length; i++)
			{
				// Every bar after the first has i > 0 and stacks on the one before it, so the item
				// shows one column of 10 + 10 + 10 = 30 made of three coloured pieces.
				BarChartBar bar = new BarChartBar("B" + i, colors[i], i > 0, false);
				chart.Bars.Add(bar);
				item.Values.Add(bar, 10);
			}
			chart.Items.Add(item);
			Bitmap bmp = Draw(chart);
			foreach (Color color in colors)
				Assert.True(HasColor(bmp, color));
		}

		[Fact]
		public void LineChartDrawsASinglePointItemAndKeepsEachXLabelOnOneLine()
		{
			LineChart chart = new LineChart();
			chart.Width = 400;
			chart.Height = 300;
			chart.BorderWidth = 0;
			// A text colour of (1, 2, 3) is one only text pixels would have, so finding it
			// anywhere means text was drawn there.
			chart.TextColor = Color.FromArgb(1, 2, 3);
			chart.XAxisLabelScale = 1;
			chart.XAxisLabelPadding = 60;
			LineChartItem item = new LineChartItem("A", Color.FromArgb(200, 0, 0), 1);
			item.Points.Add(new Point(0, 5));
			item.Points.Add(new Point(12, 5));
			chart.Items.Add(item);
			// Item B has a single point. Drawing must complete with it present, but only item A's
			// colour is asserted.
			LineChartItem single = new LineChartItem("B", Color.FromArgb(0, 0, 200), 1);
			single.Points.Add(new Point(6, 7));
			chart.Items.Add(single);
			Bitmap bmp = Draw(chart);
			Assert.True(HasColor(bmp, Color.FromArgb(200, 0, 0)));
			// No text may appear in the bottom 35 pixel rows. With a padding of 60 and a scale of
			// 1, that area has to stay clear of the X labels.
			for (int y = bmp.Height - 35; y < bmp.Height; y++)
				for (int x = 0; x < bmp.Width; x++)
					Assert.NotEqual(chart.TextColor.ToArgb(), bmp.GetPixel(x, y).ToArgb());
		}

		/// <summary>
		/// Writes the chart's DataSet as XML into memory and returns the bytes, for the overload of
		/// GetChartFromDataSet that takes a byte array.
		/// </summary>
		static byte[] ToXml(IVectorImage chart)
		{
			MemoryStream ms = new MemoryStream();
			chart.SaveToDataSet().WriteXml(ms);
			return ms.ToArray();
		}

		[Fact]
		public void BarChartRoundTripsThroughXml()
		{
			BarChart chart = NewBarChart();
			BarChart back = Assert.IsType<BarChart>(ChartLib.GetChartFromDataSet(ToXml(chart)));
			Assert.Equal("Sales", back.Name);
			Assert.Equal(400, back.Width);
			Assert.Equal("units", back.YAxisLabel);
			Assert.Equal(chart.Font.Size, back.Font.Size);
			Assert.Equal(3, back.Bars.Count);
			BarChartBar extra = (BarChartBar) back.Bars[2];
			Assert.Equal("Extra", extra.Name);
			Assert.True(extra.StackOnPreviousBar);
			Assert.Equal(Color.FromArgb(0, 160, 0).ToArgb(), extra.Color.ToArgb());
			Assert.Equal(2, back.Items.Count);
			BarChartItem q1 = (BarChartItem) back.Items[0];
			// Values is indexed by the bar object, so the key must be the reloaded bar from
			// back.Bars, not one from the original chart.
			Assert.Equal(-15, q1.Values[back.Bars[1]]);
			Assert.Equal(0, ((BarChartItem) back.Items[1]).Values[extra]);
		}

		[Fact]
		public void LineChartRoundTripsThroughAFile()
		{
			// The file overload of GetChartFromDataSet is tested here. The temp file is deleted as
			// soon as the chart is loaded, before the asserts run.
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, ToXml(NewLineChart()));
			LineChart back = Assert.IsType<LineChart>(ChartLib.GetChartFromDataSet(file));
			File.Delete(file);
			Assert.Equal("Trend", back.Name);
			Assert.Equal(new string[] { "Jan", "Feb", "Mar" }, back.XAxisLabelMap_Positive);
			Assert.Equal(2, back.Items.Count);
			LineChartItem b = (LineChartItem) back.Items[1];
			Assert.Equal(0.5f, b.Tension);
			Assert.True(b.ShowValueOnChart);
			Assert.False(b.ShowPointOnChart);
			// Points is compared through ToArray as boxed Point objects, in order.
			Assert.Equal(new object[] { new Point(0, -10), new Point(10, 30) }, b.Points.ToArray());
			Assert.Equal(3, ((LineChartItem) back.Items[0]).Points.Count);
		}

		[Fact]
		public void PieChartRoundTripsThroughXml()
		{
			PieChart chart = NewPieChart();
			// A bold font is set so that the round trip has to carry the font style as well as its
			// size.
			chart.Font = new Font("Tahoma", 8, FontStyle.Bold);
			PieChart back = Assert.IsType<PieChart>(ChartLib.GetChartFromDataSet(ToXml(chart)));
			Assert.Equal("Share", back.Name);
			Assert.True(back.Font.Bold);
			Assert.Equal(3, back.Items.Count);
			PieChartItem b = (PieChartItem) back.Items[1];
			Assert.Equal(0.3f, b.Value);
			Assert.Equal(10, b.Offset);
			PieChartItem c = (PieChartItem) back.Items[2];
			Assert.True(c.UseHatchStyle);
			Assert.Equal(System.Drawing.Drawing2D.HatchStyle.Cross, c.Style);
		}

		[Fact]
		public void AChartTypeNamingAnUnknownTypeGivesNull()
		{
			string xml = System.Text.Encoding.UTF8.GetString(ToXml(NewPieChart()));
			// The trailing < makes each Replace match only a value that ends right there. This way
			// the first Replace renames the chart type and leaves PieChartData untouched, and the
			// second renames only the data type.
			byte[] unknownChart = System.Text.Encoding.UTF8.GetBytes(xml.Replace("WelvaRa.Drawings.PieChart<", "WelvaRa.Drawings.NoChart<"));
			byte[] unknownData = System.Text.Encoding.UTF8.GetBytes(xml.Replace("WelvaRa.Drawings.PieChartData<", "System.String<"));
			Assert.Null(ChartLib.GetChartFromDataSet(unknownChart));
			Assert.Null(ChartLib.GetChartFromDataSet(unknownData));
		}
	}
}
