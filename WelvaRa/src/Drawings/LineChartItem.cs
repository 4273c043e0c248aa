using System.Collections;
using System.Drawing;
using System.Data;
using System.Drawing.Drawing2D;

namespace WelvaRa.Drawings
{
    /// <summary>
    /// Line Chart Item
    /// </summary>
    public class LineChartItem
    {
        /// <summary>
        /// Name of the Line
        /// </summary>
        public string Name = "";
        /// <summary>
        /// Color of the line
        /// </summary>
        public Color Color = Color.Red;
        /// <summary>
        /// line width
        /// </summary>
        public float LineWidth = 1.0F;
        /// <summary>
        /// Tension, set to zero for straight lines
        /// </summary>
        public float Tension = 0;
        /// <summary>
        /// Points data array of type Point
        /// </summary>
        public ArrayList Points = new ArrayList();

        /// <summary>
        /// Show line value on chart
        /// </summary>
        public bool ShowValueOnChart = false;
        /// <summary>
        /// Show pointers on line
        /// </summary>
        public bool ShowPointOnChart = true;
        /// <summary>
        ///  Create LineChartItem
        /// </summary>
        public LineChartItem()
        {
        }

        /// <summary>
        /// Used only when loading from a typed dataset; the row must belong to a LineChartData so
        /// that its point rows can be found.
        /// </summary>
        internal LineChartItem(LineChartData.LineChartItemRow dr)
        {
            LoadFromDataSet(dr);
        }

        /// <summary>
        /// Create LineChartItem with specific values
        /// </summary>
        /// <param name="name"></param>
        /// <param name="color"></param>
        /// <param name="w"></param>
        public LineChartItem(string name, Color color, float w)
        {
            Name = name;
            Color = color;
            LineWidth = w;
        }

        /// <summary>
        /// Create LineChartItem with specific values
        /// </summary>
        /// <param name="name"></param>
        /// <param name="color"></param>
        /// <param name="w"></param>
        /// <param name="tension"></param>
        public LineChartItem(string name, Color color, float w, float tension)
        {
            Name = name;
            Color = color;
            LineWidth = w;
            Tension = tension;
        }

        /// <summary>
        /// Create LineChartItem with specific values
        /// </summary>
        /// <param name="name"></param>
        /// <param name="color"></param>
        /// <param name="w"></param>
        /// <param name="tension"></param>
        /// <param name="showval"></param>
        /// <param name="showpoint"></param>
        public LineChartItem(string name, Color color, float w, float tension, bool showval, bool showpoint)
        {
            Name = name;
            Color = color;
            LineWidth = w;
            Tension = tension;
            ShowValueOnChart = showval;
            ShowPointOnChart = showpoint;
        }

        /// <summary>
        /// Overwrites every field from the row, and replaces rather than appends to any points
        /// already held.
        /// </summary>
        private void LoadFromDataSet(LineChartData.LineChartItemRow dr)
        {
            Name = dr.Name;
            // The color is stored as a packed ARGB integer and is the inverse of Color.ToArgb in
            // SaveToDataRow.
            Color = Color.FromArgb(dr.Color);
            LineWidth = dr.LineWidth;
            Tension = dr.Tension;
            ShowValueOnChart = dr.ShowValueOnChart;
            ShowPointOnChart = dr.ShowPointOnChart;

            // Points come back in the order the child rows return them, so a line keeps its
            // drawing order only while that row order holds.
            LineChartData.LineChartItemPointRow[] drs = dr.GetLineChartItemPointRows();
            Points.Clear();
            for (int i = 0; i < drs.Length; ++i)
            {
                Points.Add(new Point(drs[i].X, drs[i].Y));
            }
        }

        /// <summary>
        /// Point rows are added to the dataset that owns dr, so dr must already be in a
        /// LineChartData table or the cast fails.
        /// </summary>
        internal void SaveToDataRow(LineChartData.LineChartItemRow dr)
        {
            dr.Name = Name;
            dr.Color = Color.ToArgb();
            dr.LineWidth = LineWidth;
            dr.Tension = Tension;
            dr.ShowValueOnChart = ShowValueOnChart;
            dr.ShowPointOnChart = ShowPointOnChart;
            foreach (Point p in Points)
            {
                // Every entry in Points must be a Point; any other type throws an
                // InvalidCastException in the foreach.
                LineChartData ds = (LineChartData)dr.Table.DataSet;
                LineChartData.LineChartItemPointRow d = ds.LineChartItemPoint.NewLineChartItemPointRow();
                // The row is added before its fields are set, so the parent link and X and Y are
                // written to a row already in the table.
                ds.LineChartItemPoint.Rows.Add(d);
                d.LineChartItemRow = dr;
                d.X = p.X;
                d.Y= p.Y;
            }
        }

    }

}
