namespace WelvaRa.GdiReport
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Data;

	/// <summary>
	/// A row of cells whose print progress is kept so a page break can continue it on the next
	/// page.
	/// </summary>
	public class ReportRow
	{
		public ReportCellCollection Cells { get { return cells; } }

		private bool Printed = false;
		private ReportCellCollection cells = new ReportCellCollection();

		public bool AutoPageBreak = true;

		public ReportRow()
		{
		}

		internal ReportRow(ReportData ds, int id)
		{
			ReportData.RowRow[] rr = (ReportData.RowRow[])ds.Row.Select(ds.Row.IDColumn.ColumnName + "=" + id);
			if (rr.Length > 0)
			{
				ReportData.RowRow r = rr[0];
				this.AutoPageBreak = r.AutoPageBreak;
				// Cells are read back by row ID, in the order the selection returns them.
				ReportData.CellRow[] cr = (ReportData.CellRow[])ds.Cell.Select(ds.Cell.RowIDColumn.ColumnName + "=" + id);
				Cells.Clear();
				for (int i = 0; i < cr.Length; i++)
					Cells.Add(new ReportCell(ds, cr[i].ID));
			}
		}

		/// <summary>
		/// Lays the cells out side by side from the top of rect; the row is as tall as its tallest
		/// cell. hasMorePages means some cell goes on at the next call, on the next page.
		/// </summary>
		internal ArrayList GetDrawCommands(Graphics g, ReportPageInfo pageInfo, RectangleF rect, int displaydpi, out RectangleF nextRect, out bool hasMorePages)
		{
			ArrayList arr = new ArrayList();
			nextRect = rect;
			hasMorePages = false;
			if (Printed)
				return arr;

			float[] widths = GetCellWidths(rect.Width);
			float[] heights = new float[Cells.Count];
			ReportRowStates states = SaveStates();
			arr = GetCellCommands(g, pageInfo, rect, displaydpi, widths, heights, 0, out hasMorePages);
			float height = 0;
			foreach (float h in heights)
				height = Math.Max(height, h);

			// Below other content, a row that must stay whole and does not fit moves to the next
			// page.
			if (hasMorePages && !AutoPageBreak && rect.Height < pageInfo.MaxAvailableHeight)
			{
				LoadStates(states);
				return new ArrayList();
			}
			// A cell shorter than the row whose background or side and bottom borders show is laid
			// out again, with them stretched to the row's bottom.
			for (int i = 0; i < Cells.Count; i++)
			{
				ReportCell cell = Cells[i];
				bool borders = cell.ExtendBordersToBottom && cell.LeftBorderWidth + cell.RightBorderWidth + cell.BottomBorderWidth > 0;
				bool background = cell.ExtendBackgroundColorToBottom && cell.BackgroundColor.A > 0;
				if (heights[i] < height && (borders || background))
				{
					LoadStates(states);
					arr = GetCellCommands(g, pageInfo, rect, displaydpi, widths, heights, height, out hasMorePages);
					break;
				}
			}
			Printed = !hasMorePages;
			nextRect = new RectangleF(rect.X, rect.Y + height, rect.Width, Math.Max(0, rect.Height - height));
			return arr;
		}

		ArrayList GetCellCommands(Graphics g, ReportPageInfo pageInfo, RectangleF rect, int displaydpi, float[] widths, float[] heights, float rowHeight, out bool hasMorePages)
		{
			ArrayList arr = new ArrayList();
			hasMorePages = false;
			float x = rect.X;
			for (int i = 0; i < Cells.Count; i++)
			{
				RectangleF cellNext;
				bool cellHasPages;
				arr.AddRange(Cells[i].GetDrawCommands(g, pageInfo, new RectangleF(x, rect.Y, widths[i], rect.Height), displaydpi, rowHeight, out cellNext, out cellHasPages));
				heights[i] = rect.Height - cellNext.Height;
				hasMorePages |= cellHasPages;
				x += widths[i];
			}
			return arr;
		}

		/// <summary>
		/// Absolute cells take their Width; Percentage cells share what is left, never below 0, in
		/// proportion to their Width. A cell that extends its borders to the right takes the room
		/// the cells leave.
		/// </summary>
		float[] GetCellWidths(float width)
		{
			float avlW = width;
			float sumW = 0;
			foreach (ReportCell cell in Cells)
			{
				if (cell.WidthSizeMode == ReportCellSizeMode.Percentage)
					sumW += cell.Width;
				else
					avlW = Math.Max(0, avlW - cell.Width);
			}
			float[] widths = new float[Cells.Count];
			float left = width;
			for (int i = 0; i < Cells.Count; i++)
			{
				if (Cells[i].WidthSizeMode == ReportCellSizeMode.Percentage)
					widths[i] = sumW > 0 ? avlW * Cells[i].Width / sumW : 0;
				else
					widths[i] = Cells[i].Width;
				left -= widths[i];
			}
			for (int i = 0; i < Cells.Count && left > 0; i++)
			{
				if (Cells[i].ExtendBordersToRight)
				{
					widths[i] += left;
					left = 0;
				}
			}
			return widths;
		}

		internal void ResetStates()
		{
			Printed = false;
			foreach (ReportCell cell in this.Cells)
				cell.ResetStates();
		}

		internal ReportRowStates SaveStates()
		{
			ReportRowStates states = new ReportRowStates();
			states.Printed = Printed;
			foreach (ReportCell cell in this.Cells)
				states.CellStates.Add(cell.SaveStates());
			return states;
		}

		/// <summary>
		/// Cell states are matched by position; extra cells or extra saved states are ignored.
		/// </summary>
		internal void LoadStates(ReportRowStates s)
		{
			Printed = s.Printed;
			for (int i = 0; i < Cells.Count; i++)
			{
				if (i < s.CellStates.Count)
					Cells[i].LoadStates((ReportCellStates)s.CellStates[i]);
			}
		}

		internal int SaveToDataSet(ReportData ds, int tableId)
		{
			ReportData.RowRow r = ds.Row.NewRowRow();
			// The row is added before its cells are saved so r.ID can be given to them as their
			// parent.
			ds.Row.Rows.Add(r);
			r.TableID = tableId;
			r.AutoPageBreak = this.AutoPageBreak;
			foreach (ReportCell c in Cells)
				c.SaveToDataSet(ds, r.ID);
			return r.ID;
		}
	}

	internal class ReportRowStates
	{
		internal bool Printed = false;
		internal ArrayList CellStates = new ArrayList();
		internal ReportRowStates()
		{
		}
	}

	public class ReportRowCollection : CollectionBase
	{
		public ReportRow this[int index]
		{
			get { return ((ReportRow)(base[index])); }
			set { base[index] = value; }
		}

		/// <summary>
		/// Adding the same instance twice leaves the collection unchanged and returns Count instead
		/// of an index.
		/// </summary>
		public int Add(ReportRow x)
		{
			if (!(Contains(x)))
				return (base.Add(x));
			else
				return Count;
		}

		/// <summary>
		/// Compares references, not contents.
		/// </summary>
		public bool Contains(ReportRow x)
		{
			foreach (ReportRow item in this)
				if (item == x)
					return (true);

			return (false);
		}

		public int IndexOf(ReportRow x)
		{
			return (base.IndexOf(x));
		}

		public void Insert(int index, ReportRow x)
		{
			base.Insert(index, x);
		}

		public void Remove(ReportRow x)
		{
			base.Remove(x);
		}

		public ReportRowEnumerator GetEnumerator()
		{
			return (new ReportRowEnumerator(this));
		}
	}

	public class ReportRowEnumerator : EnumeratorBase
	{
		public ReportRowEnumerator(ReportRowCollection col) : base(col)
		{
		}

		public ReportRow Current
		{
			get { return ((ReportRow)(base.Current)); }
		}
	}
}
