// Stands in for Syncfusion.XlsIO (a paid Excel library that no registry serves): the members the
// program calls, doing the work through ClosedXML. Types are partial so other files can add members.
namespace Syncfusion.XlsIO
{
    using System;
    using System.IO;
    using ClosedXML.Excel;

    public enum ExcelVersion { Excel97to2003, Excel2007, Excel2010, Excel2013, Excel2016 }

    public enum ExcelHyperLinkType { None, Url, File, Unc, Workbook }

    public enum ExcelLineStyle { None, Thin, Medium, Thick }

    public enum ExcelVAlign { VAlignTop, VAlignCenter, VAlignBottom }

    /// <summary>Entry point: holds the application that opens workbooks.</summary>
    public partial class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new ApplicationImpl();

        public void Dispose()
        {
        }
    }

    public partial interface IApplication
    {
        ExcelVersion DefaultVersion { get; set; }
        IWorkbooks Workbooks { get; }
    }

    public partial interface IWorkbooks
    {
        IWorkbook Open(string fileName);
    }

    public partial interface IWorkbook
    {
        ExcelVersion Version { get; set; }
        IWorksheets Worksheets { get; }
        void SaveAs(string fileName);
        void Close();
    }

    public partial interface IWorksheets
    {
        IWorksheet this[int index] { get; }
    }

    public partial interface IWorksheet
    {
        IRanges Range { get; }
        IHyperLinks HyperLinks { get; }
        void SetRowHeight(int row, double height);
    }

    /// <summary>The Range indexer of a worksheet: by address, by cell (1-based) or by block.</summary>
    public partial interface IRanges
    {
        IRange this[string address] { get; }
        IRange this[int row, int column] { get; }
        IRange this[int row, int column, int lastRow, int lastColumn] { get; }
    }

    public partial interface IRange
    {
        string Text { get; set; }
        double Number { get; set; }
        IStyle CellStyle { get; }
        void Merge();
        void BorderAround(ExcelLineStyle lineStyle);
    }

    public partial interface IStyle
    {
        ExcelVAlign VerticalAlignment { get; set; }
    }

    public partial interface IHyperLinks
    {
        IHyperLink Add(IRange range);
    }

    public partial interface IHyperLink
    {
        ExcelHyperLinkType Type { get; set; }
        string TextToDisplay { get; set; }
        string Address { get; set; }
    }

    public partial class ApplicationImpl : IApplication, IWorkbooks
    {
        public ExcelVersion DefaultVersion { get; set; } = ExcelVersion.Excel2016;

        public IWorkbooks Workbooks => this;

        /// <summary>Opens an .xlsx file; Windows separators in the path are read as this system's.</summary>
        public IWorkbook Open(string fileName)
        {
            // ClosedXML reads only the Open XML formats, so an .xls file fails to open here,
            // though Syncfusion opens it.
            return new WorkbookImpl(new XLWorkbook(fileName.Replace('\\', Path.DirectorySeparatorChar)));
        }
    }

    public partial class WorkbookImpl : IWorkbook, IWorksheets
    {
        public WorkbookImpl(XLWorkbook workbook)
        {
            XlWorkbook = workbook;
        }

        public XLWorkbook XlWorkbook { get; }

        /// <summary>
        /// Version and DefaultVersion are only stored here: the workbook is always saved as .xlsx
        /// through ClosedXML, whereas Syncfusion writes an Excel97to2003 workbook in the older .xls
        /// format.
        /// </summary>
        public ExcelVersion Version { get; set; } = ExcelVersion.Excel2016;

        public IWorksheets Worksheets => this;

        public IWorksheet this[int index] => new WorksheetImpl(XlWorkbook.Worksheet(index + 1));

        public void SaveAs(string fileName)
        {
            XlWorkbook.SaveAs(fileName.Replace('\\', Path.DirectorySeparatorChar));
        }

        public void Close()
        {
            XlWorkbook.Dispose();
        }
    }

    public partial class WorksheetImpl : IWorksheet, IRanges, IHyperLinks
    {
        public WorksheetImpl(IXLWorksheet worksheet)
        {
            XlWorksheet = worksheet;
        }

        public IXLWorksheet XlWorksheet { get; }

        public IRanges Range => this;

        public IHyperLinks HyperLinks => this;

        public IRange this[string address] => new RangeImpl(XlWorksheet.Range(address));

        public IRange this[int row, int column] => new RangeImpl(XlWorksheet.Range(row, column, row, column));

        public IRange this[int row, int column, int lastRow, int lastColumn] => new RangeImpl(XlWorksheet.Range(row, column, lastRow, lastColumn));

        public void SetRowHeight(int row, double height)
        {
            XlWorksheet.Row(row).Height = height;
        }

        public IHyperLink Add(IRange range)
        {
            return new HyperLinkImpl(((RangeImpl)range).XlRange.FirstCell());
        }
    }

    public partial class RangeImpl : IRange, IStyle
    {
        public RangeImpl(IXLRange range)
        {
            XlRange = range;
        }

        public IXLRange XlRange { get; }

        public string Text
        {
            get { return XlRange.FirstCell().GetString(); }
            set { XlRange.FirstCell().SetValue(value); }
        }

        public double Number
        {
            get { return XlRange.FirstCell().GetDouble(); }
            set { XlRange.FirstCell().SetValue(value); }
        }

        public IStyle CellStyle => this;

        public ExcelVAlign VerticalAlignment
        {
            get
            {
                XLAlignmentVerticalValues v = XlRange.Style.Alignment.Vertical;
                return v == XLAlignmentVerticalValues.Center ? ExcelVAlign.VAlignCenter : v == XLAlignmentVerticalValues.Top ? ExcelVAlign.VAlignTop : ExcelVAlign.VAlignBottom;
            }
            set
            {
                XlRange.Style.Alignment.Vertical = value == ExcelVAlign.VAlignCenter ? XLAlignmentVerticalValues.Center : value == ExcelVAlign.VAlignTop ? XLAlignmentVerticalValues.Top : XLAlignmentVerticalValues.Bottom;
            }
        }

        public void Merge()
        {
            XlRange.Merge();
        }

        public void BorderAround(ExcelLineStyle lineStyle)
        {
            XlRange.Style.Border.OutsideBorder = lineStyle == ExcelLineStyle.Thick ? XLBorderStyleValues.Thick : lineStyle == ExcelLineStyle.Medium ? XLBorderStyleValues.Medium : lineStyle == ExcelLineStyle.None ? XLBorderStyleValues.None : XLBorderStyleValues.Thin;
        }
    }

    /// <summary>A hyperlink on a cell: the link and the text shown are set on the cell as they are assigned.</summary>
    public partial class HyperLinkImpl : IHyperLink
    {
        private readonly IXLCell mCell;
        private string mAddress;

        public HyperLinkImpl(IXLCell cell)
        {
            mCell = cell;
        }

        /// <summary>
        /// Type is only stored and never read here: every address becomes a URI hyperlink whatever
        /// the type, whereas in Syncfusion a Workbook link points at a place in the same workbook.
        /// </summary>
        public ExcelHyperLinkType Type { get; set; }

        public string TextToDisplay
        {
            get { return mCell.GetString(); }
            set { mCell.SetValue(value); }
        }

        public string Address
        {
            get { return mAddress; }
            set
            {
                mAddress = value;
                if (!string.IsNullOrEmpty(value))
                {
                    mCell.SetHyperlink(new XLHyperlink(new Uri(value, UriKind.RelativeOrAbsolute)));
                }
            }
        }
    }
}
