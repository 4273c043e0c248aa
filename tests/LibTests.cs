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
			Assert.Equal(20, Lib.RoundToNearest(17, 5, "ceil"));
			Assert.Equal(15, Lib.RoundToNearest(17, 5, "floor"));
			Assert.Equal(15, Lib.RoundToNearest(16, 5, "round"));
			Assert.Equal(-20, Lib.RoundToNearest(-17, 5, "floor"));
			Assert.Equal(0, Lib.RoundToNearest(17, 5, "up"));
		}
	}
}
