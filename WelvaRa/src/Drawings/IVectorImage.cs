/*
 * Contract for sized vector images that draw onto GDI+ Graphics and export to a DataSet.
 */
using System.Data;
using System.Drawing;

namespace WelvaRa.Drawings
{
	public interface IVectorImage
	{
		int Width { get; set; }
		int Height { get; set; }
		void DrawToGraphics(Graphics g, int locx, int locy);
		DataSet SaveToDataSet();
	}
}
