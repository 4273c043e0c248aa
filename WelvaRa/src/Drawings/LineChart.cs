/*
 * Draws a line chart with GDI+ onto a Graphics at a given offset, and saves or loads its settings
 * and series through the typed LineChartData set. DrawToGraphics lays out from the outside in:
 * background, title, legend on the right, axis captions, then the inner plot rectangle with axes,
 * grid, ticks, labels and each series curve. It keeps the measured title and caption sizes, and
 * the Width and Height setters use them as floors, so those floors reflect the last draw. An axis
 * scale of 0 is replaced during drawing by one derived from the data range, and that value stays
 * stored.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Data;

namespace WelvaRa.Drawings {
    public class LineChart : IVectorImage {
        #region fields

        public string Name = "";

        private int width = 300;

        public int Width {
            get { return width; }
            set {
                // The floor adds the legend, the Y value padding, the Y caption width from the
                // last draw and 60 px. With the defaults before any draw this is 100 + 20 + 0 + 60
                // = 180, so setting 150 stores 180. Changing LegendWidth later does not re-clamp.
                var w = LegendWidth + YAxisLabelPadding + yLabelWidth + 60;
                width = Math.Max(value, w);
            }
        }

        private int height = 200;

        public int Height {
            get { return height; }
            set {
                // Same rule vertically: title height, X padding and X caption height from the last
                // draw, plus 50. Before any draw the defaults give 0 + 20 + 0 + 50 = 70.
                var h = titleHeight + XAxisLabelPadding + xLabelHeight + 50;
                height = Math.Max(value, h);
            }
        }

        /// <summary>
        /// Pixels reserved at the right edge for the legend. At 15 or less no legend is drawn, but
        /// the space is still taken from the plot.
        /// </summary>
        public int LegendWidth = 100;
        public float BorderWidth = 1.0f;
        public Color BackgroundColor = Color.White;
        public Color TextColor = Color.Black;
        public Font Font = new Font("Tahoma", 8);
        /// <summary>
        /// Series for drawing and saving; every entry is cast to LineChartItem when iterated, so
        /// any other type throws there.
        /// </summary>
        public ArrayList Items = new ArrayList();

        public string YAxisLabel = "";
        public string XAxisLabel = "";
        /// <summary>
        /// Value step between grid lines and labels. A value of 0 makes DrawToGraphics derive a
        /// step from the data and store it here.
        /// </summary>
        public int YAxisLabelScale = 10;
        public int XAxisLabelScale = 10;
        /// <summary>
        /// YAxisLabelPadding is the width of the right-aligned box for Y value labels left of the
        /// axis. XAxisLabelPadding is the height left under the plot for X value labels.
        /// </summary>
        public int YAxisLabelPadding = 20;
        public int XAxisLabelPadding = 20;

        /// <summary>
        /// ShowXAxisGrid controls the horizontal lines at each Y step, and ShowYAxisGrid the
        /// vertical lines at each X step.
        /// </summary>
        public bool ShowXAxisGrid = true;
        public bool ShowYAxisGrid = true;
        public bool XAxisLabelVertical = false;

        /// <summary>
        ///     Labels drawn in place of axis values; the value is the index into the map.
        /// </summary>
        public string[] XAxisLabelMap_Positive = new string[0];

        /// <summary>
        /// Negative maps are indexed by the absolute value, so -3 uses entry 3. Entry 0 is never
        /// used because 0 goes to the positive map.
        /// </summary>
        public string[] XAxisLabelMap_Negative = new string[0];
        public string[] YAxisLabelMap_Positive = new string[0];
        public string[] YAxisLabelMap_Negative = new string[0];

        /// <summary>
        /// Set on each draw and read by the Width and Height setters; all are 0 until
        /// DrawToGraphics has run.
        /// </summary>
        private int titleHeight;
        private int xLabelHeight;
        private int yLabelWidth;

        #endregion

        #region constructors

        public LineChart() { }

        public LineChart(LineChartData ds) {
            // ChartLib invokes this constructor by reflection with the typed set it read.
            LoadFromDataSet(ds);
        }

        #endregion

        #region methods

        public void DrawToGraphics(Graphics g) {
            DrawToGraphics(g, 0, 0);
        }

        public void DrawToGraphics(Graphics g, int locx, int locy) {
            // One text line's height, used to step legend rows and to centre Y labels on their
            // ticks.
            var FontSize = g.MeasureString("0", Font);
            g.FillRectangle(new SolidBrush(BackgroundColor), locx, locy, Width, Height);

            // Grid lines use the text colour at alpha 64 of 255 so they stay faint.
            var graphColor = Color.FromArgb(64, TextColor.R, TextColor.G, TextColor.B);

            var strfmt2 = new StringFormat();
            strfmt2.Alignment = StringAlignment.Center;
            // A large light-gray repeated string is drawn over the whole area first, so everything
            // after it paints on top.
            g.DrawString("S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  S A M P L E  O N L Y  ", new Font("Tahoma", 80, GraphicsUnit.Pixel), new SolidBrush(Color.LightGray), new RectangleF(locx, locy, Width, Height), strfmt2);

            var strfmt = new StringFormat();
            strfmt.Alignment = StringAlignment.Center;
            // The title wraps to the chart width. Its measured height pushes everything below it
            // down and is kept in titleHeight.
            var s = g.MeasureString(Name, Font, Width, strfmt);
            g.DrawString(Name, Font, new SolidBrush(TextColor), new RectangleF(locx, locy, Width, s.Height), strfmt);
            titleHeight = (int)s.Height;

            if (LegendWidth > 15) {
                var y = (int)s.Height + locy;
                g.DrawString("Legend :", Font, new SolidBrush(TextColor), new RectangleF(
                    Width - LegendWidth + locx, y, LegendWidth, FontSize.Height));
                y += (int)FontSize.Height;

                // Each legend row draws a 12 px line in the series colour and width, then the name
                // wrapped into LegendWidth - 15 px. Rows advance by the wrapped height, so a long
                // name takes several lines.
                foreach (LineChartItem ci in Items) {
                    var ns = g.MeasureString(ci.Name, Font, LegendWidth - 15);
                    g.DrawString(ci.Name, Font, new SolidBrush(TextColor),
                        new RectangleF(Width - LegendWidth + 15 + locx, y,
                            LegendWidth - 15, ns.Height));
                    g.DrawLine(new Pen(new SolidBrush(ci.Color), ci.LineWidth),
                        new Point(Width - LegendWidth + locx, y + (int)(FontSize.Height / 2)),
                        new Point(Width - LegendWidth + 12 + locx, y + (int)(FontSize.Height / 2)));
                    y += (int)ns.Height;
                }
            }

            // cr is the area below the title and left of the legend, with a 10 px gap before the
            // legend.
            var cr = new Rectangle(locx, (int)s.Height + locy, Width - LegendWidth - 10, Height - (int)s.Height);

            var strfmt3 = new StringFormat();
            strfmt3.Alignment = StringAlignment.Center;
            // The Y caption is measured horizontally against cr.Height and then drawn vertically,
            // so its measured height is its horizontal thickness, kept as yLabelWidth.
            var lw = g.MeasureString(YAxisLabel, Font, cr.Height, strfmt3);
            strfmt3.FormatFlags = StringFormatFlags.DirectionVertical;
            g.DrawString(YAxisLabel, Font, new SolidBrush(TextColor), new RectangleF(cr.X, cr.Y, lw.Height, cr.Height), strfmt3);
            yLabelWidth = (int)lw.Height;

            var strfmt4 = new StringFormat();
            strfmt4.Alignment = StringAlignment.Center;
            // The X caption is centred along the bottom of cr, and its height is kept as
            // xLabelHeight.
            var lh = g.MeasureString(XAxisLabel, Font, cr.Width, strfmt4);
            g.DrawString(XAxisLabel, Font, new SolidBrush(TextColor),
                new RectangleF(cr.X, cr.Bottom - lh.Height, cr.Width, lh.Height), strfmt4);
            xLabelHeight = (int)lh.Height;
            // cw is the plot rectangle. It starts right of the Y caption, YAxisLabelPadding and 3
            // px of ticks, and its height is cr's less the X caption and XAxisLabelPadding, plus
            // 3.
            var cw = new Rectangle((int)lw.Height + YAxisLabelPadding + 3 + cr.X, cr.Y, cr.Width - (int)lw.Height - YAxisLabelPadding, cr.Height - (int)lh.Height - XAxisLabelPadding + 3);

            {
                // Data bounds over every point of every series, in data units.
                var xmin = int.MaxValue;
                var ymin = int.MaxValue;
                var xmax = int.MinValue;
                var ymax = int.MinValue;
                foreach (LineChartItem ci in Items) {
                    foreach (Point p in ci.Points) {
                        xmin = Math.Min(xmin, p.X);
                        xmax = Math.Max(xmax, p.X);
                        ymin = Math.Min(ymin, p.Y);
                        ymax = Math.Max(ymax, p.Y);
                    }
                }
                // With a step of 0 the Y range picks a power of ten. For h = 73 the loop stops at
                // i = 10 because 73 < 100; the range is rounded by Lib.RoundToNearest in ceil mode
                // at that power, and a tenth of the result becomes the step. A flat range uses 10,
                // and a result of 0 becomes 1 so the label loop always advances.
                if (YAxisLabelScale == 0) {
                    var h = ymax - ymin;
                    if (h == 0)
                        YAxisLabelScale = 10;
                    else {
                        var i = 1;
                        while (h >= i * 10)
                            i *= 10;
                        var j = Lib.RoundToNearest(h, i, "ceil");
                        YAxisLabelScale = j / 10;
                    }
                    if (YAxisLabelScale == 0)
                        YAxisLabelScale = 1;
                }
                // Same derivation along X from the X range.
                if (XAxisLabelScale == 0) {
                    var w = xmax - xmin;
                    if (w == 0)
                        XAxisLabelScale = 10;
                    else {
                        var i = 1;
                        while (w >= i * 10)
                            i *= 10;
                        var j = Lib.RoundToNearest(w, i, "ceil");
                        XAxisLabelScale = j / 10;
                    }
                    if (XAxisLabelScale == 0)
                        XAxisLabelScale = 1;
                }
                // Bounds go through Lib.RoundToNearest with the step, floor for the minimums and
                // ceil for the maximums. X also gains one extra step past its maximum.
                ymin = Lib.RoundToNearest(ymin, YAxisLabelScale, "floor");
                ymax = Lib.RoundToNearest(ymax, YAxisLabelScale, "ceil");
                xmin = Lib.RoundToNearest(xmin, XAxisLabelScale, "floor");
                xmax = Lib.RoundToNearest(xmax, XAxisLabelScale, "ceil") + XAxisLabelScale;

                // hscale is data units per pixel, so an offset from ymin divided by it gives
                // pixels up from cw.Bottom. A zero range gives 0, which is replaced by 1 so the
                // divisions stay defined.
                var hscale = (ymax - ymin) / (float)cw.Height;
                if (hscale == 0)
                    hscale = 1;
                var strfmt5 = new StringFormat();
                strfmt5.Alignment = StringAlignment.Far;
                g.DrawLine(new Pen(new SolidBrush(TextColor), 1),
                    new Point(cw.X, cw.Y),
                    new Point(cw.X, cw.Bottom));

                var yc = cw.Bottom;
                // Each step draws the grid line, a 3 px tick and the label at yc. The next yc is
                // then computed from that step's offset from ymin rather than by adding pixels, so
                // rounding does not accumulate.
                for (var y = ymin; y <= ymax; y += YAxisLabelScale) {
                    if (ShowXAxisGrid) {
                        g.DrawLine(new Pen(new SolidBrush(graphColor), 1),
                            new Point(cw.X, yc),
                            new Point(cw.Right, yc));
                    }
                    g.DrawLine(new Pen(new SolidBrush(TextColor), 1),
                        new Point(cw.X - 3, yc),
                        new Point(cw.X, yc));
                    // With YAxisLabelMap_Positive = {"Low","High"}, y = 1 shows High and y = 2
                    // shows nothing. With an empty map the number itself is shown.
                    var label = y.ToString();
                    if (y >= 0) {
                        if (y < YAxisLabelMap_Positive.Length)
                            label = YAxisLabelMap_Positive[y];
                        else if (YAxisLabelMap_Positive.Length > 0)
                            label = "";
                    } else {
                        if (-y < YAxisLabelMap_Negative.Length)
                            label = YAxisLabelMap_Negative[-y];
                        else if (YAxisLabelMap_Negative.Length > 0)
                            label = "";
                    }
                    // The right-aligned label box ends 3 px left of the axis and is vertically
                    // centred on the tick.
                    g.DrawString(label,
                        Font, new SolidBrush(TextColor),
                        new RectangleF(cw.X - YAxisLabelPadding - 3, yc - FontSize.Height / 2, YAxisLabelPadding, FontSize.Height), strfmt5);
                    yc = cw.Bottom - (int)((y - ymin + YAxisLabelScale) / hscale);
                }
                // wscale is data units per horizontal pixel, with the same 0 to 1 replacement as
                // hscale.
                var wscale = (xmax - xmin) / (float)cw.Width;
                if (wscale == 0)
                    wscale = 1;
                g.DrawLine(new Pen(new SolidBrush(TextColor), 1),
                    new Point(cw.X, cw.Bottom),
                    new Point(cw.Right, cw.Bottom));
                var xc = cw.X;
                // Same pass along X: grid line, a 3 px tick below the axis and a label at xc, then
                // the next xc is computed from the step's offset.
                for (var x = xmin; x <= xmax; x += XAxisLabelScale) {
                    if (ShowYAxisGrid) {
                        g.DrawLine(new Pen(new SolidBrush(graphColor), 1),
                            new Point(xc, cw.Y),
                            new Point(xc, cw.Bottom));
                    }
                    g.DrawLine(new Pen(new SolidBrush(TextColor), 1),
                        new Point(xc, cw.Bottom),
                        new Point(xc, cw.Bottom + 3));
                    var label = x.ToString();
                    if (x >= 0) {
                        if (x < XAxisLabelMap_Positive.Length)
                            label = XAxisLabelMap_Positive[x];
                        else if (XAxisLabelMap_Positive.Length > 0)
                            label = "";
                    } else {
                        if (-x < XAxisLabelMap_Negative.Length)
                            label = XAxisLabelMap_Negative[-x];
                        else if (XAxisLabelMap_Negative.Length > 0)
                            label = "";
                    }
                    if (XAxisLabelVertical) {
                        var strfmt6 = new StringFormat();
                        strfmt6.FormatFlags = StringFormatFlags.DirectionVertical;
                        // Vertical labels are anchored at the tick's x position rather than
                        // centred on it.
                        g.DrawString(label, Font, new SolidBrush(TextColor), xc, cw.Bottom + 3, strfmt6);
                    } else {
                        // Horizontal X labels are wrapped to the pixel width of one step and centred
                        // under the tick.
                        var sz = g.MeasureString(label, Font, (int)(XAxisLabelScale / wscale));
                        g.DrawString(label,
                            Font, new SolidBrush(TextColor),
                            new RectangleF(xc - sz.Width / 2, cw.Bottom + 3, sz.Width, sz.Height));
                    }
                    xc = cw.X + (int)((x - xmin + XAxisLabelScale) / wscale);
                }
                // When the X range spans zero, a solid line marks x = 0 at -xmin / wscale px from
                // cw.X; for example, xmin = -20 and wscale = 0.5 put it 40 px right of the left
                // edge.
                if (xmin < 0 && xmax >= 0) {
                    g.DrawLine(new Pen(new SolidBrush(TextColor), 1),
                        new Point(cw.X + (int)(-xmin / wscale), cw.Y),
                        new Point(cw.X + (int)(-xmin / wscale), cw.Bottom));
                }
                // Likewise a solid line marks y = 0 at -ymin / hscale px above cw.Bottom when the
                // Y range spans zero.
                if (ymin < 0 && ymax >= 0) {
                    g.DrawLine(new Pen(new SolidBrush(TextColor), 1),
                        new Point(cw.X, cw.Bottom - (int)(-ymin / hscale)),
                        new Point(cw.Right, cw.Bottom - (int)(-ymin / hscale)));
                }
                foreach (LineChartItem ci in Items) {
                    var pts = new ArrayList();
                    foreach (Point p in ci.Points) {
                        // Data to pixels: x grows right from cw.X and y grows up from cw.Bottom,
                        // both measured from the rounded minimums.
                        var pt = new Point(cw.X + (int)((p.X - xmin) / wscale),
                            cw.Bottom - (int)((p.Y - ymin) / hscale));
                        pts.Add(pt);
                        // Point markers are diamonds whose half-diagonal is LineWidth + 3 px.
                        if (ci.ShowPointOnChart)
                            g.DrawPolygon(new Pen(new SolidBrush(ci.Color), ci.LineWidth),
                                new Point[]{new Point(pt.X - (int)ci.LineWidth - 3, pt.Y),
                                new Point(pt.X, pt.Y - (int)ci.LineWidth - 3),
                                new Point(pt.X + (int)ci.LineWidth + 3, pt.Y),
                                new Point(pt.X, pt.Y + (int)ci.LineWidth + 3)});
                    }
                    // DrawCurve with the item's tension smooths the line through the points; it needs
                    // at least two of them.
                    if (pts.Count > 1)
                        g.DrawCurve(new Pen(new SolidBrush(ci.Color), ci.LineWidth), (Point[])pts.ToArray(typeof(Point)), ci.Tension);
                    // Value captions also use the label maps, but a value outside a map falls back
                    // to the number instead of a blank. Each caption starts 20 px left of its
                    // point and LineWidth + 5 px below it.
                    if (ci.ShowValueOnChart) {
                        foreach (Point p in ci.Points) {
                            var pt = new Point(cw.X + (int)((p.X - xmin) / wscale),
                                cw.Bottom - (int)((p.Y - ymin) / hscale));
                            var xlabel = p.X.ToString();
                            if (p.X >= 0 && p.X < XAxisLabelMap_Positive.Length)
                                xlabel = XAxisLabelMap_Positive[p.X];
                            else if (p.X < 0 && -p.X < XAxisLabelMap_Negative.Length)
                                xlabel = XAxisLabelMap_Negative[-p.X];
                            var ylabel = p.Y.ToString();
                            if (p.Y >= 0 && p.Y < YAxisLabelMap_Positive.Length)
                                ylabel = YAxisLabelMap_Positive[p.Y];
                            else if (p.Y < 0 && -p.Y < YAxisLabelMap_Negative.Length)
                                ylabel = YAxisLabelMap_Negative[-p.Y];
                            g.DrawString(
                                "(" + xlabel + "," + ylabel + ")",
                                Font, new SolidBrush(TextColor), pt.X - 20, pt.Y + ci.LineWidth + 5);
                        }
                    }
                }
                // Width - 1 and Height - 1 keep the border's right and bottom edges inside the
                // filled area.
                if (BorderWidth > 0)
                    g.DrawRectangle(new Pen(new SolidBrush(TextColor), BorderWidth), locx, locy, Width - 1, Height - 1);
            }
        }

        private void LoadFromDataSet(LineChartData ds) {
            // Loads only when the ChartType row names this class by full type name and a LineChart
            // row exists; otherwise every field keeps its current value.
            if (ds.ChartType.Rows.Count > 0
                && ((LineChartData.ChartTypeRow)ds.ChartType.Rows[0]).Type == GetType().ToString()
                && ds.LineChart.Rows.Count > 0) {
                var dr = (LineChartData.LineChartRow)ds.LineChart.Rows[0];
                Name = dr.Name;
                LegendWidth = dr.LegendWidth;
                BorderWidth = dr.BorderWidth;
                BackgroundColor = Color.FromArgb(dr.BackgroundColor);
                TextColor = Color.FromArgb(dr.TextColor);
                // The font comes back from the Font.ToString() text and the style integer that
                // SaveToDataSet writes.
                Font = Lib.ParseFont(dr.Font, dr.FontStyle);
                YAxisLabel = dr.YAxisLabel;
                XAxisLabel = dr.XAxisLabel;
                YAxisLabelScale = dr.YAxisLabelScale;
                XAxisLabelScale = dr.XAxisLabelScale;
                YAxisLabelPadding = dr.YAxisLabelPadding;
                XAxisLabelPadding = dr.XAxisLabelPadding;
                // Width and Height go through their setters after the legend and paddings, so the
                // saved size is raised only to the floor of the loaded settings.
                Width = dr.Width;
                Height = dr.Height;
                ShowXAxisGrid = dr.ShowXAxisGrid;
                ShowYAxisGrid = dr.ShowYAxisGrid;

                // Each map is sized by its row count and filled at each row's Index, so indices
                // must run from 0 to count - 1. A gap leaves a null entry, and an index at or past
                // the count throws.
                XAxisLabelMap_Positive = new string[ds.XAxisLabelMap_Positive.Rows.Count];
                foreach (LineChartData.XAxisLabelMap_PositiveRow r in ds.XAxisLabelMap_Positive.Rows) {
                    XAxisLabelMap_Positive[r.Index] = r.Label;
                }
                YAxisLabelMap_Positive = new string[ds.YAxisLabelMap_Positive.Rows.Count];
                foreach (LineChartData.YAxisLabelMap_PositiveRow r in ds.YAxisLabelMap_Positive.Rows) {
                    YAxisLabelMap_Positive[r.Index] = r.Label;
                }
                XAxisLabelMap_Negative = new string[ds.XAxisLabelMap_Negative.Rows.Count];
                foreach (LineChartData.XAxisLabelMap_NegativeRow r in ds.XAxisLabelMap_Negative.Rows) {
                    XAxisLabelMap_Negative[r.Index] = r.Label;
                }
                YAxisLabelMap_Negative = new string[ds.YAxisLabelMap_Negative.Rows.Count];
                foreach (LineChartData.YAxisLabelMap_NegativeRow r in ds.YAxisLabelMap_Negative.Rows) {
                    YAxisLabelMap_Negative[r.Index] = r.Label;
                }

                // Items are rebuilt from the item rows that are children of this chart row, in row
                // order.
                var rows = dr.GetLineChartItemRows();
                Items.Clear();
                for (var i = 0; i < rows.Length; i++) {
                    Items.Add(new LineChartItem(rows[i]));
                }
            }
        }

        /// <summary>
        /// Builds a new LineChartData whose ChartType row names this class and the typed set, which
        /// ChartLib.GetChartFromDataSet reads back to pick the dataset type and constructor.
        /// </summary>
        public DataSet SaveToDataSet() {
            var ds = new LineChartData();

            var ctr = ds.ChartType.NewChartTypeRow();
            ds.ChartType.Rows.Add(ctr);
            ctr.Type = GetType().ToString();
            ctr.DsType = ds.GetType().ToString();

            var lcr = ds.LineChart.NewLineChartRow();
            ds.LineChart.Rows.Add(lcr);
            lcr.Name = Name;
            // Width and Height are saved as their clamped values, so saved sizes already meet the
            // floor of the last draw.
            lcr.Width = Width;
            lcr.Height = Height;
            lcr.LegendWidth = LegendWidth;
            lcr.BorderWidth = BorderWidth;
            lcr.BackgroundColor = BackgroundColor.ToArgb();
            lcr.TextColor = TextColor.ToArgb();
            // Font is stored as its ToString() text plus the style as an integer; LoadFromDataSet
            // passes both to Lib.ParseFont.
            lcr.Font = Font.ToString();
            lcr.FontStyle = (int)Font.Style;
            lcr.YAxisLabel = YAxisLabel;
            lcr.XAxisLabel = XAxisLabel;
            lcr.YAxisLabelScale = YAxisLabelScale;
            lcr.XAxisLabelScale = XAxisLabelScale;
            lcr.YAxisLabelPadding = YAxisLabelPadding;
            lcr.XAxisLabelPadding = XAxisLabelPadding;
            lcr.ShowXAxisGrid = ShowXAxisGrid;
            lcr.ShowYAxisGrid = ShowYAxisGrid;

            // Each map slot becomes one row with Index set to its position, the shape
            // LoadFromDataSet expects when it refills the arrays.
            for (var i = 0; i < XAxisLabelMap_Positive.Length; i++) {
                var r = ds.XAxisLabelMap_Positive.NewXAxisLabelMap_PositiveRow();
                r.Index = i;
                r.Label = XAxisLabelMap_Positive[i];
                ds.XAxisLabelMap_Positive.Rows.Add(r);
            }
            for (var i = 0; i < YAxisLabelMap_Positive.Length; i++) {
                var r = ds.YAxisLabelMap_Positive.NewYAxisLabelMap_PositiveRow();
                r.Index = i;
                r.Label = YAxisLabelMap_Positive[i];
                ds.YAxisLabelMap_Positive.Rows.Add(r);
            }
            for (var i = 0; i < XAxisLabelMap_Negative.Length; i++) {
                var r = ds.XAxisLabelMap_Negative.NewXAxisLabelMap_NegativeRow();
                r.Index = i;
                r.Label = XAxisLabelMap_Negative[i];
                ds.XAxisLabelMap_Negative.Rows.Add(r);
            }
            for (var i = 0; i < YAxisLabelMap_Negative.Length; i++) {
                var r = ds.YAxisLabelMap_Negative.NewYAxisLabelMap_NegativeRow();
                r.Index = i;
                r.Label = YAxisLabelMap_Negative[i];
                ds.YAxisLabelMap_Negative.Rows.Add(r);
            }

            // Each item row is linked to the chart row before LineChartItem.SaveToDataRow fills it
            // in.
            foreach (LineChartItem ci in Items) {
                var lcir = ds.LineChartItem.NewLineChartItemRow();
                ds.LineChartItem.Rows.Add(lcir);
                lcir.LineChartRow = lcr;
                ci.SaveToDataRow(lcir);
            }

            return ds;
        }

        #endregion
    }
}
