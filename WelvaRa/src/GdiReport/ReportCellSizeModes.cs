/*
 * Modes for cell widths: Absolute takes Width as is, while Percentage shares the leftover width. A
 * second enum sets how a cell sizes its image.
 */
namespace WelvaRa.GdiReport
{
	public enum ReportCellSizeMode
	{
		Absolute,
		Percentage
	}
	public enum ReportCellImageSizeMode
	{
		Actual,
		BestFit
	}
}
