using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Drawing.Imaging;
using WelvaRa.GdiReport;
using WelvaRa;
namespace WelvaRa.Web
{
  /// <summary>
  /// This class is used to export reports to format which can be viewed
  /// used WEB.
  /// </summary>
  public class GdiReportExporter
  {
    private static readonly Random random = new Random();

    /// <summary>
    /// Gets report and exports it to a form which can be written into
    /// page.
    /// </summary>
    /// <param name="rpt">Report which will be exported.</param>
    /// <param name="w">Width of report in pixel.</param>
    /// <param name="imgAbsPath">Absolute path of image files directory.</param>
    /// <param name="imgVirPath">
    /// Virtual path of image files directory which is
    /// proper for accesing from page are to this path.
    /// </param>
    /// <returns>Exported report which can be written into page.</returns>
    public Table Export(Report rpt, int w, string imgAbsPath,
      string imgVirPath)
    {
      // The page header, body and footer go in one column of three rows, each exported at the full
      // report width.
      Table tbl = new Table();
      tbl.CellSpacing = 0;
      tbl.CellPadding = 0;
      tbl.BorderWidth = 0;
      tbl.Style.Add("WIDTH", w.ToString());
      
      TableRow r1 = new TableRow();
      tbl.Rows.Add(r1);
      r1.Cells.Add(Export(rpt.PageHeader, w, imgAbsPath, imgVirPath));

      TableRow r2 = new TableRow();
      tbl.Rows.Add(r2);
      r2.Cells.Add(Export(rpt.Content, w, imgAbsPath, imgVirPath));
      
      TableRow r3 = new TableRow();
      tbl.Rows.Add(r3);
      r3.Cells.Add(Export(rpt.PageFooter, w, imgAbsPath, imgVirPath));

      return tbl;
    }

    /// <summary>
    /// Gets report cell and exports it to a form which can be written
    /// into page.
    /// </summary>
    /// <param name="rptCell">
    /// Report cell which will be exported.
    /// </param>
    /// <param name="w">Width of report cell in pixel.</param>
    /// <param name="imgAbsPath">Absolute path of image files directory.</param>
    /// <param name="imgVirPath">
    /// Virtual path of image files directory which is
    /// proper for accesing from page are to this path.
    /// </param>
    /// <returns>
    /// Exported report cell which can be written into page.
    /// </returns>
    public TableCell Export(ReportCell rptCell, int w, string imgAbsPath,
      string imgVirPath)
    {
      TableCell cell = new TableCell();
      cell.VerticalAlign = VerticalAlign.Top;
      // Cells always align to the top. An alignment other than these three leaves the default
      // horizontal alignment.
      if (rptCell.Format.Alignment == StringAlignment.Near)
      {
        cell.HorizontalAlign = HorizontalAlign.Left;
      }
      else if (rptCell.Format.Alignment == StringAlignment.Center)
      {
        cell.HorizontalAlign = HorizontalAlign.Center;
      }
      else if (rptCell.Format.Alignment == StringAlignment.Far)
      {
        cell.HorizontalAlign = HorizontalAlign.Right;
      }
      string s = "";
      // Only a style that is exactly bold or exactly italic is carried over; a bold italic font
      // gets neither.
      if (rptCell.Font.Style == FontStyle.Bold)
      {
        s += "bold ";
      }
      else if (rptCell.Font.Style == FontStyle.Italic)
      {
        s += "italic ";
      }
      s += rptCell.Font.SizeInPoints + "pt ";
      s += rptCell.Font.Name;
      cell.Style.Add("FONT", s);
      cell.Style.Add("WIDTH", w.ToString());
      cell.Style.Add("COLOR",
        Lib.GetHTMLColor(rptCell.TextColor));
      // Transparent means no background, so the page behind stays visible.
      if (rptCell.BackgroundColor != Color.Transparent)
      {
        cell.Style.Add("BACKGROUND-COLOR",
          Lib.GetHTMLColor(rptCell.BackgroundColor));
      }
      // When all four sides share width and colour a single BORDER shorthand is enough. Otherwise
      // width and colour are each written as one value or as four values in top, right, bottom,
      // left order.
      if ((rptCell.TopBorderWidth == rptCell.RightBorderWidth)
        && (rptCell.TopBorderWidth == rptCell.BottomBorderWidth)
        && (rptCell.TopBorderWidth == rptCell.LeftBorderWidth)
        && (rptCell.TopBorderColor == rptCell.RightBorderColor)
        && (rptCell.TopBorderColor == rptCell.BottomBorderColor)
        && (rptCell.TopBorderColor == rptCell.LeftBorderColor))
      {
        if (rptCell.TopBorderWidth > 0)
        {
          // Border widths are rounded up to whole pixels, so 0.5 becomes 1.
          cell.Style.Add("BORDER",
            ((int)Math.Ceiling(rptCell.TopBorderWidth)).ToString()
            + " solid " + Lib.GetHTMLColor(rptCell.TopBorderColor));
        }
        else
        {
          // With zero width no colour is written; only the width and style go out.
          cell.Style.Add("BORDER", ((int)Math.Ceiling(rptCell.TopBorderWidth)).ToString() + " solid");
        }
      }
      else
      {
        cell.Style.Add("BORDER-STYLE", "solid");
        if ((rptCell.TopBorderWidth == rptCell.RightBorderWidth)
          && (rptCell.TopBorderWidth == rptCell.BottomBorderWidth)
          && (rptCell.TopBorderWidth == rptCell.LeftBorderWidth))
        {
          cell.Style.Add("BORDER-WIDTH",
            ((int)Math.Ceiling(rptCell.TopBorderWidth)).ToString());
        }
        else
        {
          cell.Style.Add("BORDER-WIDTH",
            ((int)Math.Ceiling(rptCell.TopBorderWidth)).ToString()
            + " "
            + ((int)Math.Ceiling(rptCell.RightBorderWidth)).ToString()
            + " "
            + ((int)Math.Ceiling(rptCell.BottomBorderWidth)).ToString()
            + " "
            + ((int)Math.Ceiling(rptCell.LeftBorderWidth)).ToString());
        }
        if ((rptCell.TopBorderColor == rptCell.RightBorderColor)
          && (rptCell.TopBorderColor == rptCell.BottomBorderColor)
          && (rptCell.TopBorderColor == rptCell.LeftBorderColor))
        {
          cell.Style.Add("BORDER-COLOR",
            Lib.GetHTMLColor(rptCell.TopBorderColor));
        }
        else
        {
          cell.Style.Add("BORDER-COLOR",
            Lib.GetHTMLColor(rptCell.TopBorderColor)
            + " "
            + Lib.GetHTMLColor(rptCell.RightBorderColor)
            + " "
            + Lib.GetHTMLColor(rptCell.BottomBorderColor)
            + " "
            + Lib.GetHTMLColor(rptCell.LeftBorderColor));
        }
      }
      // Report margins become cell padding, rounded up, as one value when all sides match or four
      // values in top, right, bottom, left order otherwise.
      if ((rptCell.TopMargin == rptCell.RightMargin)
        && (rptCell.TopMargin == rptCell.BottomMargin)
        && (rptCell.TopMargin == rptCell.LeftMargin))
      {
        cell.Style.Add("PADDING", ((int)Math.Ceiling(rptCell.TopMargin)).ToString());
      }
      else
      {
        cell.Style.Add("PADDING",
          ((int)Math.Ceiling(rptCell.TopMargin)).ToString()
          + " "
          + ((int)Math.Ceiling(rptCell.RightMargin)).ToString()
          + " "
          + ((int)Math.Ceiling(rptCell.BottomMargin)).ToString()
          + " "
          + ((int)Math.Ceiling(rptCell.LeftMargin)).ToString());
      }
      // Content kinds are tried in order (group, table, picture, vector picture, text), so only
      // the first one present is exported.
      if (rptCell.Group != null)
      {
        cell.Controls.Add(Export(rptCell.Group, w, imgAbsPath,
          imgVirPath));
      }
      else if (rptCell.Table != null)
      {
        cell.Controls.Add(Export(rptCell.Table, w, imgAbsPath,
          imgVirPath));
      }
      else if (rptCell.Image != null)
      {
        int n;
        // The shared Random is not thread-safe, so concurrent requests must draw from it under a
        // lock.
        lock (random)
        {
          // The file name is only a random number below 99999999, so an image can overwrite one
          // saved earlier with the same number.
          n = random.Next(99999999);
        }
        string fn = n.ToString();
        rptCell.Image.Save(Path.Combine(imgAbsPath, fn + ".jpg"),
          ImageFormat.Jpeg);
        // The picture is drawn inside the padding and side borders. Example: cell width 200 with
        // margins 5 and 5 and borders 1 and 1 gives width 188.
        cell.Text = "<img src=\"" + imgVirPath + fn
          + ".jpg\" width=" + (w - Math.Ceiling(rptCell.LeftMargin
          + rptCell.RightMargin + rptCell.LeftBorderWidth +
          rptCell.RightBorderWidth)) + ">";
      }
      else if (rptCell.VectorImage != null)
      {
        int n;
        lock (random)
        {
          n = random.Next(99999999);
        }
        string fn = n.ToString();
        // No extension is added here and the page points at the bare name, so the saved file name
        // must match what is written into the src attribute.
        rptCell.SaveVectorImage(w, Path.Combine(imgAbsPath, fn));
        cell.Text = "<img src=\"" + imgVirPath + fn + "\">";
      }
      else if (rptCell.Text != "")
      {
        // Text is HTML-encoded before newlines become line breaks, so the inserted <br> tags are
        // the only markup left in the cell.
        cell.Text = HttpUtility.HtmlEncode(rptCell.Text).Replace("\n", "<br>");
      }
      return cell;
    }

    /// <summary>
    /// Gets report group and exports it to a form which can be written
    /// into page.
    /// </summary>
    /// <param name="rptGrp">
    /// Report group which will be exported.
    /// </param>
    /// <param name="w">Width of report group in pixel.</param>
    /// <param name="imgAbsPath">Absolute path of image files directory.</param>
    /// <param name="imgVirPath">
    /// Virtual path of image files directory which is
    /// proper for accesing from page are to this path.
    /// </param>
    /// <returns>
    /// Exported report group which can be written
    /// into page.
    /// </returns>
    public Table Export(ReportGroup rptGrp, int w,
      string imgAbsPath, string imgVirPath)
    {
      Table tbl = new Table();
      // Full height lets the group fill the cell it is placed in.
      tbl.Style.Add("HEIGHT", "100%");
      tbl.CellSpacing = 0;
      tbl.CellPadding = 0;
      tbl.BorderWidth = 0;
      
      TableRow r1 = new TableRow();
      tbl.Rows.Add(r1);
      r1.Cells.Add(Export(rptGrp.Header, w, imgAbsPath, imgVirPath));

      TableRow r2 = new TableRow();
      tbl.Rows.Add(r2);
      r2.Cells.Add(Export(rptGrp.Content, w, imgAbsPath, imgVirPath));
      
      TableRow r3 = new TableRow();
      tbl.Rows.Add(r3);
      r3.Cells.Add(Export(rptGrp.Footer, w, imgAbsPath, imgVirPath));

      return tbl;
    }

    /// <summary>
    /// Gets report table and exports it to a form which can be written
    /// into page.
    /// </summary>
    /// <param name="rptTbl">
    /// Report table which will be exported.
    /// </param>
    /// <param name="w">Width of report table in pixel.</param>
    /// <param name="imgAbsPath">Absolute path of image files directory.</param>
    /// <param name="imgVirPath">
    /// Virtual path of image files directory which is
    /// proper for accesing from page are to this path.
    /// </param>
    /// <returns>
    /// Exported report table which can be written
    /// into page.
    /// </returns>
    public Table Export(ReportTable rptTbl, int w,
      string imgAbsPath, string imgVirPath)
    {
      Table tbl = new Table();
      tbl.Style.Add("HEIGHT", "100%");
      tbl.CellSpacing = 0;
      tbl.CellPadding = 0;
      tbl.BorderWidth = 0;

      // Each report row becomes its own nested table inside a one-cell row. This lets every row
      // size its cells independently of the other rows.
      foreach (ReportRow rptRow in rptTbl.Rows)
      {
        TableRow row = new TableRow();
        tbl.Rows.Add(row);
        TableCell c = new TableCell();
        row.Cells.Add(c);
        c.Controls.Add(Export(rptRow, w, imgAbsPath, imgVirPath));
      }

      return tbl;
    }

    /// <summary>
    /// Gets report row and exports it to a form which can be written
    /// into page.
    /// </summary>
    /// <param name="rptRow">
    /// Report row which will be exported.
    /// </param>
    /// <param name="w">Width of report row in pixel.</param>
    /// <param name="imgAbsPath">Absolute path of image files directory.</param>
    /// <param name="imgVirPath">
    /// Virtual path of image files directory which is
    /// proper for accesing from page are to this path.
    /// </param>
    /// <returns>
    /// Exported report row which can be written
    /// into page.
    /// </returns>
    public Table Export(ReportRow rptRow, int w,
      string imgAbsPath, string imgVirPath)
    {
      // Width left for percentage cells starts at the row width; each point-sized cell takes its
      // own width from it, never going below zero.
      float avlW = w;
      // Sum of the percentage weights, used below to share out what is left. Each cell's weight is
      // taken relative to this sum rather than to 100, so weights 30 and 30 split the space in
      // half.
      float sumW = 0;

      foreach (ReportCell cell in rptRow.Cells)
      {
        if (cell.WidthSizeMode == ReportCellSizeMode.Percentage)
        {
          sumW += cell.Width;
        }
        else if (cell.WidthSizeMode == ReportCellSizeMode.Absolute)
        {
          avlW -= cell.Width;
          avlW = Math.Max(0, avlW);
        }
      }

      Table tbl = new Table();
      tbl.CellSpacing = 0;
      tbl.CellPadding = 0;
      tbl.BorderWidth = 0;
      
      TableRow r = new TableRow();
      tbl.Rows.Add(r);
      foreach (ReportCell cell in rptRow.Cells)
      {
        float exW = cell.Width;
        if (cell.WidthSizeMode == ReportCellSizeMode.Percentage)
        {
          // Example: row width 500 with one 100 point cell gives 400 left; weights 25 and 75 then
          // get 100 and 300. If the row has no percentage cells this line never runs, so the zero
          // sum is not divided by.
          exW = (float)Math.Round(avlW * cell.Width / sumW);
        }
        // Point-sized cells keep their own width unchanged. Any fractional result is rounded up to
        // whole pixels before the cell is exported.
        r.Cells.Add(Export(cell, (int)Math.Ceiling(exW),
          imgAbsPath,
          imgVirPath));
      }
      return tbl;
    }
  }
}
