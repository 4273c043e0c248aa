/*
 * Builds a report section of header, content and footer cells, either by hand, from a DataTable
 * through template rows, or from saved ReportData, and lays it out page by page. The DataTable
 * path runs through the three ReportGroupFromDataTable overloads in turn: columns become a grid
 * template row, that template yields header and footer rows, and the last overload fills one
 * content row per data row. GetDrawCommands is called once per page. The Printed flag and the
 * cells' own states carry progress between calls, and SaveStates and LoadStates let callers
 * snapshot and restore that progress.
 */
namespace WelvaRa.GdiReport
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Data;

	public class ReportGroup
	{
		public ReportCell Header = new ReportCell();
		public ReportCell Content = new ReportCell();
		public ReportCell Footer = new ReportCell();

		/// <summary>
		/// Set once the whole group, content included, has been laid out. Later GetDrawCommands
		/// calls then return nothing until ResetStates.
		/// </summary>
		private bool Printed = false;

		public ReportGroup()
		{
		}

		public ReportGroup(DataTable tbl)
		{
			ReportGroupFromDataTable(tbl);
		}

		public ReportGroup(DataTable tbl, ReportRow gridTemplateRow)
		{
			ReportGroupFromDataTable(tbl, gridTemplateRow);
		}

		public ReportGroup(DataTable tbl, ReportRow headerTemplateRow, ReportRow gridTemplateRow, ReportRow footerTemplateRow)
		{
			ReportGroupFromDataTable(tbl, headerTemplateRow, gridTemplateRow, footerTemplateRow);
		}

		/// <summary>
		/// Loads the group whose ID matches. With no match, the three empty cells from the field
		/// initialisers stay.
		/// </summary>
		internal ReportGroup(ReportData ds, int id)
		{
			ReportData.GroupRow[] gr = (ReportData.GroupRow[])ds.Group.Select(ds.Group.IDColumn.ColumnName + "=" + id);
			if (gr.Length > 0)
			{
				ReportData.GroupRow g = gr[0];
				Header = new ReportCell(ds, g.HeaderCellID);
				Content = new ReportCell(ds, g.ContentCellID);
				Footer = new ReportCell(ds, g.FooterCellID);
			}
		}

		/// <summary>
		/// Makes one template cell per column, named after it so the content pass can look up its
		/// value. Left, right and top borders are 0.3 and the bottom border is 0.
		/// </summary>
		private void ReportGroupFromDataTable(DataTable tbl)
		{
			ReportRow gridTemplateRow = new ReportRow();
			ReportCell cell = null;
			foreach (DataColumn col in tbl.Columns)
			{
				cell = new ReportCell();
				gridTemplateRow.Cells.Add(cell);
				cell.Name = col.ColumnName;
				cell.SetBorders(0.3f, 0.3f, 0.3f, 0f);
				cell.SetMargins(2);
			}
			ReportGroupFromDataTable(tbl, gridTemplateRow);
		}

		/// <summary>
		/// Derives header and footer template rows from the grid template. They keep its widths,
		/// modes, fonts, borders and margins, but show the column name centred on silver.
		/// </summary>
		private void ReportGroupFromDataTable(DataTable tbl, ReportRow gridTemplateRow)
		{
			ReportRow headerRow = new ReportRow();
			ReportCell cell = null;
			foreach (ReportCell col in gridTemplateRow.Cells)
			{
				cell = new ReportCell();
				headerRow.Cells.Add(cell);
				cell.Width = col.Width;
				cell.WidthSizeMode = col.WidthSizeMode;
				cell.Format.Alignment = StringAlignment.Center;
				cell.BackgroundColor = Color.Silver;
				cell.Text = col.Name;
				cell.Font = col.Font;
				cell.SetBorders(col.LeftBorderWidth, col.RightBorderWidth, col.TopBorderWidth, col.BottomBorderWidth,
					col.LeftBorderColor, col.RightBorderColor, col.TopBorderColor, col.BottomBorderColor);
				cell.SetMargins(col.LeftMargin, col.RightMargin, col.TopMargin, col.BottomMargin);
			}

			{	// Repeat Row 
				ReportRow footerRow = new ReportRow();
				foreach (ReportCell col in gridTemplateRow.Cells)
				{
					cell = new ReportCell();
					footerRow.Cells.Add(cell);
					cell.Width = col.Width;
					cell.WidthSizeMode = col.WidthSizeMode;
					cell.Format.Alignment = StringAlignment.Center;
					cell.BackgroundColor = Color.Silver;
					cell.Text = col.Name;
					cell.Font = col.Font;
					cell.SetBorders(col.LeftBorderWidth, col.RightBorderWidth, col.TopBorderWidth, col.TopBorderWidth,
						col.LeftBorderColor, col.RightBorderColor, col.TopBorderColor, col.BottomBorderColor);
					cell.SetMargins(col.LeftMargin, col.RightMargin, col.TopMargin, col.BottomMargin);
				}
				ReportGroupFromDataTable(tbl, headerRow, gridTemplateRow, footerRow);
			}
		}

		/// <summary>
		/// Any template row may be null, and that part then keeps its current cell untouched. Each
		/// filled part gets zero borders and a new table, and its cells are copied field by field
		/// from the template.
		/// </summary>
		private void ReportGroupFromDataTable(DataTable tbl, ReportRow headerTemplateRow, ReportRow gridTemplateRow, ReportRow footerTemplateRow)
		{
			ReportRow row = null;
			ReportCell cell = null;
			if (headerTemplateRow != null)
			{
				this.Header.SetBorders(0);
				this.Header.Table = new ReportTable();
				row = new ReportRow();
				this.Header.Table.Rows.Add(row);
				foreach (ReportCell col in headerTemplateRow.Cells)
				{
					cell = new ReportCell();
					row.Cells.Add(cell);
					cell.Width = col.Width;
					cell.WidthSizeMode = col.WidthSizeMode;
					cell.Format = col.Format;
					cell.BackgroundColor = col.BackgroundColor;
					cell.Text = col.Text;
					cell.Font = col.Font;
					cell.SetBorders(col.LeftBorderWidth, col.RightBorderWidth, col.TopBorderWidth, col.BottomBorderWidth,
						col.LeftBorderColor, col.RightBorderColor, col.TopBorderColor, col.BottomBorderColor);
					cell.SetMargins(col.LeftMargin, col.RightMargin, col.TopMargin, col.BottomMargin);
				}
			}

			if (gridTemplateRow != null)
			{
				this.Content.SetBorders(0);
				this.Content.Table = new ReportTable();
				// One content row per DataRow, so an empty table gives a content table with no
				// rows.
				foreach (DataRow rowData in tbl.Rows)
				{
					row = new ReportRow();
					this.Content.Table.Rows.Add(row);

					foreach (ReportCell col in gridTemplateRow.Cells)
					{
						cell = new ReportCell();
						row.Cells.Add(cell);
						cell.Width = col.Width;
						cell.WidthSizeMode = col.WidthSizeMode;
						cell.Format = col.Format;
						cell.BackgroundColor = col.BackgroundColor;
						cell.Font = col.Font;
						cell.SetBorders(col.LeftBorderWidth, col.RightBorderWidth, col.TopBorderWidth, col.BottomBorderWidth,
							col.LeftBorderColor, col.RightBorderColor, col.TopBorderColor, col.BottomBorderColor);
						cell.SetMargins(col.LeftMargin, col.RightMargin, col.TopMargin, col.BottomMargin);
						try
						{
							// A template cell whose Name matches no column, or whose value is
							// DBNull, shows its template Text instead.
							if (tbl.Columns.Contains(col.Name) && rowData[col.Name] != DBNull.Value)
								cell.Text = rowData[col.Name].ToString();
							else
								cell.Text = col.Text;
						}
						catch (Exception ex)
						{
							// A failure reading a value is written into the cell instead of
							// stopping the build.
							cell.Text = "<Error : " + ex.Message + ">";
						}
					}
				}
			}
			
			if (footerTemplateRow != null)
			{
				this.Footer.SetBorders(0);
				this.Footer.Table = new ReportTable();
				row = new ReportRow();
				this.Footer.Table.Rows.Add(row);
				foreach (ReportCell col in footerTemplateRow.Cells)
				{
					cell = new ReportCell();
					row.Cells.Add(cell);
					cell.Width = col.Width;
					cell.WidthSizeMode = col.WidthSizeMode;
					cell.Format = col.Format;
					cell.BackgroundColor = col.BackgroundColor;
					cell.Text = col.Text;
					cell.Font = col.Font;
					cell.SetBorders(col.LeftBorderWidth, col.RightBorderWidth, col.TopBorderWidth, col.BottomBorderWidth,
						col.LeftBorderColor, col.RightBorderColor, col.TopBorderColor, col.BottomBorderColor);
					cell.SetMargins(col.LeftMargin, col.RightMargin, col.TopMargin, col.BottomMargin);
				}
			}
		}

		/// <summary>
		/// Lays the group into rect while keeping room for the footer below the content.
		/// hasMorePages means the content goes on at the next call.
		/// </summary>
		internal ArrayList GetDrawCommands(Graphics g, ReportPageInfo pageInfo, RectangleF rect, int displaydpi, out RectangleF nextRect, out bool hasMorePages)
		{
			ArrayList arr = new ArrayList();
			RectangleF cellSize;
			bool cellHasPages;
			nextRect = rect;
			hasMorePages = false;
			if (!Printed)
			{
				// Measures the footer first by laying it out at the page's far corner, outside the
				// drawing area, only to learn its height. The commands it returns are dropped.
				this.Footer.GetDrawCommands(g, pageInfo, new RectangleF(pageInfo.PageSize.Width, pageInfo.PageSize.Height, rect.Width, rect.Height), displaydpi, out cellSize, out cellHasPages);
				// If the footer cannot fit while rect already sits below other content, the whole
				// group moves to the next page with nothing drawn.
				if (cellHasPages && rect.Height < pageInfo.MaxAvailableHeight)
				{
					hasMorePages = true;
					return arr;
				}
				this.Footer.ResetStates();

				// Takes the footer height off rect, e.g. rect height 500 and footer height 40
				// gives diff 40 and a rect height of 460.
				float diff = rect.Height - cellSize.Height;
				rect.Height -= diff;

				arr.AddRange(this.Header.GetDrawCommands(g, pageInfo, rect, displaydpi, out cellSize, out cellHasPages));
				// Resetting the header once it has finished lets it be laid out again on a later
				// call.
				if (!cellHasPages)
					this.Header.ResetStates();
				nextRect = cellSize;
				float diffHeader = rect.Height - cellSize.Height;
				float bkMaxH = pageInfo.MaxAvailableHeight;
				// While the content is laid out, the full-page height is lowered by the header and
				// footer heights, so content rows compare against the room a fresh page really
				// leaves; it is restored right after. Example: 1000 with a header of 30 and a
				// footer of 40 gives 930.
				pageInfo.MaxAvailableHeight = bkMaxH - (diff + diffHeader);
				arr.AddRange(this.Content.GetDrawCommands(g, pageInfo, nextRect, displaydpi, out cellSize, out hasMorePages));
				nextRect = cellSize;
				pageInfo.MaxAvailableHeight += diff + diffHeader;
				// With no footer to draw, a content page break returns at once.
				if (hasMorePages && diff == 0)
					return arr;

				// The footer goes straight below the content even when the content continues, so
				// it also ends each page the group spans.
				arr.AddRange(this.Footer.GetDrawCommands(g, pageInfo, new RectangleF(rect.X, nextRect.Y, rect.Width, diff * 2), displaydpi, out cellSize, out cellHasPages));
				if (!cellHasPages)
					this.Footer.ResetStates();
				nextRect.Y += cellSize.Height;
				// The group counts as printed only when the content has no more pages.
				Printed = !hasMorePages;
			}
			return arr;
		}

		/// <summary>
		/// Clears progress in the group and all three cells, so the next GetDrawCommands starts
		/// from the beginning.
		/// </summary>
		internal void ResetStates()
		{
			Printed = false;
			this.Header.ResetStates();
			this.Content.ResetStates();
			this.Footer.ResetStates();
		}

		/// <summary>
		/// Snapshots the progress of the group and of each cell. Passing the result to LoadStates
		/// restores it.
		/// </summary>
		internal ReportGroupStates SaveStates()
		{
			ReportGroupStates states = new ReportGroupStates();
			states.Printed = Printed;
			states.HeaderState = Header.SaveStates();
			states.ContentState = Content.SaveStates();
			states.FooterState = Footer.SaveStates();
			return states;
		}

		/// <summary>
		/// Null parts of the snapshot leave those cells' states as they are.
		/// </summary>
		internal void LoadStates(ReportGroupStates s)
		{
			Printed = s.Printed;
			if (s.HeaderState != null)
				Header.LoadStates(s.HeaderState);
			if (s.ContentState != null)
				Content.LoadStates(s.ContentState);
			if (s.FooterState != null)
				Footer.LoadStates(s.FooterState);
		}

		/// <summary>
		/// The group row is added before the cells are saved, so it already has its ID. Each cell
		/// is stored with a parent ID of 0 and linked through the cell IDs that come back.
		/// </summary>
		internal int SaveToDataSet(ReportData ds)
		{
			ReportData.GroupRow gr = ds.Group.NewGroupRow();
			ds.Group.Rows.Add(gr);
			gr.HeaderCellID = Header.SaveToDataSet(ds, 0);
			gr.ContentCellID = Content.SaveToDataSet(ds, 0);
			gr.FooterCellID = Footer.SaveToDataSet(ds, 0);
			return gr.ID;
		}
	}

	/// <summary>
	/// Snapshot taken by ReportGroup.SaveStates; null cell states are skipped when it is loaded.
	/// </summary>
	internal class ReportGroupStates
	{
		internal ReportCellStates HeaderState = null;
		internal ReportCellStates ContentState = null;
		internal ReportCellStates FooterState = null;
		internal bool Printed = false;
		internal ReportGroupStates()
		{
		}
	}
}
