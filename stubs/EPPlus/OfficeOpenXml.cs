// Stand-in for EPPlus (OfficeOpenXml): only the members that PlanilhaService calls, handing the
// reading of the .xlsx file to ClosedXML.
using ClosedXML.Excel;

namespace OfficeOpenXml;

/// <summary>
/// The licence under which the package is used; EPPlus refuses to open a package until it is set.
/// </summary>
public enum LicenseContext
{
    Commercial,
    NonCommercial
}

/// <summary>
/// An .xlsx file opened for reading; a path with no file behind it gives a workbook with no worksheets.
/// </summary>
public sealed class ExcelPackage : IDisposable
{
    private readonly XLWorkbook _workbook;

    public static LicenseContext? LicenseContext { get; set; }

    public ExcelPackage(FileInfo arquivo)
    {
        if (LicenseContext == null)
        {
            throw new InvalidOperationException("ExcelPackage.LicenseContext must be set before a package is opened.");
        }
        _workbook = arquivo.Exists ? new XLWorkbook(arquivo.FullName) : new XLWorkbook();
        Workbook = new ExcelWorkbook(_workbook);
    }

    public ExcelWorkbook Workbook { get; }

    public void Dispose() => _workbook.Dispose();
}

public sealed class ExcelWorkbook
{
    internal ExcelWorkbook(XLWorkbook workbook) => Worksheets = new ExcelWorksheets(workbook);

    public ExcelWorksheets Worksheets { get; }
}

/// <summary>
/// The workbook's worksheets, indexed from zero.
/// </summary>
public sealed class ExcelWorksheets
{
    private readonly XLWorkbook _workbook;

    internal ExcelWorksheets(XLWorkbook workbook) => _workbook = workbook;

    public int Count => _workbook.Worksheets.Count;

    public ExcelWorksheet this[int indice] => new(_workbook.Worksheet(indice + 1));
}

public sealed class ExcelWorksheet
{
    private readonly IXLWorksheet _worksheet;

    internal ExcelWorksheet(IXLWorksheet worksheet)
    {
        _worksheet = worksheet;
        Cells = new ExcelRange(worksheet);
    }

    /// <summary>
    /// The used range, from its first to its last cell; null on an empty sheet.
    /// </summary>
    public ExcelAddressBase Dimension => _worksheet.RangeUsed() is { } usado ? new ExcelAddressBase(usado.RowCount()) : null;

    public ExcelRange Cells { get; }
}

public sealed class ExcelAddressBase
{
    internal ExcelAddressBase(int rows) => Rows = rows;

    public int Rows { get; }
}

public sealed class ExcelRange
{
    private readonly IXLWorksheet _worksheet;

    internal ExcelRange(IXLWorksheet worksheet) => _worksheet = worksheet;

    public ExcelCell this[int row, int col] => new(_worksheet.Cell(row, col));
}

public sealed class ExcelCell
{
    private readonly IXLCell _cell;

    internal ExcelCell(IXLCell cell) => _cell = cell;

    /// <summary>
    /// The cell's value as displayed, with its number format applied.
    /// </summary>
    public string Text => _cell.GetFormattedString();
}
