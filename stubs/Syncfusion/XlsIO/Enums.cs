// Stand-in for the Syncfusion XlsIO library (Syncfusion.XlsIO), written for this project, handing
// its work on to ClosedXML. These are the enumeration values the project's exports use; ExcelStyle
// maps them to ClosedXML's values.

namespace Syncfusion.XlsIO;

/// <summary>
/// File format a workbook is saved in. ClosedXML writes xlsx only.
/// </summary>
public enum ExcelVersion
{
    Xlsx,
}

public enum ExcelHAlign
{
    HAlignLeft,
    HAlignCenter,
    HAlignRight,
}

public enum ExcelVAlign
{
    VAlignCenter,
}

/// <summary>
/// Which edge of each cell a border applies to.
/// </summary>
public enum ExcelBordersIndex
{
    EdgeLeft,
    EdgeRight,
    EdgeTop,
    EdgeBottom,
}

public enum ExcelLineStyle
{
    Thin,
}

/// <summary>
/// Named font colours: Red is #FF0000, Green is #008000.
/// </summary>
public enum ExcelKnownColors
{
    Red,
    Green,
}
