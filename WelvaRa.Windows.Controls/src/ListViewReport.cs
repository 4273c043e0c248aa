/*
 * Turns a ListView into a printable GdiReport. The constructor sets a page header and hands the
 * control to GetReportCell, which lays out a four-row table: the title, the criteria beside a
 * print timestamp, the item grid, and an end marker. GetReportGroup builds that grid from the
 * control's columns and from its selected items only, with a heading row above and a repeated
 * heading row below. Columns narrower than 20 are left out of all three parts alike, so headings
 * and values stay lined up.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelvaRa.Windows.Controls
{
	public class ListViewReport : WelvaRa.GdiReport.Report
	{
		public ListViewReport(ListView lvw, string title, string criteria)
		{
			// The title follows two newlines, so it is printed below two blank lines in the page
			// header.
			PageHeader.Text = "\n\n"+title;
			PageHeader.SetBorders(0);
			
			// The content is built once, from the list's state at construction, so later edits to
			// the ListView do not reach this report.
			Content = GetReportCell(lvw, title, criteria);
		}

		private WelvaRa.GdiReport.ReportCell GetReportCell(ListView lvw, string title, string criteria)
		{
			//Create Cell
			WelvaRa.GdiReport.ReportCell rcel1 = new WelvaRa.GdiReport.ReportCell();
			rcel1.SetBorders(0);
			rcel1.Table = new WelvaRa.GdiReport.ReportTable();
			
			//Create Rows
			WelvaRa.GdiReport.ReportRow row1 = new WelvaRa.GdiReport.ReportRow();
			WelvaRa.GdiReport.ReportRow row2 = new WelvaRa.GdiReport.ReportRow();
			WelvaRa.GdiReport.ReportRow row3 = new WelvaRa.GdiReport.ReportRow();
			WelvaRa.GdiReport.ReportRow row4 = new WelvaRa.GdiReport.ReportRow();

			//Rows Add
			rcel1.Table.Rows.Add(row1);
			rcel1.Table.Rows.Add(row2);
			rcel1.Table.Rows.Add(row3);
			rcel1.Table.Rows.Add(row4);

			//Create Row Cell
			WelvaRa.GdiReport.ReportCell rcel11 = new WelvaRa.GdiReport.ReportCell();
			row1.Cells.Add(rcel11);
			
			// Row two holds two cells side by side: the criteria on the left and the print time on
			// the right.
			WelvaRa.GdiReport.ReportCell rcel21 = new WelvaRa.GdiReport.ReportCell();
			WelvaRa.GdiReport.ReportCell rcel22 = new WelvaRa.GdiReport.ReportCell();
			row2.Cells.Add(rcel21);
			row2.Cells.Add(rcel22);

			WelvaRa.GdiReport.ReportCell rcel31 = new WelvaRa.GdiReport.ReportCell();
			row3.Cells.Add(rcel31);

			WelvaRa.GdiReport.ReportCell rcel41 = new WelvaRa.GdiReport.ReportCell();
			row4.Cells.Add(rcel41);

			//Setting
			rcel11.Text = title;
			rcel11.Format.Alignment = StringAlignment.Center;
			rcel11.Font = new Font("Tahoma", 10, System.Drawing.FontStyle.Bold, GraphicsUnit.Point);
			rcel11.SetBorders(0);

			rcel21.Text = criteria;
			rcel21.SetBorders(0);
			rcel21.BottomMargin = 10;

			// The time uses the current culture and a 12-hour clock with an AM/PM designator. It
			// is taken when the report object is built, not when it is printed.
			rcel22.Text = "Printed On : " + DateTime.Now.ToString("dd MMM yyyy (ddd) hh:mm tt");
			rcel22.BottomMargin = 10;
			rcel22.Width = 250;
			// The time cell has a fixed width; the criteria cell beside it takes the rest.
			rcel22.WidthSizeMode = WelvaRa.GdiReport.ReportCellSizeMode.Absolute;
			rcel22.Format.Alignment = StringAlignment.Far;
			rcel22.SetBorders(0);

			// Row three nests the whole item grid as a group rather than as a plain table.
			rcel31.Group = GetReportGroup(lvw);
			
			rcel41.SetBorders(0);
			rcel41.Format.Alignment = StringAlignment.Center;
			rcel41.TopMargin = 10;
			rcel41.Text = "- End of Report -";

			//Return
			return rcel1;
		}

		private WelvaRa.GdiReport.ReportGroup GetReportGroup(ListView lvw)
		{
			//Create Group
			WelvaRa.GdiReport.ReportGroup rgroup = new WelvaRa.GdiReport.ReportGroup();
			
			//Header
			rgroup.Header.SetBorders(0, 0.3f, 0, 0.3f);
			rgroup.Header.Table = new WelvaRa.GdiReport.ReportTable();
			WelvaRa.GdiReport.ReportRow rrow1 = new WelvaRa.GdiReport.ReportRow();
			rgroup.Header.Table.Rows.Add(rrow1);

			// For column widths 100, 0 and 60, the heading row gets two cells, of widths 100 and
			// 60. The same test in the content and footer loops keeps every value under its
			// matching heading.
			for(int i=0; i < lvw.Columns.Count; i++)
			{
				if(lvw.Columns[i].Width >= 20)	//Tampilkan yg lebih dari sama dengan 20
				{
					WelvaRa.GdiReport.ReportCell rcel1 = new WelvaRa.GdiReport.ReportCell();
					rrow1.Cells.Add(rcel1);
					rcel1.Width = lvw.Columns[i].Width;
					rcel1.Format.Alignment = StringAlignment.Center;
					rcel1.BackgroundColor = Color.FromKnownColor(KnownColor.Control);
					rcel1.Text = lvw.Columns[i].Text;
					rcel1.TextColor = Color.FromKnownColor(KnownColor.ControlText);
					rcel1.SetBorders(0.3f, 0, 0.3f, 0);
					rcel1.SetMargins(2);

				}
			}


			//Content
			rgroup.Content.SetBorders(0, 0.3f, 0, 0.3f);
			rgroup.Content.Table = new WelvaRa.GdiReport.ReportTable();
			// Only selected items are printed, in SelectedItems order. With none selected, the
			// content table has no rows.
			for(int i=0; i < lvw.SelectedItems.Count; i++)
			{
				WelvaRa.GdiReport.ReportRow rrow2 = new WelvaRa.GdiReport.ReportRow();
				rgroup.Content.Table.Rows.Add(rrow2);
				for(int j=0; j < lvw.Columns.Count; j++)
				{
					if(lvw.Columns[j].Width >= 20)	//Tampilkan yg lebih dari sama dengan 20
					{
						WelvaRa.GdiReport.ReportCell rcel2 = new WelvaRa.GdiReport.ReportCell();
						rrow2.Cells.Add(rcel2);
						rcel2.Width = lvw.Columns[j].Width;
						rcel2.SetBorders(0.3f, 0, 0.3f, 0);
						rcel2.SetMargins(2);

						// HorizontalAlignment has only Left, Center and Right, which map to Near,
						// Center and Far, so every cell gets one of the three.
						if(lvw.Columns[j].TextAlign == HorizontalAlignment.Left)
						{
							rcel2.Format.Alignment = StringAlignment.Near;
						}
						if(lvw.Columns[j].TextAlign == HorizontalAlignment.Center)
						{
							rcel2.Format.Alignment = StringAlignment.Center;
						}
						if(lvw.Columns[j].TextAlign == HorizontalAlignment.Right)
						{
							rcel2.Format.Alignment = StringAlignment.Far;
						}

						// An item with fewer subitems than columns still gets an empty cell here,
						// so later columns do not shift left. For example, two subitems under
						// three columns leave the third cell blank.
						if(lvw.SelectedItems[i].SubItems.Count > j)
						{
							// Each cell takes the subitem's back colour, while its text colour is
							// not set here.
							rcel2.BackgroundColor = lvw.SelectedItems[i].SubItems[j].BackColor;
							rcel2.Text = lvw.SelectedItems[i].SubItems[j].Text;
						}
						
					}
				}
			}


			//Footer
			rgroup.Footer.SetBorders(0, 0.3f, 0, 0.3f);
			rgroup.Footer.Table = new WelvaRa.GdiReport.ReportTable();
			WelvaRa.GdiReport.ReportRow rrow3 = new WelvaRa.GdiReport.ReportRow();
			rgroup.Footer.Table.Rows.Add(rrow3);

			// The footer repeats the heading row with identical settings.
			for(int i=0; i < lvw.Columns.Count; i++)
			{
				if(lvw.Columns[i].Width >= 20)	//Tampilkan yg lebih dari sama dengan 20
				{
					WelvaRa.GdiReport.ReportCell rcel3 = new WelvaRa.GdiReport.ReportCell();
					rrow3.Cells.Add(rcel3);
					rcel3.Width = lvw.Columns[i].Width;
					rcel3.Format.Alignment = StringAlignment.Center;
					rcel3.BackgroundColor = Color.FromKnownColor(KnownColor.Control);
					rcel3.Text = lvw.Columns[i].Text;
					rcel3.TextColor = Color.FromKnownColor(KnownColor.ControlText);
					rcel3.SetBorders(0.3f, 0, 0.3f, 0);
					rcel3.SetMargins(2);

				}
			}

			//Return
			return rgroup;
		}
	}
}
