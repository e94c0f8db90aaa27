// Stand-in for the Syncfusion XlsIO library (Syncfusion.XlsIO), written for this project, handing
// its work on to ClosedXML. The engine owns the workbooks opened through it and closes them when
// it is disposed.

using ClosedXML.Excel;

namespace Syncfusion.XlsIO;

public sealed class ExcelEngine : IDisposable
{
    private readonly ExcelApplication _application = new ExcelApplication();

    public IApplication Excel => _application;

    /// <summary>
    /// Closes every workbook opened through this engine; save them before.
    /// </summary>
    public void Dispose()
    {
        _application.CloseAll();
    }
}

internal sealed class ExcelApplication : IApplication, IWorkbooks
{
    private readonly List<XLWorkbook> _opened = new List<XLWorkbook>();
    /// <summary>
    /// Xlsx, the only format there is here.
    /// </summary>
    public ExcelVersion DefaultVersion
    {
        set { }
    }

    public IWorkbooks Workbooks => this;

    public IWorkbook Open(Stream stream)
    {
        var workbook = new XLWorkbook(stream);
        _opened.Add(workbook);
        return new ExcelWorkbook(workbook);
    }

    internal void CloseAll()
    {
        foreach (var workbook in _opened)
        {
            workbook.Dispose();
        }
        _opened.Clear();
    }
}
