/*
 * Static helpers for the report code: rounding to a multiple, parsing a font from its text form,
 * and picking contrast, grey and random colours. They also build HTML colour strings, get image
 * bytes, convert angles and find the direction of a vector.
 */
namespace WelvaRa
{
	using System;
	using System.Drawing;
	using System.Drawing.Printing;
	using System.IO;

	public class Lib
	{
		const double cDegreesToRadian = Math.PI / 180.0;
		const double cRadianToDegrees = 180.0 / Math.PI;

		internal const bool Demo = true;

		private Lib()
		{
		}

		/// <summary>
		/// Divides by Nearest, rounds the quotient by Mode and multiplies back; an unknown Mode
		/// gives 0. Example: 17 to the nearest 5 gives 20 with ceil and 15 with round or floor.
		/// Math.Round rounds halves to even, so 25 to the nearest 10 gives 20.
		/// </summary>
		public static int RoundToNearest(int Num, int Nearest, string Mode)
		{
			double newnum = (double)Num / Nearest;
			int ret = 0;
			if (Mode == "ceil")
				ret = (int)Math.Ceiling(newnum);
			else if (Mode == "round")
				ret = (int)Math.Round(newnum);
			else if (Mode == "floor")
				ret = (int)Math.Floor(newnum);
			return ret * Nearest;
		}

		/// <summary>
		/// Reads the text Font.ToString produces, such as [Font: Name=Arial, Size=8.25, Units=3,
		/// GdiCharSet=0, GdiVerticalFont=False]. Each value is cut between its key and the next
		/// key, and the last one drops the closing bracket. Size is parsed with the current
		/// culture, and the style comes from the argument, not the string. A missing key or bad
		/// value returns null.
		/// </summary>
		public static Font ParseFont(string fontstr, FontStyle style)
		{
			try
			{
				string fontname = fontstr.Substring(fontstr.IndexOf("Name=") + 5, fontstr.IndexOf(", Size=") - fontstr.IndexOf("Name=") - 5);
				string fontsize = fontstr.Substring(fontstr.IndexOf("Size=") + 5, fontstr.IndexOf(", Units=") - fontstr.IndexOf("Size=") - 5);
				string fontunits = fontstr.Substring(fontstr.IndexOf("Units=") + 6, fontstr.IndexOf(", GdiCharSet=") - fontstr.IndexOf("Units=") - 6);
				string fontgdicharset = fontstr.Substring(fontstr.IndexOf("GdiCharSet=") + 11, fontstr.IndexOf(", GdiVerticalFont=") - fontstr.IndexOf("GdiCharSet=") - 11);
				string fontgdiver = fontstr.Substring(fontstr.IndexOf("GdiVerticalFont=") + 16, fontstr.Length - fontstr.IndexOf("GdiVerticalFont=") - 16 - 1);

				return new Font(fontname, float.Parse(fontsize), style,
					(GraphicsUnit)int.Parse(fontunits), Byte.Parse(fontgdicharset), bool.Parse(fontgdiver));
			}
			catch
			{
				return null;
			}
		}

		public static Font ParseFont(string fontstr, int style)
		{
			return ParseFont(fontstr, (FontStyle)style);
		}

		public static Color GetContrastColor(Color color)
		{
			return GetContrastColor(color, 0, 0, 0);
		}

		/// <summary>
		/// Inverts each channel and keeps alpha. Mid grey, with all channels from 91 to 164,
		/// becomes black, and any channel whose inverse is within 20 of itself becomes 0. Offsets
		/// are then added and clamped to 0..255. Example: (0, 128, 255) inverts to (255, 127, 0);
		/// green is only 1 off, so it drops to 0, giving (255, 0, 0).
		/// </summary>
		public static Color GetContrastColor(Color color, int Roffset, int Goffset, int Boffset)
		{
			int r = color.R;
			int g = color.G;
			int b = color.B;
			int a = color.A;
			int rr = 255 - r;
			int gg = 255 - g;
			int bb = 255 - b;
			if (90 < r && r < 165 && 90 < g && g < 165 && 90 < b && b < 165)
			{
				rr = 0;
				gg = 0;
				bb = 0;
			}
			if (Math.Abs(rr - r) < 20) rr = 0;
			if (Math.Abs(gg - g) < 20) gg = 0;
			if (Math.Abs(bb - b) < 20) bb = 0;
			rr = Math.Min(255, Math.Max(rr + Roffset, 0));
			gg = Math.Min(255, Math.Max(gg + Goffset, 0));
			bb = Math.Min(255, Math.Max(bb + Boffset, 0));
			return Color.FromArgb(a, rr, gg, bb);
		}

		public static Color GetGrayScaleContrastColor(Color color)
		{
			int r = color.R;
			int g = color.G;
			int b = color.B;

			// Black for light colours and white for dark ones, judged by the integer mean of the
			// channels; alpha is ignored.
			int gr = (r + g + b) / 3;
			if (gr >= 128)
				return Color.Black;
			else
				return Color.White;
		}

		public static Color GetGrayScaleColor(Color color)
		{
			int r = color.R;
			int g = color.G;
			int b = color.B;
			int a = color.A;

			// Integer mean of the three channels, with alpha kept.
			int gr = (r + g + b) / 3;
			return Color.FromArgb(a, gr, gr, gr);
		}

		public static Color GetRandomColor(Random r)
		{
			int cr = r.Next(0, 255);
			int cg = r.Next(0, 255);
			int cb = r.Next(0, 255);
			return Color.FromArgb(cr, cg, cb);
		}

		public static Color GetRandomColor()
		{
			return GetRandomColor(new Random());
		}

		/// <summary>
		/// Two upper-case hex digits per channel, and alpha is dropped. Example: (10, 255, 0) gives
		/// #0AFF00.
		/// </summary>
		public static string GetHTMLColor(Color color)
		{
			string r = color.R.ToString("X");
			string g = color.G.ToString("X");
			string b = color.B.ToString("X");
			if (r.Length == 1) r = "0" + r;
			if (g.Length == 1) g = "0" + g;
			if (b.Length == 1) b = "0" + b;
			return "#" + r + g + b;
		}

		/// <summary>
		/// Saves the image to a temporary file, reads it back byte by byte, then deletes the file.
		/// </summary>
		public static byte[] GetPictureBytes(Image img)
		{
			string fn = Path.GetTempFileName();
			img.Save(fn);
			FileStream fs = File.OpenRead(fn);
			byte[] ret = new byte[fs.Length];
			for (int i = 0; i < ret.Length; i++)
				ret[i] = (byte)fs.ReadByte();
			fs.Close();
			File.Delete(fn);
			return ret;
		}

		public static double ToRadians(double degrees)
		{
			return (degrees * cDegreesToRadian);
		}

		public static double ToDegrees(double radians)
		{
			return (radians * cRadianToDegrees);
		}

		/// <summary>
		/// Direction from spt to ept in degrees, clockwise from straight up in screen coordinates
		/// where y grows downward: up is 0, right 90, down 180 and left 270. Example: (10, 10) to
		/// (20, 0) has dx 10 and dy 10, giving asin(10/14.14) = 45. A point at (0, 0) counts as
		/// empty and gives NaN, as do two equal points, through asin of 0/0.
		/// </summary>
		public static double GetVectorDegree(PointF spt, PointF ept)
		{
			double ret = Double.NaN;
			if (!spt.IsEmpty && !ept.IsEmpty)
			{
				double dx = Math.Abs(ept.X - spt.X);
				double dy = Math.Abs(ept.Y - spt.Y);
				double d = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
				if ((spt.X == ept.X && spt.Y >= ept.Y) ||
					(spt.X < ept.X && spt.Y > ept.Y))
				{ ret = ToDegrees(Math.Asin(dx / d)); }
				else if ((spt.Y == ept.Y && spt.X <= ept.X) ||
					(spt.X < ept.X && spt.Y < ept.Y))
				{ ret = 90 + ToDegrees(Math.Asin(dy / d)); }
				else if ((spt.X == ept.X && spt.Y <= ept.Y) ||
					(spt.X > ept.X && spt.Y < ept.Y))
				{ ret = 180 + ToDegrees(Math.Asin(dx / d)); }
				else if ((spt.Y == ept.Y && spt.X >= ept.X) ||
					(spt.X > ept.X && spt.Y > ept.Y))
				{ ret = 270 + ToDegrees(Math.Asin(dy / d)); }
			}
			return ret;
		}
	}
}
