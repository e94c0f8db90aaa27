// Stand-in for the Syncfusion XlsIO library (Syncfusion.XlsIO), written for this project, handing
// its work on to ClosedXML: a workbook, its worksheets and its named styles over an XLWorkbook.

using ClosedXML.Excel;

namespace Syncfusion.XlsIO;

internal sealed class ExcelWorkbook : IWorkbook, IWorksheets, IStyles
{
    private readonly XLWorkbook _workbook;
    private readonly ExcelVersion _version;
    private readonly Dictionary<string, ExcelStyle> _styles = new Dictionary<string, ExcelStyle>(StringComparer.OrdinalIgnoreCase);

    public ExcelWorkbook(XLWorkbook workbook, ExcelVersion version)
    {
        _workbook = workbook;
        _version = version;
    }

    public IWorksheets Worksheets => this;

    public IStyles Styles => this;

    public IWorksheet this[int index]
    {
        get
        {
            if (index < 0 || index >= _workbook.Worksheets.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index), index, "No worksheet at this position.");
            }
            return new ExcelWorksheet(_workbook.Worksheet(index + 1));
        }
    }

    /// <summary>
    /// A named style is kept apart from the sheets (ClosedXML has no named cell styles); assigning
    /// it to a range copies its formatting onto the cells. It starts from the workbook's default
    /// font and size.
    /// </summary>
    public IStyle Add(string name)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        if (_styles.ContainsKey(name))
        {
            throw new ArgumentException($"A style named '{name}' already exists in this workbook.", nameof(name));
        }
        var style = XLWorkbook.DefaultStyle;
        style.Font.FontName = _workbook.Style.Font.FontName;
        style.Font.FontSize = _workbook.Style.Font.FontSize;
        var result = new ExcelStyle(style);
        _styles.Add(name, result);
        return result;
    }

    public void SaveAs(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        switch (_version)
        {
            case ExcelVersion.Xlsx:
                _workbook.SaveAs(stream);
                break;
            default:
                throw new NotSupportedException($"Saving as {_version} is not supported; only xlsx is written.");
        }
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
