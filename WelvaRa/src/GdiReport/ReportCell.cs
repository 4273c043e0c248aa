/*
 * A ReportCell is a box in the report tree. It holds a background, borders, margins and one kind
 * of content (a nested group, a table, a bitmap or vector image, RTF, or plain text) and turns
 * itself into DrawCommands for a rectangle of a page. Layout can be resumed: lastPrintChar,
 * together with the states of any nested group or table, records how far printing got, so repeated
 * GetDrawCommands calls print the content page by page, and SaveStates and LoadStates let a layout
 * attempt be undone. Constructors build a default cell, wrap a DataTable or DataSet in generated
 * title, caption, data and end rows, or rebuild a cell from ReportData rows; SaveToDataSet writes
 * the same fields back. ReportCellCollection and its enumerator give typed access to a row's
 * cells.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using WelvaRa.Drawings;

namespace WelvaRa.GdiReport
{
	public class ReportCell
	{
		/// <summary>
		/// Group and Table hold nested content. When both are set, GetContentCommands prints only
		/// the Group.
		/// </summary>
		public ReportGroup Group = null;
		public ReportTable Table = null;

		// properties relating to backgrounds
		public Color BackgroundColor = Color.Transparent;
		/// <summary>
		/// When true, the background reaches down to the row height passed to GetDrawCommands
		/// instead of stopping at the cell's own height.
		/// </summary>
		public bool ExtendBackgroundColorToBottom = true;

		// properties relating to borders
		public float LeftBorderWidth = 0, RightBorderWidth = 0, 
			TopBorderWidth = 0, BottomBorderWidth = 0;
		public Color LeftBorderColor = Color.Black, RightBorderColor = Color.Black, 
			TopBorderColor = Color.Black, BottomBorderColor = Color.Black;
		public bool ExtendBordersToBottom = true;
		public bool ExtendBordersToRight = false;

		// properties relating to margins 
		public float LeftMargin = 0, RightMargin = 0, TopMargin = 0, BottomMargin = 0;

		
		// properties relating to output of the cell to document
		public string Name = "";

		/// <summary>
		/// A non-empty Rtf is printed instead of Text, but only when no group, table or image is
		/// set.
		/// </summary>
		public string Rtf = ""; 
		public string Text = "";
		/// <summary>
		/// Every constructor replaces this font with DefaultFont.
		/// </summary>
		public Font Font = new Font("Tahoma", 7, FontStyle.Regular, GraphicsUnit.Point);
		public Color TextColor = Color.Black;
		public StringFormat Format = new StringFormat();

		public Image Image = null;

		public IVectorImage VectorImage = null;
		
		/// <summary>
		/// Actual draws a bitmap scaled by the display resolution; BestFit scales the image to the
		/// content width.
		/// </summary>
		public ReportCellImageSizeMode ImageSizeMode = ReportCellImageSizeMode.Actual;

		public ReportCellSizeMode WidthSizeMode = ReportCellSizeMode.Percentage;
		public float Width = 1;

		/// <summary>
		/// With AutoPageBreak false, unfinished content is not split below other content on a page.
		/// ForceNewPage makes the cell start on a new page unless it is already at the top of one.
		/// </summary>
		public bool AutoPageBreak = true;
		public bool ForceNewPage = false;

		/// <summary>
		/// A single Font instance shared by every cell that does not set its own.
		/// </summary>
		public static Font DefaultFont = new Font("Tahoma", 7, FontStyle.Regular, GraphicsUnit.Point);

		/// <summary>
		/// The index in Text of the next character to print. It is -1 once the cell is finished and
		/// 0 after ResetStates.
		/// </summary>
		protected int lastPrintChar = 0;

		public string NodeName = "";

		public ReportCell()
		{
			Font = DefaultFont;
		}

		public ReportCell(DataTable tbl)
		{
			Font = DefaultFont;
			ReportCellFromDataTable(tbl);
		}

		public ReportCell(DataTable tbl, ReportRow gridTemplateRow)
		{
			Font = DefaultFont;
			ReportCellFromDataTable(tbl, gridTemplateRow);
		}

		public ReportCell(DataTable tbl, ReportRow headerTemplateRow, ReportRow gridTemplateRow, ReportRow footerTemplateRow)
		{
			Font = DefaultFont;
			ReportCellFromDataTable(tbl, headerTemplateRow, gridTemplateRow, footerTemplateRow);
		}

		public ReportCell(DataSet ds)
		{
			Font = DefaultFont;
			ReportCellFromDataSet(ds);
		}

		public ReportCell(DataSet ds, ReportRow gridTemplateRow)
		{
			Font = DefaultFont;
			ReportCellFromDataSet(ds, gridTemplateRow);
		}

		public ReportCell(DataSet ds, ReportRow headerTemplateRow, ReportRow gridTemplateRow, ReportRow footerTemplateRow)
		{
			Font = DefaultFont;
			ReportCellFromDataSet(ds, headerTemplateRow, gridTemplateRow, footerTemplateRow);
		}

		internal ReportCell(ReportData ds, int id)
		{
			Font = DefaultFont;

			// Rows are found with an ID filter expression. With no match, the cell keeps its
			// defaults.
			ReportData.CellRow[] rows = (ReportData.CellRow[]) ds.Cell.Select(ds.Cell.IDColumn.ColumnName + "=" + id);
			
			if (rows.Length > 0)
			{
				ReportData.CellRow row = rows[0];
				this.BackgroundColor = System.Drawing.Color.FromArgb(row.BackgroundColor);
				this.ExtendBackgroundColorToBottom = row.ExtendBackgroundColorToBottom;

				this.LeftBorderWidth = row.LeftBorderWidth;
				this.RightBorderWidth = row.RightBorderWidth;
				this.TopBorderWidth = row.TopBorderWidth;
				this.BottomBorderWidth = row.BottomBorderWidth;
				this.LeftBorderColor = System.Drawing.Color.FromArgb(row.LeftBorderColor);
				this.RightBorderColor = System.Drawing.Color.FromArgb(row.RightBorderColor);
				this.TopBorderColor = System.Drawing.Color.FromArgb(row.TopBorderColor);
				this.BottomBorderColor = System.Drawing.Color.FromArgb(row.BottomBorderColor);
				this.ExtendBordersToBottom = row.ExtendBordersToBottom;
				this.ExtendBordersToRight = row.ExtendBordersToRight;

				this.LeftMargin = row.LeftMargin;
				this.RightMargin = row.RightMargin;
				this.TopMargin = row.TopMargin;
				this.BottomMargin = row.BottomMargin;
				
				this.Rtf = row.Rtf;
				this.Text = row.Text;
				this.Font = Lib.ParseFont(row.Font, row.FontStyle);
				this.TextColor = System.Drawing.Color.FromArgb(row.TextColor);

				this.Format.Alignment = (StringAlignment) row.Format_Alignment;
				this.Format.FormatFlags = (StringFormatFlags) row.Format_FormatFlags;
				this.Format.LineAlignment = (StringAlignment) row.Format_LineAlignment;
				this.Format.Trimming = (StringTrimming) row.Format_Trimming;

				this.ImageSizeMode = (ReportCellImageSizeMode) row.ImageSizeMode;
				this.WidthSizeMode = (ReportCellSizeMode) row.WidthSizeMode;
				this.Width = row.Width;
				this.AutoPageBreak = row.AutoPageBreak;
				this.ForceNewPage = row.ForceNewPage;
				
				if (!row.IsImageNull())
				{
					// The MemoryStream is left undisposed, because a Bitmap made from a stream
					// reads from it for its whole lifetime.
					MemoryStream ms = new MemoryStream(row.Image);
					this.Image = new Bitmap(ms);
				}
				if (!row.IsVectorImageNull())
				{
					this.VectorImage = ChartLib.GetChartFromDataSet(row.VectorImage);
				}
				if (!row.IsTableIDNull())
				{
					// Any nested table and group are rebuilt recursively from their own ids.
					this.Table = new ReportTable(ds, row.TableID);
				}
				if (!row.IsGroupIDNull())
				{
					this.Group = new ReportGroup(ds, row.GroupID);
				}
			}
		}

		void ReportCellFromDataTable(DataTable tbl)
		{
			// This cell becomes a four-row table (title, caption, data, end line), and the
			// DataTable's rows go into a ReportGroup in the third row.
			ReportCell groupCell = GetGroupCellForDataTableReportCell(tbl);

			groupCell.Group = new ReportGroup(tbl);
		}

		void ReportCellFromDataTable(DataTable tbl, ReportRow gridTemplateRow)
		{
			ReportCell groupCell = GetGroupCellForDataTableReportCell(tbl);

			groupCell.Group = new ReportGroup(tbl, gridTemplateRow);
		}

		void ReportCellFromDataTable(DataTable tbl, ReportRow headerTemplateRow, ReportRow gridTemplateRow, ReportRow footerTemplateRow)
		{
			ReportCell groupCell = GetGroupCellForDataTableReportCell(tbl);

			groupCell.Group = new ReportGroup(tbl, headerTemplateRow, gridTemplateRow, footerTemplateRow);
		}

		/// <summary>
		/// Returns the empty cell of the third row, so each ReportCellFromDataTable overload can
		/// put its own ReportGroup there.
		/// </summary>
		ReportCell GetGroupCellForDataTableReportCell(DataTable tbl)
		{
			this.SetBorders(0);
			this.Table = new ReportTable();

			ReportRow titleRow	= new ReportRow();
			ReportRow captionRow	= new ReportRow();
			ReportRow groupRow = new ReportRow();
			ReportRow sumRow	= new ReportRow();

			this.Table.Rows.Add(titleRow);
			this.Table.Rows.Add(captionRow);
			this.Table.Rows.Add(groupRow);
			this.Table.Rows.Add(sumRow);

			ReportCell titleCell = new ReportCell();
			titleRow.Cells.Add(titleCell);

			ReportCell captionCellLeft = new ReportCell();
			ReportCell captionCellRight = new ReportCell();
			captionRow.Cells.Add(captionCellLeft);
			captionRow.Cells.Add(captionCellRight);

			ReportCell groupCell = new ReportCell();
			groupRow.Cells.Add(groupCell);

			ReportCell sumCell = new ReportCell();
			sumRow.Cells.Add(sumCell);

			// title
			if (tbl.ExtendedProperties.Contains("TableName"))
			{
				titleCell.Text =  tbl.ExtendedProperties["TableName"].ToString();
			}
			else
			{
				titleCell.Text = tbl.TableName;
			}
			titleCell.Format.Alignment = StringAlignment.Center;
			titleCell.Font = new Font("Tahoma", 10, FontStyle.Bold, GraphicsUnit.Point);
			titleCell.SetBorders(0);
			
			// caption
			captionCellLeft.SetBorders(0);
			captionCellLeft.BottomMargin = 10;
			captionCellLeft.Text = "";
			// Every other extended property is added as key then value, with no separator: A=1 and
			// B=2 give A1B2 or B2A1, depending on the order of the property collection.
			foreach (string key in tbl.ExtendedProperties.Keys)
			{
				if (key != "TableName")
				{
                    captionCellLeft.Text += key + tbl.ExtendedProperties[key].ToString();
				}
			}
			// The time is read when the cell is built, not when it is printed.
			captionCellRight.Text = "Printed On : " + DateTime.Now.ToString("dd MMM yyyy (ddd) hh:mm tt");
			captionCellRight.BottomMargin = 10;
			// The right caption has a fixed width of 250 in absolute mode, and the left caption
			// keeps the default percentage width.
			captionCellRight.Width = 250;
			captionCellRight.WidthSizeMode = ReportCellSizeMode.Absolute;
			captionCellRight.Format.Alignment = StringAlignment.Far;
			captionCellRight.SetBorders(0);
			
			// no results
			groupCell.SetBorders(0);

			// footer
			sumCell.SetBorders(0);
			sumCell.Format.Alignment = StringAlignment.Center;
			sumCell.TopMargin = 10;
			sumCell.Text = "- End of Report -";
			
			return groupCell;
		}

        void ReportCellFromDataSet(DataSet ds)
		{
            ArrayList rows = GetGroupRowsForDataSetReportCell(ds);

            // rows holds one entry per table in table order, so table i goes into the row made for
            // it.
            for (int i = 0; i < ds.Tables.Count; i++)
			{
                if (i < rows.Count)
				{
                    ReportCell tableCell = new ReportCell(ds.Tables[i]);
					tableCell.SetBorders(0);

					((ReportRow) rows[i]).Cells.Add(tableCell);
				}
			}
		}

		void ReportCellFromDataSet(DataSet ds, ReportRow gridTemplateRow)
		{
			ArrayList rows = GetGroupRowsForDataSetReportCell(ds);
			
			for (int i = 0; i < ds.Tables.Count; i++)
			{
				if (i < rows.Count)
				{
					ReportCell tableCell = new ReportCell(ds.Tables[i], gridTemplateRow);
					tableCell.SetBorders(0);

					((ReportRow) rows[i]).Cells.Add(tableCell);
				}
			}
		}

		void ReportCellFromDataSet(DataSet ds, ReportRow headerTemplateRow, ReportRow gridTemplateRow, ReportRow footerTemplateRow)
		{
			ArrayList rows = GetGroupRowsForDataSetReportCell(ds);
			
			for (int i = 0; i < ds.Tables.Count; i++)
			{
				if (i < rows.Count)
				{
					ReportCell tableCell = new ReportCell(ds.Tables[i], headerTemplateRow, gridTemplateRow, footerTemplateRow);
					tableCell.SetBorders(0);

					((ReportRow) rows[i]).Cells.Add(tableCell);
				}
			}
		}

        /// <summary>
        /// Lays this cell out as a title row, a caption row, one empty row per DataTable and an end
        /// line, and returns the per-table rows in order.
        /// </summary>
        ArrayList GetGroupRowsForDataSetReportCell(DataSet ds)
        {
            this.SetBorders(0);
            this.Table = new ReportTable();

			ReportRow titleRow	= new ReportRow();
			this.Table.Rows.Add(titleRow);

			ReportCell titleCell = new ReportCell();
			titleRow.Cells.Add(titleCell);
			

			// dataset title
			if (ds.ExtendedProperties.Contains("DataSetName"))
			{
				// A DataSetName extended property replaces the DataSet's own name.
				titleCell.Text =  ds.ExtendedProperties["DataSetName"].ToString();
			}
			else
			{
				titleCell.Text = ds.DataSetName;
			}
			titleCell.Format.Alignment = StringAlignment.Center;
			titleCell.Font = new Font("Tahoma", 10, FontStyle.Bold, GraphicsUnit.Point);
			titleCell.SetBorders(0);

			ReportRow captionRow	= new ReportRow();
            this.Table.Rows.Add(captionRow);

			ReportCell captionCellLeft = new ReportCell();
			ReportCell captionCellRight = new ReportCell();
			captionRow.Cells.Add(captionCellLeft);
			captionRow.Cells.Add(captionCellRight);

			// dataset caption
			captionCellLeft.SetBorders(0);
			captionCellLeft.BottomMargin = 10;
			captionCellLeft.Text = "";
			foreach (string key in ds.ExtendedProperties.Keys)
			{
				if (key != "DataSetName")
				{
					// Keys and values are joined with no separator, as in the DataTable caption.
					captionCellLeft.Text += key + ds.ExtendedProperties[key].ToString();
				}
			}
			captionCellRight.Text = "Printed On : " + DateTime.Now.ToString("dd MMM yyyy (ddd) hh:mm tt");
			captionCellRight.BottomMargin = 10;
			captionCellRight.Width = 250;
			captionCellRight.WidthSizeMode = ReportCellSizeMode.Absolute;
			captionCellRight.Format.Alignment = StringAlignment.Far;
			captionCellRight.SetBorders(0);


			ArrayList rows = new ArrayList();

			for (int i = 0; i < ds.Tables.Count; i++)
			{
				ReportRow tableRow = new ReportRow();
				this.Table.Rows.Add(tableRow);
				rows.Add(tableRow);
			}

			ReportRow footerRow	= new ReportRow();
            this.Table.Rows.Add(footerRow);

			ReportCell footerCell = new ReportCell();
			footerRow.Cells.Add(footerCell);

			// dataset footer
			footerCell.SetBorders(0);
			footerCell.Format.Alignment = StringAlignment.Center;
			footerCell.TopMargin = 10;
			footerCell.Text = "- End of Report -";
			
			return rows;
		}

		/// <summary>
		/// The other SetBorders overloads all pass through this one or through the widths-only and
		/// colors-only forms below.
		/// </summary>
		public void SetBorders(float leftW, float rightW, float topW, float bottomW, Color leftC, Color rightC, Color topC, Color bottomC)
		{
			this.LeftBorderWidth = leftW;
			this.RightBorderWidth = rightW;
			this.TopBorderWidth = topW;
			this.BottomBorderWidth = bottomW;
			this.LeftBorderColor = leftC;
			this.RightBorderColor = rightC;
			this.TopBorderColor = topC;
			this.BottomBorderColor = bottomC;
		}

		public void SetBorders(float leftW, float rightW, float topW, float bottomW)
		{
			this.LeftBorderWidth = leftW;
			this.RightBorderWidth = rightW;
			this.TopBorderWidth = topW;
			this.BottomBorderWidth = bottomW;
		}

		public void SetBorders(Color leftC, Color rightC, Color topC, Color bottomC)
		{
			this.LeftBorderColor = leftC;
			this.RightBorderColor = rightC;
			this.TopBorderColor = topC;
			this.BottomBorderColor = bottomC;
		}

		/// <summary>
		/// Sets all four sides to width w and color c.
		/// </summary>
		public void SetBorders(float w, Color c)
		{
			this.SetBorders(w, w, w, w, c, c, c, c);
		}

		public void SetBorders(float w)
		{
			this.SetBorders(w, w, w, w);
		}

		public void SetBorders(Color c)
		{
			this.SetBorders(c, c, c, c);
		}

		public void SetMargins(float leftW, float rightW, float topW, float bottomW)
		{
			this.LeftMargin = leftW;
			this.RightMargin = rightW;
			this.TopMargin = topW;
			this.BottomMargin = bottomW;
		}

		public void SetMargins(float w)
		{
			this.SetMargins(w, w, w, w);
		}

		// for rendering as images
		public void SaveVectorImage(int w, string path)
		{
			// In BestFit mode the image is resized to w minus margins and border widths, rounded
			// up: w 500 with margins 10 and 10 and borders 1 and 1 fits it to 478. The new size
			// stays in VectorImage, and the bitmap is saved as a JPEG at path.
			if (ImageSizeMode == ReportCellImageSizeMode.BestFit)
			{
				// adapt the size of the image to fit
				FitVectorImage(w - (Math.Ceiling(this.LeftMargin + this.RightMargin + this.LeftBorderWidth + this.RightBorderWidth)));
			}

			using (Bitmap bitmap = new Bitmap(VectorImage.Width, VectorImage.Height))
			using (Graphics gph = Graphics.FromImage(bitmap))
			{
				VectorImage.DrawToGraphics(gph, 0, 0);
				bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
			}
		}

		// The new size is written back into VectorImage. A 956 by 400 image fitted to width 478
		// becomes 478 by 200.
		void FitVectorImage(double width)
		{
			float ratio = (float) (width / this.VectorImage.Width);
			VectorImage.Width = (int) Math.Floor(VectorImage.Width * ratio);
			VectorImage.Height = (int) Math.Floor(VectorImage.Height * ratio);
		}

		/// <summary>
		/// Does nothing in this class; the method is virtual so a subclass can render Rtf.
		/// </summary>
		public virtual void SaveRtfImage(int w, string path)
		{
		}

		/// <summary>
		/// Passes rect straight to the table and returns the table's nextRect and hasMorePages
		/// unchanged.
		/// </summary>
		ArrayList GetPrintTableCommands(Graphics g, ReportPageInfo pageInfo, RectangleF rect, int displaydpi, out RectangleF nextRect, out bool hasMorePages)
		{
			ArrayList drawcommands = new ArrayList();

			nextRect = rect;
			hasMorePages = false;

			RectangleF reportTableNextRect;
			drawcommands.AddRange(this.Table.GetDrawCommands(g, pageInfo, rect, displaydpi, out reportTableNextRect, out hasMorePages));
			nextRect = reportTableNextRect;

			return drawcommands;
		}

		/// <summary>
		/// This base version prints nothing and uses no room, so an Rtf cell with no override
		/// prints as empty.
		/// </summary>
		protected virtual ArrayList GetPrintRtfCommands(Graphics g, ReportPageInfo pageInfo, RectangleF rect, int displaydpi, out RectangleF nextRect, out bool hasMorePages)
		{
			ArrayList drawcommands = new ArrayList();

			nextRect = rect;
			hasMorePages = false;

			return drawcommands;
		}

		/// <summary>
		/// Lays the cell out from the top of rect: background, content, then borders. nextRect is
		/// what is left of rect below the cell; hasMorePages means the content goes on from here at
		/// the next call, on the next page.
		/// </summary>
		internal ArrayList GetDrawCommands(Graphics g, ReportPageInfo pageInfo, RectangleF rect, int displaydpi, out RectangleF nextRect, out bool hasMorePages)
		{
			// A rowHeight of 0 makes the background and borders match the cell's own height.
			return GetDrawCommands(g, pageInfo, rect, displaydpi, 0, out nextRect, out hasMorePages);
		}

		/// <summary>
		/// rowHeight is the height of the row the cell stands in: a background or borders that
		/// extend to the bottom are drawn that tall.
		/// </summary>
		internal ArrayList GetDrawCommands(Graphics g, ReportPageInfo pageInfo, RectangleF rect, int displaydpi, float rowHeight, out RectangleF nextRect, out bool hasMorePages)
		{
			ArrayList drawcommands = new ArrayList();
			nextRect = rect;
			hasMorePages = false;
			// A cell printed to its end keeps -1 as its position until ResetStates.
			if (this.lastPrintChar < 0)
				return drawcommands;

			// Anything already on this page leaves less than the page's whole height.
			bool atTop = rect.Height >= pageInfo.MaxAvailableHeight;
			// With content above it, the cell draws nothing and asks for the next page. There rect
			// is the whole page, so atTop lets it through.
			if (this.ForceNewPage && !atTop)
			{
				hasMorePages = true;
				return drawcommands;
			}

			// top and bottom are the space taken by border and margin. A rect 200 wide with left
			// border 1, margins 5 and 5 and right border 1 leaves a content width of 188.
			float top = this.TopBorderWidth + this.TopMargin;
			float bottom = this.BottomMargin + this.BottomBorderWidth;
			RectangleF contentRect = new RectangleF(rect.X + this.LeftBorderWidth + this.LeftMargin, rect.Y + top,
				Math.Max(0, rect.Width - this.LeftBorderWidth - this.LeftMargin - this.RightMargin - this.RightBorderWidth),
				Math.Max(0, rect.Height - top - bottom));

			// States are saved before the content is laid out, so an attempt that must move to the
			// next page can be undone.
			ReportCellStates states = this.SaveStates();
			float bkMaxH = pageInfo.MaxAvailableHeight;
			// Nested content sees the page less this cell's borders and margins.
			pageInfo.MaxAvailableHeight -= rect.Height - contentRect.Height;
			RectangleF contentNext;
			ArrayList content = GetContentCommands(g, pageInfo, contentRect, displaydpi, atTop, out contentNext, out hasMorePages);
			// Restored right away, so sibling cells see the caller's value.
			pageInfo.MaxAvailableHeight = bkMaxH;
			// The height is the content used plus borders and margins: a contentRect 280 high with
			// 200 left unused gives 80 plus top plus bottom.
			float height = contentRect.Height - contentNext.Height + top + bottom;

			// Below other content, a cell that shows nothing of itself yet, or one that must stay
			// whole, moves to the next page.
			if (hasMorePages && !atTop && (contentNext.Height >= contentRect.Height || !this.AutoPageBreak))
			{
				// The layout is undone and no commands are returned, with hasMorePages still true
				// and nextRect equal to rect, so the cell starts over in full on the next page.
				this.LoadStates(states);
				return drawcommands;
			}
			// Marks the cell as finished, so later calls return nothing until ResetStates.
			if (!hasMorePages)
				this.lastPrintChar = -1;

			RectangleF box = new RectangleF(rect.X, rect.Y, rect.Width, this.ExtendBackgroundColorToBottom ? Math.Max(height, rowHeight) : height);
			// A fully transparent background (alpha 0), which is the default, adds no command. A
			// colored one is queued before the content so it lies beneath it.
			if (this.BackgroundColor.A > 0)
			{
				DrawColorCommand background = new DrawColorCommand();
				background.Rectangle = box;
				background.Color = this.BackgroundColor;
				drawcommands.Add(background);
			}
			drawcommands.AddRange(content);

			// Borders come after the content, and each line is centered half its width inside the
			// box, so a left border 2 wide covers box.X to box.X plus 2.
			box.Height = this.ExtendBordersToBottom ? Math.Max(height, rowHeight) : height;
			AddBorder(drawcommands, this.LeftBorderWidth, this.LeftBorderColor, box.X + this.LeftBorderWidth / 2, box.Y, box.X + this.LeftBorderWidth / 2, box.Bottom);
			AddBorder(drawcommands, this.RightBorderWidth, this.RightBorderColor, box.Right - this.RightBorderWidth / 2, box.Y, box.Right - this.RightBorderWidth / 2, box.Bottom);
			AddBorder(drawcommands, this.TopBorderWidth, this.TopBorderColor, box.X, box.Y + this.TopBorderWidth / 2, box.Right, box.Y + this.TopBorderWidth / 2);
			AddBorder(drawcommands, this.BottomBorderWidth, this.BottomBorderColor, box.X, box.Bottom - this.BottomBorderWidth / 2, box.Right, box.Bottom - this.BottomBorderWidth / 2);

			// nextRect starts right below the cell's own height, not below rowHeight.
			nextRect = new RectangleF(rect.X, rect.Y + height, rect.Width, Math.Max(0, rect.Height - height));
			return drawcommands;
		}

		static void AddBorder(ArrayList drawcommands, float width, Color color, float x1, float y1, float x2, float y2)
		{
			// A width of zero or less draws nothing.
			if (width > 0)
			{
				DrawLineCommand line = new DrawLineCommand();
				line.Width = width;
				line.Color = color;
				line.Point1 = new PointF(x1, y1);
				line.Point2 = new PointF(x2, y2);
				drawcommands.Add(line);
			}
		}

		/// <summary>
		/// Only the first content present is printed, in the order the web exporter uses.
		/// </summary>
		ArrayList GetContentCommands(Graphics g, ReportPageInfo pageInfo, RectangleF rect, int displaydpi, bool atTop, out RectangleF nextRect, out bool hasMorePages)
		{
			if (this.Group != null)
				return this.Group.GetDrawCommands(g, pageInfo, rect, displaydpi, out nextRect, out hasMorePages);
			if (this.Table != null)
				return GetPrintTableCommands(g, pageInfo, rect, displaydpi, out nextRect, out hasMorePages);
			// When both are set, GetPrintImageCommands draws the bitmap and ignores the vector
			// image.
			if (this.Image != null || this.VectorImage != null)
				return GetPrintImageCommands(rect, displaydpi, atTop, out nextRect, out hasMorePages);
			if (this.Rtf != "")
				return GetPrintRtfCommands(g, pageInfo, rect, displaydpi, out nextRect, out hasMorePages);
			return GetPrintTextCommands(g, rect, atTop, out nextRect, out hasMorePages);
		}

		/// <summary>
		/// Pictures are not split: one that does not fit below other content waits for the next
		/// page, and a bitmap taller than a whole page is cut at its bottom.
		/// </summary>
		ArrayList GetPrintImageCommands(RectangleF rect, int displaydpi, bool atTop, out RectangleF nextRect, out bool hasMorePages)
		{
			ArrayList drawcommands = new ArrayList();
			nextRect = rect;
			hasMorePages = false;

			Image image = this.Image;
			SizeF size;
			// For a vector image, BestFit resizes it in place to the content width, and its own
			// Width and Height then give the size.
			if (image == null)
			{
				if (ImageSizeMode == ReportCellImageSizeMode.BestFit)
					FitVectorImage(rect.Width);
				size = new SizeF(VectorImage.Width, VectorImage.Height);
			}
			else if (ImageSizeMode == ReportCellImageSizeMode.BestFit)
			{
				// BestFit for a bitmap takes rect's width and keeps the aspect ratio: 400 by 300
				// in a rect 200 wide gives 200 by 150. A thumbnail of that size, at least 1 pixel
				// per side, is made on every layout.
				size = new SizeF(rect.Width, image.Height * rect.Width / image.Width);
				image = image.GetThumbnailImage(Math.Max(1, (int) Math.Round(size.Width)), Math.Max(1, (int) Math.Round(size.Height)),
					new Image.GetThumbnailImageAbort(ThumbnailCallback), IntPtr.Zero);
			}
			else
			{
				// Pixels at the display resolution become hundredths of an inch.
				size = new SizeF(image.Width * 100f / displaydpi, image.Height * 100f / displaydpi);
			}

			// A picture taller than the space left, below other content, returns nothing with
			// hasMorePages. At the top of a page it is drawn anyway.
			if (size.Height > rect.Height && !atTop)
			{
				hasMorePages = true;
				return drawcommands;
			}
			float height = size.Height;
			// A vector image is drawn at full size from rect's top-left corner, with no cut at
			// rect's bottom.
			if (image == null)
			{
				DrawVectorImageCommand command = new DrawVectorImageCommand();
				command.VectorImage = this.VectorImage;
				command.Point = rect.Location;
				drawcommands.Add(command);
			}
			else
			{
				// The source rectangle takes the same share of the image height as is shown: a
				// size 300 high in a rect 200 high draws the top two thirds of the bitmap.
				height = Math.Min(height, rect.Height);
				DrawImageCommand command = new DrawImageCommand();
				command.Image = image;
				command.DestRectangle = new RectangleF(rect.X, rect.Y, size.Width, height);
				command.SrcRectangle = new RectangleF(0, 0, image.Width, image.Height * height / size.Height);
				drawcommands.Add(command);
			}
			nextRect = new RectangleF(rect.X, rect.Y + height, rect.Width, rect.Height - height);
			return drawcommands;
		}

		/// <summary>
		/// Prints the whole lines of Text from lastPrintChar that fit in rect and moves
		/// lastPrintChar past them.
		/// </summary>
		ArrayList GetPrintTextCommands(Graphics g, RectangleF rect, bool atTop, out RectangleF nextRect, out bool hasMorePages)
		{
			ArrayList drawcommands = new ArrayList();
			nextRect = rect;
			hasMorePages = false;
			// Null text, or text already printed to its end, gives nothing and leaves hasMorePages
			// false.
			if (this.Text == null || this.lastPrintChar >= this.Text.Length)
				return drawcommands;

			string rest = this.Text.Substring(this.lastPrintChar);
			// A line cut at the bottom of rect is not counted, so it starts the next page.
			StringFormat format = new StringFormat(this.Format);
			format.FormatFlags |= StringFormatFlags.LineLimit;
			int fitted = 0, lines;
			SizeF size = new SizeF();
			// A layout height of 0 would mean no limit at all.
			if (rect.Height > 0)
				size = g.MeasureString(rest, this.Font, rect.Size, format, out fitted, out lines);
			if (fitted == 0 && atTop)
			{
				// Not one line fits on an otherwise empty page: it is printed all the same, so
				// that printing goes on.
				size = g.MeasureString(rest, this.Font, new SizeF(rect.Width, rect.Height + this.Font.GetHeight(g)), format, out fitted, out lines);
				if (fitted == 0)
					fitted = rest.Length;
			}
			// Nothing fits below other content, so the text waits for the next page.
			if (fitted == 0)
			{
				hasMorePages = true;
				return drawcommands;
			}

			DrawTextCommand command = new DrawTextCommand();
			command.Text = rest.Substring(0, fitted);
			command.Font = this.Font;
			command.Color = this.TextColor;
			// The command uses the cell's own format without LineLimit, in a rectangle exactly as
			// tall as the measured lines.
			command.Format = this.Format;
			command.Rectangle = new RectangleF(rect.X, rect.Y, rect.Width, size.Height);
			drawcommands.Add(command);

			// For example, with 500 characters and 120 fitted from index 0, lastPrintChar becomes
			// 120 and hasMorePages is true.
			this.lastPrintChar += fitted;
			hasMorePages = this.lastPrintChar < this.Text.Length;
			nextRect = new RectangleF(rect.X, rect.Y + size.Height, rect.Width, rect.Height - size.Height);
			return drawcommands;
		}

		/// <summary>
		/// The abort callback GetThumbnailImage requires. Returning false lets the thumbnail
		/// finish.
		/// </summary>
		bool ThumbnailCallback()
		{
			return false;
		}

		internal void ResetStates()
		{
			// Resets this cell and any nested group or table, so the next layout starts from the
			// beginning of each.
			this.lastPrintChar = 0;

			if (this.Group != null)
			{
				this.Group.ResetStates();
			}
			if (this.Table != null)
			{
				this.Table.ResetStates();
			}
		}

		internal ReportCellStates SaveStates()
		{
			// Records only print positions, not layout or style fields.
			ReportCellStates rcs = new ReportCellStates();
			rcs.LastPrintChar = this.lastPrintChar;

			if (Group != null)
			{	
				rcs.GroupState = this.Group.SaveStates();
			}
			if (Table != null)
			{
				rcs.TableState = this.Table.SaveStates();
			}

			return rcs;
		}

		internal void LoadStates(ReportCellStates s)
		{
			// A nested state is restored only when both the child and a saved state for it exist.
			this.lastPrintChar = s.LastPrintChar;

			if (this.Group != null && s.GroupState != null)
			{	
				this.Group.LoadStates(s.GroupState);
			}
			if (this.Table != null && s.TableState != null)
			{
				this.Table.LoadStates(s.TableState);
			}
		}

		internal int SaveToDataSet(ReportData ds, int rowId)
		{
			// The row is added first and then filled. A nested table or group is saved separately
			// and its id stored in TableID or GroupID. The returned row ID is what the parent
			// stores to find this cell again.
			ReportData.CellRow row = ds.Cell.NewCellRow();
			ds.Cell.Rows.Add(row);
			row.RowID = rowId;
			row.BackgroundColor = this.BackgroundColor.ToArgb();
			row.ExtendBackgroundColorToBottom = this.ExtendBackgroundColorToBottom;

			row.LeftBorderWidth = this.LeftBorderWidth;
			row.RightBorderWidth = this.RightBorderWidth;
			row.TopBorderWidth = this.TopBorderWidth;
			row.BottomBorderWidth = this.BottomBorderWidth;
			row.LeftBorderColor = this.LeftBorderColor.ToArgb();
			row.RightBorderColor = this.RightBorderColor.ToArgb();
			row.TopBorderColor = this.TopBorderColor.ToArgb();
			row.BottomBorderColor = this.BottomBorderColor.ToArgb();
			row.ExtendBordersToBottom = this.ExtendBordersToBottom;
			row.ExtendBordersToRight = this.ExtendBordersToRight;

			row.LeftMargin = this.LeftMargin;
			row.RightMargin = this.RightMargin;
			row.TopMargin = this.TopMargin;
			row.BottomMargin = this.BottomMargin;
				
			row.Rtf = this.Rtf;
			row.Text = this.Text;
			// The font is stored as its ToString text plus its style as an int, and the loading
			// constructor passes both to Lib.ParseFont.
			row.Font = this.Font.ToString();
			row.FontStyle = (int) this.Font.Style;
			row.TextColor = this.TextColor.ToArgb();

			row.Format_Alignment = (int) this.Format.Alignment;
			row.Format_FormatFlags = (int) this.Format.FormatFlags;
			row.Format_LineAlignment = (int) this.Format.LineAlignment;
			row.Format_Trimming = (int) this.Format.Trimming;

			row.ImageSizeMode = (int) this.ImageSizeMode;
			row.WidthSizeMode = (int) this.WidthSizeMode;
			row.Width = this.Width;
			row.AutoPageBreak = this.AutoPageBreak;
			row.ForceNewPage = this.ForceNewPage;
				
			if (this.Image != null)
			{
				row.Image = Lib.GetPictureBytes(this.Image);
			}
			if (this.VectorImage != null)
			{
				// A vector image is stored as the XML of the data set it saves itself to.
				DataSet dsChart = this.VectorImage.SaveToDataSet();
				MemoryStream ms = new MemoryStream();
				dsChart.WriteXml(ms);
				row.VectorImage = ms.ToArray();
			}
			if (this.Table != null)
			{
				row.TableID = this.Table.SaveToDataSet(ds);
			}
			if (this.Group != null)
			{
				row.GroupID = this.Group.SaveToDataSet(ds);
			}

			return row.ID;
		}
	}

	/// <summary>
	/// The snapshot used by SaveStates and LoadStates. The nested states stay null when the cell
	/// has no group or table.
	/// </summary>
	class ReportCellStates
	{
		internal ReportGroupStates GroupState;
		internal ReportTableStates TableState;
		internal int LastPrintChar = 0;
	}

	public class ReportCellCollection : CollectionBase
	{
		public ReportCell this[int index]
		{
			get { return ((ReportCell)(base[index])); }
			set { base[index] = value; }
		}

		/// <summary>
		/// Adding the same cell twice leaves the collection unchanged and returns Count instead
		/// of an index.
		/// </summary>
		public int Add(ReportCell x)
		{
			if (!(Contains(x)))
				return (base.Add(x));
			else
				return Count;
		}

		/// <summary>
		/// Compares by reference, so two separate cells with equal fields both count.
		/// </summary>
		public bool Contains(ReportCell x)
		{
			foreach (ReportCell item in this)
				if (item == x)
					return (true);

			return (false);
		}

		public int IndexOf(ReportCell x)
		{
			return (base.IndexOf(x));
		}

		public void Insert(int index, ReportCell x)
		{
			base.Insert(index, x);
		}

		public void Remove(ReportCell x)
		{
			base.Remove(x);
		}

		/// <summary>
		/// A typed enumerator, so foreach over the collection yields ReportCell items.
		/// </summary>
		public ReportCellEnumerator GetEnumerator()
		{
			return (new ReportCellEnumerator(this));
		}
	}

	/// <summary>
	/// Casts each item of the base enumerator to ReportCell.
	/// </summary>
	public class ReportCellEnumerator : EnumeratorBase
	{
		public ReportCellEnumerator(ReportCellCollection col) : base(col)
		{
		}

		public ReportCell Current
		{
			get { return ((ReportCell)(base.Current)); }
		}
	}
}
