// Stand-in for the Syncfusion XlsIO library (Syncfusion.XlsIO), written for this project, handing
// its work on to ClosedXML: a style, its font and its borders over an IXLStyle, which is either the
// live style of a range (changes reach those cells) or a detached named style.

using ClosedXML.Excel;

namespace Syncfusion.XlsIO;

internal sealed class ExcelStyle : IStyle
{
    public ExcelStyle(IXLStyle style)
    {
        XLStyle = style;
    }

    internal IXLStyle XLStyle { get; }

    public IBorders Borders => new ExcelBorders(XLStyle.Border);

    public IFont Font => new ExcelFont(XLStyle.Font);

    public bool WrapText
    {
        set => XLStyle.Alignment.WrapText = value;
    }

    public ExcelHAlign HorizontalAlignment
    {
        set => XLStyle.Alignment.Horizontal = value switch
        {
            ExcelHAlign.HAlignLeft => XLAlignmentHorizontalValues.Left,
            ExcelHAlign.HAlignCenter => XLAlignmentHorizontalValues.Center,
            ExcelHAlign.HAlignRight => XLAlignmentHorizontalValues.Right,
            _ => throw new ArgumentOutOfRangeException(nameof(value), value, null),
        };
    }

    public ExcelVAlign VerticalAlignment
    {
        set => XLStyle.Alignment.Vertical = value switch
        {
            ExcelVAlign.VAlignCenter => XLAlignmentVerticalValues.Center,
            _ => throw new ArgumentOutOfRangeException(nameof(value), value, null),
        };
    }
}

internal sealed class ExcelFont : IFont
{
    private readonly IXLFont _font;

    public ExcelFont(IXLFont font)
    {
        _font = font;
    }

    public string FontName
    {
        set => _font.FontName = value;
    }

    public double Size
    {
        set => _font.FontSize = value;
    }

    public ExcelKnownColors Color
    {
        set => _font.FontColor = value switch
        {
            ExcelKnownColors.Red => XLColor.Red,
            ExcelKnownColors.Green => XLColor.Green,
            _ => throw new ArgumentOutOfRangeException(nameof(value), value, null),
        };
    }
}

internal sealed class ExcelBorders : IBorders
{
    private readonly IXLBorder _border;

    public ExcelBorders(IXLBorder border)
    {
        _border = border;
    }

    public IBorder this[ExcelBordersIndex index] => new ExcelBorder(_border, index);
}

internal sealed class ExcelBorder : IBorder
{
    private readonly IXLBorder _border;
    private readonly ExcelBordersIndex _edge;

    public ExcelBorder(IXLBorder border, ExcelBordersIndex edge)
    {
        _border = border;
        _edge = edge;
    }

    public ExcelLineStyle LineStyle
    {
        set
        {
            var line = value switch
            {
                ExcelLineStyle.Thin => XLBorderStyleValues.Thin,
                _ => throw new ArgumentOutOfRangeException(nameof(value), value, null),
            };
            switch (_edge)
            {
                case ExcelBordersIndex.EdgeLeft:
                    _border.LeftBorder = line;
                    break;
                case ExcelBordersIndex.EdgeRight:
                    _border.RightBorder = line;
                    break;
                case ExcelBordersIndex.EdgeTop:
                    _border.TopBorder = line;
                    break;
                case ExcelBordersIndex.EdgeBottom:
                    _border.BottomBorder = line;
                    break;
            }
        }
    }
}
