// Stand-in for the Syncfusion XlsIO library (Syncfusion.XlsIO), written for this project, handing
// its work on to ClosedXML: a cell or block of cells over an IXLRange.

using ClosedXML.Excel;

namespace Syncfusion.XlsIO;

internal sealed class ExcelRange : IRange
{
    private readonly IXLRange _range;

    public ExcelRange(IXLRange range)
    {
        _range = range;
    }

    public IRange this[string address] => new ExcelRange(_range.Worksheet.Range(address));

    public string Text
    {
        get => _range.FirstCell().GetFormattedString();
        set => SetValue(value is null ? Blank.Value : value);
    }

    public double Number
    {
        set => SetValue(value);
    }

    public string NumberFormat
    {
        set => _range.Style.NumberFormat.Format = value ?? string.Empty;
    }

    public IStyle CellStyle
    {
        get => new ExcelStyle(_range.Style);
        set => _range.Style = ((ExcelStyle)value).XLStyle;
    }

    public void Merge()
    {
        _range.Merge();
    }

    // Writes the value into each cell of the range; the covered cells of a merged area stay empty,
    // as the merged area shows its top-left cell only.
    private void SetValue(XLCellValue value)
    {
        foreach (var cell in _range.Cells(false))
        {
            if (cell.IsMerged() && !cell.MergedRange().FirstCell().Address.Equals(cell.Address))
            {
                continue;
            }
            cell.Value = value;
        }
    }
}
