/*
 * Checks Lib helpers against fixed inputs and expected outputs: rounding to a multiple, reading a
 * font back from its text, contrast colours, HTML colour strings and vector angles.
 */
using System;
using System.Drawing;
using Xunit;

namespace WelvaRa.Tests
{
	public class LibTests
	{
		[Fact]
		public void RoundToNearestFollowsItsMode()
		{
			// For 17 and step 5, ceil gives 20 and floor gives 15; 16 rounds to 15. A floor of -17
			// goes down to -20, not toward zero. The mode "up" is expected to give 0.
			Assert.Equal(20, Lib.RoundToNearest(17, 5, "ceil"));
			Assert.Equal(15, Lib.RoundToNearest(17, 5, "floor"));
			Assert.Equal(15, Lib.RoundToNearest(16, 5, "round"));
			Assert.Equal(-20, Lib.RoundToNearest(-17, 5, "floor"));
			Assert.Equal(0, Lib.RoundToNearest(17, 5, "up"));
		}

		[Fact]
		public void ParseFontReadsFontToStringAndGivesNullForBadText()
		{
			Font font = new Font("Tahoma", 9.5f, FontStyle.Regular, GraphicsUnit.Point);
			// The text comes from Font.ToString, and the int style argument adds Bold. Text not in
			// that form, such as "Tahoma 9pt", gives null.
			Font back = Lib.ParseFont(font.ToString(), (int) FontStyle.Bold);
			Assert.Equal(font.Name, back.Name);
			Assert.Equal(9.5f, back.Size);
			Assert.Equal(GraphicsUnit.Point, back.Unit);
			Assert.True(back.Bold);
			Assert.Null(Lib.ParseFont("Tahoma 9pt", FontStyle.Regular));
		}

		[Fact]
		public void ContrastColoursInvertOrPickBlackAndWhite()
		{
			// Inputs made with three channels are opaque, and so are the first two results. The
			// call with three extra numbers keeps the input alpha of 128.
			Assert.Equal(Color.FromArgb(255, 245, 55, 0), Lib.GetContrastColor(Color.FromArgb(10, 200, 128)));
			Assert.Equal(Color.FromArgb(255, 0, 0, 0), Lib.GetContrastColor(Color.FromArgb(100, 120, 150)));
			Assert.Equal(Color.FromArgb(128, 255, 0, 10), Lib.GetContrastColor(Color.FromArgb(128, 10, 250, 250), 20, -10, 5));
			Assert.Equal(Color.Black, Lib.GetGrayScaleContrastColor(Color.FromArgb(128, 128, 128)));
			Assert.Equal(Color.White, Lib.GetGrayScaleContrastColor(Color.FromArgb(200, 100, 80)));
		}

		[Fact]
		public void HtmlColoursHaveTwoHexDigitsAChannel()
		{
			// Each channel is two uppercase hex digits with a leading zero, so 10 becomes 0A and 5
			// becomes 05.
			Assert.Equal("#0AC805", Lib.GetHTMLColor(Color.FromArgb(10, 200, 5)));
			Assert.Equal("#FFFFFF", Lib.GetHTMLColor(Color.White));
		}

		[Fact]
		public void VectorDegreesRunClockwiseFromUp()
		{
			// Screen y grows downward, so (10, 5) lies straight up from the centre and gives 0,
			// and (20, 10) lies to the right and gives 90. Angles are compared to 6 decimal
			// places.
			PointF c = new PointF(10, 10);
			Assert.Equal(0, Lib.GetVectorDegree(c, new PointF(10, 5)), 6);
			Assert.Equal(45, Lib.GetVectorDegree(c, new PointF(15, 5)), 6);
			Assert.Equal(135, Lib.GetVectorDegree(c, new PointF(15, 15)), 6);
			Assert.Equal(225, Lib.GetVectorDegree(c, new PointF(5, 15)), 6);
			Assert.Equal(315, Lib.GetVectorDegree(c, new PointF(5, 5)), 6);
			Assert.Equal(90, Lib.GetVectorDegree(c, new PointF(20, 10)), 6);
			Assert.True(double.IsNaN(Lib.GetVectorDegree(new PointF(0, 0), c)));
		}
	}
}
