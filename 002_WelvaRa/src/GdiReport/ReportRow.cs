namespace WelvaRa.GdiReport
{
	using System;
	using System.Collections;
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
