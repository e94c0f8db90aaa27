// Stand-in for the Syncfusion XlsIO library (Syncfusion.XlsIO), written for this project, handing
// its work on to ClosedXML. These interfaces carry only the members the project's exports call.
// Style attributes the exports only set are set-only here.

namespace Syncfusion.XlsIO;

/// <summary>
/// The Excel application an ExcelEngine exposes.
/// </summary>
public interface IApplication
{
    /// <summary>
    /// The format that workbooks opened afterwards are saved in.
    /// </summary>
    ExcelVersion DefaultVersion { set; }

    IWorkbooks Workbooks { get; }
}

public interface IWorkbooks
{
    /// <summary>
    /// Reads a whole workbook (xlsx) from the stream, from its current position.
    /// </summary>
    IWorkbook Open(Stream stream);
}

public interface IWorkbook
{
    IWorksheets Worksheets { get; }

    IStyles Styles { get; }

    /// <summary>
    /// Writes the workbook to the stream; the stream is left open, after the written data.
    /// </summary>
    void SaveAs(Stream stream);
}

public interface IWorksheets
{
    /// <summary>
    /// The worksheet at the zero-based position.
    /// </summary>
    IWorksheet this[int index] { get; }
}

public interface IWorksheet
{
    /// <summary>
    /// The whole sheet; index it with an address such as "A3" or "A3:A4".
    /// </summary>
    IRange Range { get; }
}

public interface IRange
{
    /// <summary>
    /// The cell or cells at the address (such as "A3" or "A3:A4") on this range's worksheet.
    /// </summary>
    IRange this[string address] { get; }

    /// <summary>
    /// Gets the displayed text of the top-left cell; sets text (null clears) into every cell of
    /// the range except the covered cells of a merged area.
    /// </summary>
    string Text { get; set; }

    /// <summary>
    /// Sets a number into the cells, as Text does.
    /// </summary>
    double Number { set; }

    /// <summary>
    /// Sets the number format code of the cells, such as "#,##0".
    /// </summary>
    string NumberFormat { set; }

    /// <summary>
    /// Gets the style of these cells: changing it changes these cells only. Setting copies a style
    /// (such as a named one from IWorkbook.Styles) onto the cells, replacing their formatting.
    /// </summary>
    IStyle CellStyle { get; set; }

    /// <summary>
    /// Merges the range into one cell, keeping the top-left value.
    /// </summary>
    void Merge();
}

public interface IStyles
{
    /// <summary>
    /// Adds a named style with default formatting; a name can be added once per workbook.
    /// </summary>
    IStyle Add(string name);
}

public interface IStyle
{
    IBorders Borders { get; }

    IFont Font { get; }

    bool WrapText { set; }

    ExcelHAlign HorizontalAlignment { set; }

    ExcelVAlign VerticalAlignment { set; }
}

public interface IBorders
{
    IBorder this[ExcelBordersIndex index] { get; }
}

public interface IBorder
{
    ExcelLineStyle LineStyle { set; }
}

public interface IFont
{
    string FontName { set; }

    /// <summary>
    /// Size in points.
    /// </summary>
    double Size { set; }

    ExcelKnownColors Color { set; }
}
