/*
 * Draws a bar chart onto a GDI+ Graphics and moves its settings to and from a typed BarChartData
 * dataset. Each BarChartItem is one group on the x-axis and holds a value for each BarChartBar,
 * keyed by the bar object. A bar either starts a new column or, with StackOnPreviousBar, sits on
 * the previous bar's column. DrawToGraphics lays out the title, legend, axis labels and plot area,
 * then derives the value range, tick step and bar width from the data. The measured title and
 * label sizes it stores feed the Width and Height setters.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WelvaRa.Drawings
{
	public class BarChart : IVectorImage
	{
		public int Width {
			get { return width; }
			set {
				// titleHeight, xLabelHeight and yLabelWidth are set only by DrawToGraphics, so
				// before the first draw they are 0 and the minimum comes from the legend and
				// padding alone.
				int min_width = LegendWidth + YAxisLabelPadding + yLabelWidth + 60;
				width = Math.Max(value, min_width);
			}
		}
		public int Height {
			get { return height; }
			set {
				int min_height = titleHeight + XAxisLabelPadding + xLabelHeight + 50;
				height = Math.Max(value, min_height);
			}
		}
		public String Name = "";
		private int width = 300;
		private int height = 200;
		public int LegendWidth = 100;
		public float BorderWidth = 1.0f;
		public Color BackgroundColor = Color.White;
		public Color TextColor = Color.Black;
		public Font Font = new Font("Tahoma", 8);
		public ArrayList Items = new ArrayList();
		public ArrayList Bars = new ArrayList();
		public string YAxisLabel = "";
		public string XAxisLabel = "";
		/// <summary>
		/// YAxisLabelScale is overwritten by the first draw when it is 0, so later draws reuse that
		/// step.
		/// </summary>
		public int YAxisLabelScale = 10; //Value step between y-axis ticks (0 = automatic)
		public int YAxisLabelPadding = 20;
		public int XAxisLabelPadding = 20;
		public bool XAxisLabelVertical = false;
		public bool ShowXAxisGrid = true;
		public int BarWidth = 0;

		private int titleHeight = 0;
		private int xLabelHeight = 0;
		private int yLabelWidth = 0;

		public BarChart()
		{
		}
		public BarChart(BarChartData ds)
		{
			LoadFromDataSet(ds);
		}
		/// <summary>
		/// DrawToGraphics reads and casts every bar's value for every item, so each item needs an
		/// entry per bar; this adds 0 for any bar an item lacks and keeps existing values.
		/// </summary>
		public void AssignBarsToItems()
		{
			foreach (BarChartItem item in Items)
			{
				foreach (BarChartBar bar in Bars)
				{
					if (!item.Values.Contains(bar))
					{
						item.Values.Add(bar, 0);
					}
				}
			}
		}
		public void DrawToGraphics(System.Drawing.Graphics g)
		{
			DrawToGraphics(g, 0, 0);
		}
		public void DrawToGraphics(Graphics g, int locx, int locy)
		{
			SizeF size = g.MeasureString("0", Font);
			g.FillRectangle(new SolidBrush(BackgroundColor), locx, locy, Width, Height);
			Color GridColor = Color.FromArgb(64, TextColor.R, TextColor.G, TextColor.B);
			StringFormat sfc = new StringFormat();
			sfc.Alignment = StringAlignment.Center;
			// This text is drawn over the whole area right after the background, so everything
			// drawn later lies on top of it.
			g.DrawString("S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  ", new Font("Tahoma", 80, GraphicsUnit.Pixel), new SolidBrush(Color.LightGray), new RectangleF(locx, locy, Width, Height), sfc);

			StringFormat sft = new StringFormat();
			sft.Alignment = StringAlignment.Center;
			SizeF titleSize = g.MeasureString(Name, Font, Width, sft);
			g.DrawString(Name, Font, new SolidBrush(TextColor),
				new RectangleF(locx, locy, Width, titleSize.Height), sft);
			titleHeight = (int)titleSize.Height;

			// The legend takes the rightmost LegendWidth pixels. Each entry has a 12-pixel swatch
			// and a name wrapped to LegendWidth - 15, so a narrower legend is skipped.
			if (LegendWidth > 15) {
				int y;
				y = (int)titleSize.Height + locy;
				g.DrawString("Legend :", Font, new SolidBrush(TextColor),
					new RectangleF(Width - LegendWidth + locx, y, LegendWidth, size.Height));
				y += (int)size.Height;

				foreach (BarChartBar bar in Bars) {
					SizeF nameSize = g.MeasureString(bar.Name, Font, LegendWidth - 15);
					g.DrawString(bar.Name, Font, new SolidBrush(TextColor),
						new RectangleF(Width - LegendWidth + 15 + locx, y, LegendWidth - 15, nameSize.Height)
					);

					if (bar.UseHatchStyle) {
						g.FillRectangle(new HatchBrush(bar.Style, TextColor, bar.Color),
							Width - LegendWidth + locx, y + 2, 12, (int)size.Height - 3);
					}
					else {
						g.FillRectangle(new SolidBrush(bar.Color),
							Width - LegendWidth + locx, y + 2, 12, (int)size.Height - 3);
					}
					g.DrawRectangle(new Pen(new SolidBrush(TextColor)),
						Width - LegendWidth + locx, y + 2, 12, (int)size.Height - 3);

					// y advances by the wrapped name height, so a long name pushes later entries
					// down.
					y += (int)nameSize.Height;
				}
			}

			// rcs is the area below the title, left of the legend with a 10-pixel gap. The y-axis
			// label and x-axis label are placed inside it.
			Rectangle rcs = new Rectangle(locx, (int)titleSize.Height + locy,
				Width - LegendWidth - 10, Height - (int)titleSize.Height);
			StringFormat sfd = new StringFormat();
			sfd.Alignment = StringAlignment.Center;
			// The label is measured using the area's height as its layout width because it is
			// drawn vertically. The measured Height then acts as the horizontal width it occupies.
			SizeF yLabelSize = g.MeasureString(YAxisLabel, Font, rcs.Height, sfd);
			sfd.FormatFlags = StringFormatFlags.DirectionVertical;
			g.DrawString(YAxisLabel, Font, new SolidBrush(TextColor),
				new RectangleF(rcs.X, rcs.Y, yLabelSize.Height, rcs.Height), sfd);
			yLabelWidth = (int)yLabelSize.Height;

			StringFormat sfe = new StringFormat();
			sfe.Alignment = StringAlignment.Center;
			SizeF xLabelSize = g.MeasureString(XAxisLabel, Font, rcs.Width, sfe);
			g.DrawString(XAxisLabel, Font, new SolidBrush(TextColor),
				new RectangleF(rcs.X, rcs.Bottom - xLabelSize.Height, rcs.Width, xLabelSize.Height), sfe);
			xLabelHeight = (int)xLabelSize.Height;

			// rc is the plot area: right of the y label and its tick-text padding, above the x
			// label and the item-name padding.
			Rectangle rc = new Rectangle((int)yLabelSize.Height + YAxisLabelPadding + 3 + rcs.X, rcs.Y,
				rcs.Width - (int)yLabelSize.Height - YAxisLabelPadding,
				rcs.Height - (int)xLabelSize.Height - XAxisLabelPadding);

			int ChartMin = Int32.MaxValue;
			int ChartMax = Int32.MinValue;
			int runMin;
			int runMax;
			// Each column's extent counts its stacked run. For example, with A unstacked at 3 and
			// B stacked at 4, the run reaches 7. The second loop also counts each unstacked value
			// alone.
			foreach (BarChartItem item in Items)
			{
				runMin = 0;
				runMax = 0;
				foreach (BarChartBar bar in Bars)
				{
					if (bar.StackOnPreviousBar)
					{
						runMin += (int)item.Values[bar];
						runMax += (int)item.Values[bar];
					}
					else
					{
						ChartMin = Math.Min(runMin, ChartMin);
						ChartMax = Math.Max(runMax, ChartMax);

						runMin = (int)item.Values[bar];
						runMax = (int)item.Values[bar];

					}
				}
				ChartMin = Math.Min(runMin, ChartMin);
				ChartMax = Math.Max(runMax, ChartMax);

				foreach (BarChartBar bar in Bars)
				{
					if (!bar.StackOnPreviousBar)
					{
						ChartMin = Math.Min(ChartMin, (int)item.Values[bar]);
						ChartMax = Math.Max(ChartMax, (int)item.Values[bar]);
					}
				}
			}
			// The range is widened to include 0 so bars always grow from a visible zero line.
			ChartMin = ChartMin > 0 ? 0 : ChartMin;
			ChartMax = ChartMax < 0 ? 0 : ChartMax;

			int tenMult;
			if (YAxisLabelScale == 0)
			{
				tenMult = 1;
				// tenMult becomes the largest power of ten not above ChartMax. For example, 345
				// gives 100 and 7 gives 1. The step is about a tenth of ChartMax rounded up to
				// that power, and never below 1.
				while (ChartMax >= tenMult * 10)
					tenMult *= 10;
				int roundedMax = Lib.RoundToNearest(ChartMax, tenMult, "ceil");
				YAxisLabelScale = Math.Max(1, roundedMax / 10);
			}
			ChartMin = Lib.RoundToNearest(ChartMin, YAxisLabelScale, "floor");
			ChartMax = Lib.RoundToNearest(ChartMax, YAxisLabelScale, "ceil");
			// With no items or only zero values the range is empty, so it is given one step.
			if (ChartMax == ChartMin)
				ChartMax += YAxisLabelScale;

			// valPerPixel is value units per pixel of plot height. Dividing a value by it gives a
			// height in pixels.
			float valPerPixel = (float)(ChartMax - ChartMin) / rc.Height;

			StringFormat sfx = new StringFormat();
			sfx.Alignment = StringAlignment.Far;

			g.DrawLine(new Pen(new SolidBrush(TextColor), 1), new Point(rc.X, rc.Y), new Point(rc.X, rc.Bottom));
			int y0 = rc.Bottom;
			// y0 is the pixel row of the current tick. It is computed at the end of each pass for
			// the next tick, so the first tick sits on rc.Bottom.
			for (int yaxis = ChartMin; yaxis <= ChartMax; yaxis += YAxisLabelScale)
			{
				if (ShowXAxisGrid)
					g.DrawLine(new Pen(new SolidBrush(GridColor), 1), new Point(rc.X, y0), new Point(rc.Right, y0));
				g.DrawLine(new Pen(new SolidBrush(TextColor), 1), new Point(rc.X - 3, y0), new Point(rc.X, y0));
				g.DrawString(yaxis.ToString(), Font, new SolidBrush(TextColor),
					new RectangleF(rc.X - YAxisLabelPadding - 3, y0 - size.Height / 2, YAxisLabelPadding, size.Height), sfx);
				y0 = rc.Bottom - (int)((yaxis - ChartMin + YAxisLabelScale) / valPerPixel);
			}
			g.DrawLine(new Pen(new SolidBrush(TextColor), 1), new Point(rc.X, rc.Bottom), new Point(rc.Right, rc.Bottom));


			int barWidth = BarWidth;
			// charts counts bar slots. There is half a slot before each item and half after. Each
			// unstacked bar adds a slot, and so does a stacked bar whose sign differs from the bar
			// below it. Zero counts as not positive. For example, one item with A at 3 and stacked
			// B at 4 gives 0.5 + 1 + 0.5 = 2 slots, so each bar is half of rc.Width.
			if (BarWidth == 0)
			{
				float charts = 0.5f;
				foreach (BarChartItem item in Items)
				{
					bool firstBar = true;
					bool isPositive = true;
					foreach (BarChartBar bar in Bars)
					{
						if (bar.StackOnPreviousBar && !firstBar)
						{
							if (isPositive != ((int)item.Values[bar] > 0))
								charts++;
						}
						else
							charts++;
						isPositive = (int)item.Values[bar] > 0;
						firstBar = false;
					}
					charts += 0.5f;
				}
				barWidth = (int)(rc.Width / charts);
			}
			// x starts half a bar left of the plot. Each unstacked bar moves x right by one bar
			// before drawing, so the first bar begins half a bar in.
			int x = (int)(-0.5f * barWidth) + rc.X;
			// y1 is the height in pixels of the zero line above rc.Bottom. All bar rectangles are
			// placed relative to it.
			int y1 = (int)((0 - ChartMin) / valPerPixel);

			StringFormat sfy = new StringFormat();
			sfy.Alignment = sfe.Alignment;
			if (XAxisLabelVertical)
				sfy.FormatFlags = StringFormatFlags.DirectionVertical;

			StringFormat sfv = new StringFormat();
			sfv.FormatFlags = StringFormatFlags.DirectionVertical;

			foreach (BarChartItem item in Items)
			{
				bool firstBar = true;
				int prevVal = 0;
				int runTotal = 0;
				int halfX = x + barWidth / 2;
				foreach (BarChartBar bar in Bars)
				{
					int val = (int)item.Values[bar];
					if (bar.StackOnPreviousBar && !firstBar)
					{
						// A stacked value of the opposite sign to the previous bar moves to a new
						// column instead of overlapping it, matching the slot count above.
						if ((prevVal > 0) != (val > 0)) { x += barWidth; }
						// This is the top of the stacked piece, measured from the zero line: the
						// run total so far, raised by the value only when it is positive.
						int top = (int)(((val > 0 ? val : 0) + runTotal) / valPerPixel);
						// For example, with runTotal 3 and val 4 the piece spans 3 to 7. With val
						// -2 it spans 1 to 3 in the new column, since top is 3 and the height is
						// 2.
						runTotal += val;
						int barHeight = (int)Math.Abs(val / valPerPixel);
						if (bar.UseHatchStyle)
						{
							g.FillRectangle(new HatchBrush(bar.Style, TextColor, bar.Color),
								x, rc.Bottom - top - y1, barWidth, barHeight);
						}
						else
						{
							g.FillRectangle(new SolidBrush(bar.Color),
								x, rc.Bottom - top - y1, barWidth, barHeight);
						}
						g.DrawRectangle(new Pen(new SolidBrush(TextColor)),
							x, rc.Bottom - top - y1, barWidth, barHeight);
						if (bar.ShowValueOnBar)
						{
							g.DrawString(" " + val.ToString(), Font,
							new SolidBrush(Lib.GetGrayScaleContrastColor(bar.Color)),
							new RectangleF(x, rc.Bottom - top - y1, barWidth, barHeight), sfv);
						}
					}
					else
					{
						x += barWidth;
						// An unstacked bar resets the run, so later stacked bars build on its
						// value.
						runTotal = val;
						// Positive heights extend up from the zero line. For negative heights the
						// rectangle starts at the zero line and extends down by the absolute
						// height.
						int barHeight = (int)(val / valPerPixel);
						if (bar.UseHatchStyle)
						{
							g.FillRectangle(new HatchBrush(bar.Style, TextColor, bar.Color),
								x, rc.Bottom - y1 - (barHeight > 0 ? barHeight : 0), barWidth,
								Math.Abs(barHeight)
							);
						}
						else
						{
							g.FillRectangle(new SolidBrush(bar.Color),
								x, rc.Bottom - y1 - (barHeight > 0 ? barHeight : 0), barWidth,
								Math.Abs(barHeight)
							);
						}
						g.DrawRectangle(new Pen(new SolidBrush(TextColor)),
							x, rc.Bottom - y1 - (barHeight > 0 ? barHeight : 0), barWidth,
							Math.Abs(barHeight)
						);
						if (bar.ShowValueOnBar)
						{
							g.DrawString(" " + val.ToString(), Font,
							new SolidBrush(Lib.GetGrayScaleContrastColor(bar.Color)),
							new RectangleF(x, rc.Bottom - y1 - (barHeight > 0 ? barHeight : 0), barWidth,
							Math.Abs(barHeight)), sfv);
						}
					}
					prevVal = val;
					firstBar = false;
				}
				// Half a bar of gap follows each item. The item name spans from the middle of its
				// first bar to past its last bar.
				x += (int)(barWidth * .5);
				g.DrawString(item.Name, Font, new SolidBrush(TextColor),
					new RectangleF(halfX, rc.Bottom, (x - halfX) + barWidth, XAxisLabelPadding), sfy);
			}
			// When the range goes below zero, the zero line is drawn last so it lies over the
			// bars.
			if (ChartMin < 0)
				g.DrawLine(new Pen(new SolidBrush(TextColor), 1), new Point(rc.X, rc.Bottom - (int)(-ChartMin / valPerPixel)), new Point(rc.Right, rc.Bottom - (int)(-ChartMin / valPerPixel)));
			if (BorderWidth > 0)
				g.DrawRectangle(new Pen(new SolidBrush(TextColor), BorderWidth), locx, locy, Width - 1, Height - 1);
		}

		private void LoadFromDataSet(BarChartData ds)
		{
			// Settings load only when the first ChartType row names this class's type and a
			// BarChart row exists. Otherwise every field keeps its default.
			if (ds.ChartType.Rows.Count > 0 && ((BarChartData.ChartTypeRow) ds.ChartType.Rows[0]).Type == this.GetType().ToString() && ds.BarChart.Rows.Count > 0)
			{
				BarChartData.BarChartRow bcdr = (BarChartData.BarChartRow) ds.BarChart.Rows[0];
				Name = bcdr.Name;
				LegendWidth = bcdr.LegendWidth;
				BorderWidth = bcdr.BorderWidth;
				BackgroundColor = Color.FromArgb(bcdr.BackgroundColor);
				TextColor = Color.FromArgb(bcdr.TextColor);
				Font = Lib.ParseFont(bcdr.Font, bcdr.FontStyle);
				YAxisLabel = bcdr.YAxisLabel;
				XAxisLabel = bcdr.XAxisLabel;
				YAxisLabelScale = bcdr.YAxisLabelScale;
				YAxisLabelPadding = bcdr.YAxisLabelPadding;
				XAxisLabelPadding = bcdr.XAxisLabelPadding;
				// Width and Height go through their setters after the legend and paddings, so
				// values below the minimums of the loaded settings are raised.
				Width = bcdr.Width;
				Height = bcdr.Height;
				XAxisLabelVertical = bcdr.XAxisLabelVertical;
				ShowXAxisGrid = bcdr.ShowXAxisGrid;
				BarWidth = bcdr.BarWidth;

				BarChartData.BarChartBarRow[] bars = bcdr.GetBarChartBarRows();
				// Bars are rebuilt before items because each BarChartItem is built against this
				// Bars list.
				Bars.Clear();
                foreach (var t in bars)
                {
                    Bars.Add(new BarChartBar(t));
                }

				BarChartData.BarChartItemRow[] items = bcdr.GetBarChartItemRows();
				Items.Clear();
				foreach (BarChartData.BarChartItemRow icdr in items)
					Items.Add(new BarChartItem(icdr, Bars));
			}
		}

		/// <summary>
		/// The type string written here is the one LoadFromDataSet checks. Each bar and item row is
		/// linked to the chart row through BarChartRow. Item rows are saved together with the Bars
		/// list.
		/// </summary>
		public DataSet SaveToDataSet()
		{
			BarChartData ds = new BarChartData();
			BarChartData.ChartTypeRow catdr = ds.ChartType.NewChartTypeRow();
			ds.ChartType.Rows.Add(catdr);
			catdr.Type = this.GetType().ToString();
			catdr.DsType = ds.GetType().ToString();

			BarChartData.BarChartRow bcdr = ds.BarChart.NewBarChartRow();
			ds.BarChart.Rows.Add(bcdr);
			bcdr.Name = this.Name;
			bcdr.Width = this.Width;
			bcdr.Height = this.Height;
			bcdr.LegendWidth = this.LegendWidth;
			bcdr.BorderWidth = this.BorderWidth;
			bcdr.BackgroundColor = this.BackgroundColor.ToArgb();
			bcdr.TextColor = this.TextColor.ToArgb();
			bcdr.Font = this.Font.ToString();
			bcdr.FontStyle = (int) this.Font.Style;
			bcdr.YAxisLabel = this.YAxisLabel;
			bcdr.XAxisLabel = this.XAxisLabel;
			bcdr.YAxisLabelScale = this.YAxisLabelScale;
			bcdr.YAxisLabelPadding = this.YAxisLabelPadding;
			bcdr.XAxisLabelPadding = this.XAxisLabelPadding;
			bcdr.XAxisLabelVertical = this.XAxisLabelVertical;
			bcdr.ShowXAxisGrid = this.ShowXAxisGrid;
			bcdr.BarWidth = this.BarWidth;
			BarChartData.BarChartBarRow barRow;
			foreach (BarChartBar bar in Bars)
			{
				barRow = ds.BarChartBar.NewBarChartBarRow();
				ds.BarChartBar.Rows.Add(barRow);
				barRow.BarChartRow = bcdr;
				bar.SaveToDataRow(barRow);
			}
			BarChartData.BarChartItemRow itemRow;
			foreach (BarChartItem item in Items)
			{
				itemRow = ds.BarChartItem.NewBarChartItemRow();
				ds.BarChartItem.Rows.Add(itemRow);
				itemRow.BarChartRow = bcdr;
				item.SaveToDataRow(itemRow, Bars);
			}
			return ds;
		}
	}

	/// <summary>
	/// One data series. Its object is the key of each item's value, and it carries how the series
	/// is filled, stacked and labelled.
	/// </summary>
	public class BarChartBar
	{
		public String Name = "";
		public Color Color = Color.Red;
		public HatchStyle Style = HatchStyle.BackwardDiagonal;
		public bool UseHatchStyle = false;
		public bool StackOnPreviousBar = false;
		public bool ShowValueOnBar = true;

		public BarChartBar()
		{ }
		public BarChartBar(string name, Color color, bool stack, bool showval)
		{
			Name = name;
			Color = color;
			StackOnPreviousBar = stack;
			ShowValueOnBar = showval;
		}
		/// <summary>
		/// Only this constructor turns on UseHatchStyle. The other constructors keep the solid
		/// fill.
		/// </summary>
		public BarChartBar(string name, Color color, HatchStyle style, bool stack, bool showval)
		{
			UseHatchStyle = true;
			Name = name;
			Color = color;
			Style = style;
			StackOnPreviousBar = stack;
			ShowValueOnBar = showval;
		}
		internal BarChartBar(BarChartData.BarChartBarRow dr)
		{
			LoadFromDataSet(dr);
		}
		private void LoadFromDataSet(BarChartData.BarChartBarRow dr)
		{
			Name = dr.Name;
			Color = Color.FromArgb(dr.Color);
			// The hatch style is kept in the row as an int and cast back here; SaveToDataRow
			// writes it the same way.
			Style = (HatchStyle)dr.Style;
			UseHatchStyle = dr.UseHatchStyle;
			StackOnPreviousBar = dr.StackOnPreviousBar;
			ShowValueOnBar = dr.ShowValueOnBar;
		}
		internal void SaveToDataRow(BarChartData.BarChartBarRow dr)
		{
			dr.Name = Name;
			dr.Color = Color.ToArgb();
			dr.Style = (int)Style;
			dr.UseHatchStyle = UseHatchStyle;
			dr.StackOnPreviousBar = StackOnPreviousBar;
			dr.ShowValueOnBar = ShowValueOnBar;
		}
	}
}
