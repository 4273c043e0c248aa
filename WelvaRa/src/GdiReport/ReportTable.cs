/*
 * Stacks rows vertically and lays them out across pages, resuming after the last finished row on
 * each call.
 */
namespace WelvaRa.GdiReport
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Data;

	public class ReportTable
	{
		public ReportRowCollection Rows { get { return rows; } }

		private bool Printed = false;
		private ReportRowCollection rows = new ReportRowCollection();

		public ReportTable()
		{
		}

		/// <summary>
		/// Loads every saved row whose TableID matches, in the order Select returns them.
		/// </summary>
		internal ReportTable(ReportData ds, int id)
		{
			ReportData.RowRow[] rr = (ReportData.RowRow[])ds.Row.Select(ds.Row.TableIDColumn.ColumnName + "=" + id);
			Rows.Clear();
			for (int i = 0; i < rr.Length; i++)
				Rows.Add(new ReportRow(ds, rr[i].ID));
		}

		/// <summary>
		/// Each row gets the room the rows above it left. At the first row that needs another page,
		/// the commands so far are returned. On the next call, rows already marked printed add
		/// nothing and pass rect on unchanged, so layout resumes at the unfinished row.
		/// </summary>
		internal ArrayList GetDrawCommands(Graphics g, ReportPageInfo pageInfo, RectangleF rect, int displaydpi, out RectangleF nextRect, out bool hasMorePages)
		{
			ArrayList arr = new ArrayList();
			nextRect = rect;
			hasMorePages = false;
			if (!Printed)
			{
				foreach (ReportRow row in this.Rows)
				{
					RectangleF nextSize;
					arr.AddRange(row.GetDrawCommands(g, pageInfo, nextRect, displaydpi, out nextSize, out hasMorePages));
					nextRect = nextSize;
					if (hasMorePages) return arr;
				}
				// Printed is set only after every row has finished.
				Printed = !hasMorePages;
			}
			return arr;
		}

		internal void ResetStates()
		{
			Printed = false;
			foreach (ReportRow row in this.Rows)
				row.ResetStates();
		}

		internal ReportTableStates SaveStates()
		{
			ReportTableStates states = new ReportTableStates();
			states.Printed = Printed;
			foreach (ReportRow row in this.Rows)
				states.RowStates.Add(row.SaveStates());
			return states;
		}

		/// <summary>
		/// States are matched to rows by index. Extra states are ignored, and rows without a state
		/// are left unchanged.
		/// </summary>
		internal void LoadStates(ReportTableStates s)
		{
			Printed = s.Printed;
			for (int i = 0; i < Rows.Count; i++)
			{
				if (i < s.RowStates.Count)
					Rows[i].LoadStates((ReportRowStates)s.RowStates[i]);
			}
		}

		/// <summary>
		/// The table row is added first so its generated ID can be given to each saved row.
		/// </summary>
		internal int SaveToDataSet(ReportData ds)
		{
			ReportData._TableRow t = ds._Table.New_TableRow();
			ds._Table.Rows.Add(t);
			foreach (ReportRow r in Rows)
				r.SaveToDataSet(ds, t.ID);
			return t.ID;
		}
	}

	internal class ReportTableStates
	{
		internal bool Printed = false;
		internal ArrayList RowStates = new ArrayList();
		internal ReportTableStates()
		{
		}
	}
}
