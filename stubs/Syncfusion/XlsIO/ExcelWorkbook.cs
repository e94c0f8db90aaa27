// Stand-in for the Syncfusion XlsIO library (Syncfusion.XlsIO), written for this project, handing
// its work on to ClosedXML: a workbook, its worksheets and its named styles over an XLWorkbook.

using ClosedXML.Excel;

namespace Syncfusion.XlsIO;

internal sealed class ExcelWorkbook : IWorkbook, IWorksheets, IStyles
{
    private readonly XLWorkbook _workbook;

    public ExcelWorkbook(XLWorkbook workbook)
    {
        _workbook = workbook;
    }

    public IWorksheets Worksheets => this;

    public IStyles Styles => this;

    public IWorksheet this[int index] => new ExcelWorksheet(_workbook.Worksheet(index + 1));

    /// <summary>
    /// A named style is kept apart from the sheets (ClosedXML has no named cell styles); assigning
    /// it to a range copies its formatting onto the cells. It starts from the workbook's default
    /// font and size.
    /// </summary>
    public IStyle Add(string name)
    {
        var style = XLWorkbook.DefaultStyle;
        style.Font.FontName = _workbook.Style.Font.FontName;
        style.Font.FontSize = _workbook.Style.Font.FontSize;
        return new ExcelStyle(style);
    }

    public void SaveAs(Stream stream)
    {
        _workbook.SaveAs(stream);
    }
}

internal sealed class ExcelWorksheet : IWorksheet
{
    private readonly IXLWorksheet _sheet;

    public ExcelWorksheet(IXLWorksheet sheet)
    {
        _sheet = sheet;
    }

    public IRange Range => new ExcelRange(_sheet.AsRange());
}
