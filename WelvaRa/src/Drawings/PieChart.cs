/*
 * Renders a pie chart with GDI+ and moves its settings to and from a typed dataset. DrawToGraphics
 * paints, in order, the background, a large banner text, the title, an optional legend column on
 * the right, a shadow pass, the slices with percentage labels, and a border. Each item's Value is
 * a fraction of the whole circle, drawn clockwise from twelve o'clock. SaveToDataSet writes a type
 * row, one chart row and one child row per item; LoadFromDataSet reads them back only when the
 * type row matches this class. Drawing records the title height, which the Height setter then uses
 * as part of its minimum.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WelvaRa.Drawings
{
    /// <summary>
    /// Visual pie chart component
    /// </summary>
    public class PieChart : IVectorImage
    {
        /// <summary>
        /// Chart name to show in title
        /// </summary>
        public string Name = "";
        /// <summary>
        /// Backing field for Width; the setter can only raise what is stored here.
        /// </summary>
        private int width = 300;
        /// <summary>
        /// Width of the chart
        /// </summary>
        public int Width
        {
            get { return width; }
            set { 
                // The floor uses LegendWidth and PiePadding as they are at the moment of
                // assignment; changing them later does not re-clamp. With the defaults, 100 + 40*2
                // + 10 = 190, so setting Width to 150 stores 190.
                int candidate = this.LegendWidth + this.PiePadding * 2 + 10;
                width = Math.Max(value, candidate);
            }
        }
        private int height = 200;
        /// <summary>
        /// Height of the chart
        /// </summary>
        public int Height
        {
            get { return height; }
            set
            {
                // titleHeight stays 0 until the chart has been drawn once, so before that the
                // default floor is 0 + 80 + 10 = 90; after drawing, the measured title height is
                // added.
                int candidate = this.titleHeight + this.PiePadding * 2 + 10;
                height = Math.Max(value, candidate);
            }
        }
        /// <summary>
        /// Pie padding
        /// </summary>
        public int PiePadding = 40;
        /// <summary>
        /// Legend width, set 0 to not show legend
        /// </summary>
        public int LegendWidth = 100;
        /// <summary>
        /// width of the chart border, set 0 to not show border
        /// </summary>
        public float BorderWidth = 1.0F;
        /// <summary>
        /// Shadow depth, set zero to turn it off
        /// </summary>
        public int ShadowDepth = 3;
        /// <summary>
        /// Shadow color
        /// </summary>
        public Color ShadowColor = Color.Silver;
        /// <summary>
        /// Background color
        /// </summary>
        public Color BackgroundColor = Color.White;
        /// <summary>
        /// Text color
        /// </summary>
        public Color TextColor = Color.Black;
        /// <summary>
        /// Text font
        /// </summary>
        public Font Font = new Font("Tahoma", 8.0F);
        /// <summary>
        /// Pie items of class PieChartItem
        /// </summary>
        public ArrayList Items = new ArrayList();

        /// <summary>
        /// Set only by DrawToGraphics from the measured title; read by the Height setter.
        /// </summary>
        private int titleHeight = 0;

        /// <summary>
        /// Create PieChart
        /// </summary>
        public PieChart()
        {
        }

        /// <summary>
        /// Create PieChart from dataset
        /// </summary>
        /// <param name="ds"></param>
        public PieChart(PieChartData ds)
        {
            // Leaves every default in place if the dataset does not describe a PieChart.
            LoadFromDataSet(ds);
        }

        #region IVectorImage Members
        /// <summary>
        /// Draw to Graphics canvas
        /// </summary>
        /// <param name="g"></param>
        public void DrawToGraphics(System.Drawing.Graphics g)
        {
            // Draws with the chart's top-left corner at the canvas origin.
            DrawToGraphics(g, 0, 0);
        }

        /// <summary>
        ///  Draw to Graphics canvas at location locx, locy
        /// </summary>
        /// <param name="g"></param>
        /// <param name="locx"></param>
        /// <param name="locy"></param>
        public void DrawToGraphics(System.Drawing.Graphics g, int locx, int locy)
        {
            // The size of a sample label sets the label offsets, the legend row step and the
            // legend swatch height.
            SizeF ss = g.MeasureString("00.00%", Font);

            // Every element below is offset by locx and locy, so the chart can be placed anywhere
            // on a larger canvas.
            g.FillRectangle(new SolidBrush(BackgroundColor), locx, locy, this.Width, this.Height);
            StringFormat sfm = new StringFormat();
            sfm.Alignment = StringAlignment.Center;
            // A repeated banner string in 80-pixel light gray text, centered and clipped to the
            // chart rectangle, is painted before all other content so that it sits underneath it.
            g.DrawString("S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  ",
                new Font("Tahoma", 80.0F, System.Drawing.GraphicsUnit.Pixel),
                new SolidBrush(Color.LightGray),
                new RectangleF(locx, locy, this.Width,this.Height),
                sfm);

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            // The title is measured with wrapping at the chart width, so a long name can take
            // several lines; the pie is placed below that height.
            SizeF br = g.MeasureString(Name, Font, this.Width, sf);
            g.DrawString(Name, Font, new SolidBrush(TextColor), new RectangleF(locx, locy, this.Width, br.Height), sf);

            titleHeight = (int)br.Height;

            float ly = 0;
            SizeF bt;
            // A legend narrower than 16 pixels is not drawn at all, though LegendWidth is still
            // subtracted from the pie area.
            if (LegendWidth > 15)
            {
                ly = br.Height + locy;
                g.DrawString("Legend :", Font, new SolidBrush(TextColor), new RectangleF(this.Width - LegendWidth + locx, ly, LegendWidth, ss.Height));
                ly += ss.Height;
                foreach (PieChartItem item in Items)
                {
                    // Names wrap within the space right of the 12-pixel swatch and its 3-pixel
                    // gap, and each row advances by the wrapped height.
                    bt = g.MeasureString(item.Name, Font, LegendWidth - 15);
                    g.DrawString(item.Name, Font, new SolidBrush(TextColor), new RectangleF(this.Width - LegendWidth + 15 + locx, ly, LegendWidth - 15, bt.Height));

                    if (item.UseHatchStyle)
                    {
                        g.FillRectangle(new HatchBrush(item.Style, this.TextColor, item.Color), 
                            this.Width - LegendWidth + locx, ly + 2, 12, (int)ss.Height - 3);
                    }
                    else
                    {
                        g.FillRectangle(new SolidBrush(item.Color), this.Width - LegendWidth + locx, ly + 2, 12, (int)ss.Height - 3);
                    }
                    g.DrawRectangle(new Pen(new SolidBrush(TextColor)), this.Width - LegendWidth + locx, ly + 2, 12, (int)ss.Height - 3);
                    ly += bt.Height;
                }
            }

            // Centre of the pie: the middle of the space left of the legend, and the middle of the
            // space below the title.
            Point c = new Point((int)Math.Round((this.Width - LegendWidth) / 2.0) + locx, (int)Math.Round((this.Height - br.Height) / 2.0 + br.Height) + locy);
            {
                // The radius fits the smaller of the half-widths, minus padding. Example with the
                // defaults and a 20-pixel title: c is (100, 110), and the radius is min(100-40,
                // 110-20-40) = 50.
                int radius = (int)Math.Min(c.X - PiePadding - locx, c.Y - br.Height - PiePadding - locy);
                {
                    {
                        // GDI+ measures angles clockwise from the positive x-axis, so -90 starts
                        // the first slice at twelve o'clock.
                        float cstart = -90;
                        float cangle;
                        int coffx;
                        int coffy;
                        int xoff ;
                        int yoff ;
                        float ct;

                        int textpadx;
                        int textpady;
                        // The shadow pass repeats the slice geometry, shifted down and right by
                        // ShadowDepth, so that the slices painted afterwards cover all of it
                        // except that edge.
                        if (ShadowDepth > 0)
                        {
                            foreach (PieChartItem item in Items)
                            {
                                // Items with zero or negative Value are skipped and do not advance
                                // the start angle.
                                if (item.Value > 0 && item.Value != float.NaN)
                                {

                                    // Values are not normalized: 0.25 gives a 90-degree slice, and
                                    // the pie closes only when the positive values add up to 1.
                                    cangle = 360.0f * item.Value;

                                    // ct is the slice's middle angle, and is used both for the
                                    // exploded offset and for placing the label.
                                    ct = cangle / 2 + cstart;
                                    coffx = 0;
                                    coffy = 0;
                                    if (item.Offset > 0)
                                    {
                                        coffx = (int)(item.Offset * Math.Cos(ct / 180.0 * Math.PI));
                                        coffy = (int)(item.Offset * Math.Sin(ct / 180.0 * Math.PI));
                                        // An exploded slice is drawn from a centre moved Offset
                                        // pixels outward along its middle angle; the move is
                                        // undone below, so every slice starts from the same
                                        // centre.
                                        c.X += coffx;
                                        c.Y += coffy;
                                    }
                                    g.FillPie(new SolidBrush(this.ShadowColor),
                                        c.X- radius + this.ShadowDepth, c.Y - radius + this.ShadowDepth,
                                        radius * 2, radius * 2,
                                        cstart, cangle);
                                    if (item.Offset > 0)
                                    {
                                        c.X -= coffx;
                                        c.Y -= coffy;
                                    }
                                    cstart += cangle;
                                }
                            }
                        }

                        // Restarted so that the slices line up exactly with their shadows.
                        cstart = -90;
                        foreach (PieChartItem item in Items)
                        {
                            if (item.Value > 0 && item.Value != float.NaN)
                            {

                                cangle = 360.0f * item.Value;

                                ct = cangle / 2 + cstart;
                                coffx = 0;
                                coffy = 0;
                                // Centres the label horizontally on the width of the sample label
                                // text.
                                xoff = (int)(-ss.Width / 2);
                                yoff = 0;
                                // ct lies in -90..270, and the ranges -90..0 and 180..270 are the
                                // upper half, where sin is negative. Labels there are raised by
                                // one text height so they sit above the leader line end instead of
                                // over the pie.
                                if (ct >= 180 || ct <= 0)
                                {
                                    yoff = (int)(-ss.Height);
                                }
                                textpadx = 20;
                                textpady = 20;
                                if (item.Offset > 0)
                                {
                                    coffx = (int)(item.Offset * Math.Cos(ct / 180.0 * Math.PI));
                                    coffy = (int)(item.Offset * Math.Sin(ct / 180.0 * Math.PI));
                                    c.X += coffx;
                                    c.Y += coffy;
                                }
                                if (item.UseHatchStyle)
                                {
                                    g.FillPie(new HatchBrush(item.Style, this.TextColor, item.Color),
                                        c.X- radius,
                                        c.Y - radius,
                                        radius * 2, radius * 2,
                                        cstart, cangle);

                                }
                                else
                                {
                                    
                                    g.FillPie(new SolidBrush(item.Color),
                                        c.X- radius,
                                        c.Y - radius,
                                        radius * 2, radius * 2,
                                        cstart, cangle);
                                }
                                // Outlines each slice in the text color after filling it.
                                g.DrawPie(new Pen(new SolidBrush(TextColor)),
                                    c.X - radius, c.Y - radius,
                                    radius * 2, radius * 2,
                                    cstart, cangle);
                                if (item.Value > 0)
                                {
                                    // The leader line runs along the middle angle from 10 pixels
                                    // inside the rim to 20 pixels outside it. The label is drawn
                                    // at that outer point plus the offsets.
                                    g.DrawLine(new Pen(new SolidBrush(TextColor)),
                                        new Point((int)(c.X + (radius - 10) * Math.Cos(ct / 180.0 * Math.PI)),
                                                  (int)(c.Y + (radius - 10) * Math.Sin(ct / 180.0 * Math.PI))),
                                        new Point((int)(c.X + (radius + textpadx) * Math.Cos(ct / 180.0 * Math.PI)),
                                                   (int)(c.Y + (radius + textpady) * Math.Sin(ct / 180.0 * Math.PI)))
                                        );
                                    // The fraction is printed as a percentage with two decimals:
                                    // 0.25 becomes "25.00%". With the ".00" format, a value under
                                    // 1% has no leading digit, so 0.005 shows as ".50%".
                                    g.DrawString((item.Value * 100.0f).ToString(".00") + "%", Font,
                                        new SolidBrush(TextColor),
                                        (int)(c.X + (radius + textpadx) * Math.Cos(ct / 180.0 * Math.PI)) + xoff,
                                        (int)(c.Y + (radius + textpady) * Math.Sin(ct / 180.0 * Math.PI)) + yoff
                                        );
                                }
                                if (item.Offset > 0)
                                {
                                    // The centre is restored before the next slice, so offsets do
                                    // not accumulate.
                                    c.X -= coffx;
                                    c.Y -= coffy;
                                }
                                cstart += cangle;
                            }
                        }
                        if (BorderWidth > 0)
                        {
                            // Width-1 and Height-1 keep the right and bottom edges of the border
                            // inside the chart area.
                            g.DrawRectangle(new Pen(new SolidBrush(TextColor), BorderWidth),
                                locx, locy, this.Width - 1, this.Height - 1);
                        }
                    }

                }
            }


        }
        #endregion

        private void LoadFromDataSet(PieChartData ds)
        {
            // The first ChartType row must hold this class's full type name, as written by
            // SaveToDataSet. If it does not, nothing is loaded and no error is raised.
            if (ds.ChartType.Rows.Count > 0 && ((PieChartData.ChartTypeRow)ds.ChartType.Rows[0]).Type == this.GetType().ToString())
            {
                if (ds.PieChart.Rows.Count > 0)
                {
                    // Only the first PieChart row is read; its child item rows become the new
                    // Items.
                    PieChartData.PieChartRow dr = (PieChartData.PieChartRow)ds.PieChart.Rows[0];
                    Name = dr.Name;
                    PiePadding = dr.PiePadding;
                    LegendWidth = dr.LegendWidth;
                    // Width and Height go through their setters, so the stored values are raised
                    // to the floor of the loaded LegendWidth and PiePadding.
                    Width = dr.Width;
                    // The Height floor uses the current titleHeight, which is 0 unless this
                    // instance has already been drawn.
                    Height = dr.Height;
                    BorderWidth = dr.BorderWidth;
                    ShadowDepth = dr.ShadowDepth;
                    ShadowColor = Color.FromArgb(dr.ShadowColor);
                    BackgroundColor = Color.FromArgb(dr.BackgroundColor);
                    TextColor = Color.FromArgb(dr.TextColor);
                    // The font is rebuilt from the string saved by Font.ToString and the saved
                    // FontStyle column.
                    Font = Lib.ParseFont(dr.Font, dr.FontStyle);
                    PieChartData.PieChartItemRow[] drs = dr.GetPieChartItemRows();
                    // Existing items are replaced, not merged.
                    Items.Clear();
                    for (int i = 0; i < drs.Length; ++i)
                    {
                        // Each child row is turned into an item by the PieChartItem row
                        // constructor.
                        Items.Add(new PieChartItem(drs[i]));
                    }
                }
            }
        }

        /// <summary>
        /// Save PieChart to dataset
        /// </summary>
        /// <returns></returns>
        public DataSet SaveToDataSet()
        {
            // The object returned is a PieChartData, so a caller can cast it back and pass it to
            // the dataset constructor.
            PieChartData ds = new PieChartData();
            //save type info
            PieChartData.ChartTypeRow tr = ds.ChartType.NewChartTypeRow();
            // Each row is added to its table before its fields are set, and the item rows below
            // follow the same order.
            ds.ChartType.Rows.Add(tr);
            tr.Type = this.GetType().ToString();
            // The dataset's own type name is stored beside the chart type; LoadFromDataSet checks
            // only the chart type.
            tr.DsType = ds.GetType().ToString();



            PieChartData.PieChartRow dr = ds.PieChart.NewPieChartRow();
            ds.PieChart.Rows.Add(dr);

            dr.Name = Name;
            // Width and Height are saved after clamping. On reload they pass through the setters
            // again, once PiePadding and LegendWidth have been restored.
            dr.Width = Width;
            dr.Height = Height;
            dr.PiePadding = PiePadding;
            dr.LegendWidth = LegendWidth;
            dr.BorderWidth = BorderWidth;
            dr.ShadowDepth = ShadowDepth;
            dr.ShadowColor = ShadowColor.ToArgb();
            dr.BackgroundColor = BackgroundColor.ToArgb();
            dr.TextColor = TextColor.ToArgb();
            // The font is stored as its ToString text plus a separate style integer, which is the
            // pair that Lib.ParseFont reads back.
            dr.Font = Font.ToString();
            dr.FontStyle = (int)Font.Style;


            foreach (PieChartItem item in Items)
            {
                PieChartData.PieChartItemRow r = ds.PieChartItem.NewPieChartItemRow();
                ds.PieChartItem.Rows.Add(r);
                // Links the item row to the single chart row, so that GetPieChartItemRows can find
                // it when loading.
                r.PieChartRow = dr;
                // The item writes its own fields into the row it is given.
                item.SaveToDataRow(r);
            }

            return ds;
        }
    }
}
