/*
 * Holds one slice of a pie chart (name, color, optional hatch style, value and offset) and copies
 * these fields to and from a typed PieChartItemRow. Colors are stored as ARGB integers and the
 * hatch style as its integer value, so LoadFromDataSet and SaveToDataRow mirror each other field
 * for field. Of the constructors, only the one taking a HatchStyle sets UseHatchStyle.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using WelvaRa.Drawings;

namespace WelvaRa.Drawings {
	public class PieChartItem
	{
		public string Name = "";
		public Color Color = Color.Red;
		public HatchStyle Style = HatchStyle.BackwardDiagonal;
		public bool UseHatchStyle = false;
		public float Value = 1;
		public int Offset = 0;

		public PieChartItem() {}

		internal PieChartItem(PieChartData.PieChartItemRow dr) {
			LoadFromDataSet(dr);
		}
		public PieChartItem(string name, Color color, float val, int offset) {
			Name = name;
			Color = color;
			Value = val;
			Offset = offset;
		}
		public PieChartItem(string name, Color color, HatchStyle style, float val, int offset) {
			UseHatchStyle = true;
			Name = name;
			Color = color;
			Style = style;
			Value = val;
			Offset = offset;
		}

		void LoadFromDataSet(PieChartData.PieChartItemRow dr) {
			Name = dr.Name;
			Color = Color.FromArgb(dr.Color);
			Style = (HatchStyle) dr.Style;
			UseHatchStyle = dr.UseHatchStyle;
			Value = dr.Value;
			Offset = dr.Offset;
		}
		internal void SaveToDataRow(PieChartData.PieChartItemRow dr) {
			dr.Name = Name;
			dr.Color = Color.ToArgb();
			dr.Style = (int) Style;
			dr.UseHatchStyle = UseHatchStyle;
			dr.Value = Value;
			dr.Offset = Offset;
		}
	}
}
