// Stand-in for Aspose.Cells: the members that cvtcore calls, on NPOI for xls and xlsx. A
// workbook is held as its sheets' names, cell values and pictures, read from and written to
// NPOI; PDF is written through LibreOffice.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Cells.Drawing;
using NPOI.SS.UserModel;

namespace Aspose.Cells
{
    public enum SaveFormat
    {
        Excel97To2003,
        Xlsx,
        Pdf,
    }

    public enum SheetType
    {
        Worksheet,
    }

    public class FileFormatInfo
    {
        public bool IsEncrypted { get; internal set; }
    }

    public static class FileFormatUtil
    {
        public static FileFormatInfo DetectFileFormat(string strPath)
        {
            return new FileFormatInfo { IsEncrypted = Office.IsEncrypted(strPath) };
        }
    }

    public class Workbook
    {
        public Workbook()
        {
            Worksheets = new WorksheetCollection();
            Worksheets.Add(new Worksheet { Name = "Sheet1" });
        }

        /// <summary>
        /// This stub loads only sheet names, cell values and pictures, whereas Aspose.Cells also
        /// keeps styles, formulas, merged cells and charts, so a round trip through this stub loses
        /// them.
        /// </summary>
        public Workbook(string strPath)
        {
            Worksheets = new WorksheetCollection();
            IWorkbook wb;
            using (FileStream fs = File.OpenRead(strPath))
            {
                wb = WorkbookFactory.Create(fs);
            }
            for (int i = 0; i < wb.NumberOfSheets; i++)
            {
                Worksheets.Add(Worksheet.Read(wb.GetSheetAt(i)));
            }
        }

        public WorksheetCollection Worksheets { get; private set; }

        /// <summary>
        /// .xlsx is saved as Xlsx, .pdf as PDF and every other extension as Excel 97-2003.
        /// </summary>
        public void Save(string strPath)
        {
            string strExt = Path.GetExtension(strPath).ToLower();
            Save(strPath, strExt == ".xlsx" ? SaveFormat.Xlsx : strExt == ".pdf" ? SaveFormat.Pdf : SaveFormat.Excel97To2003);
        }

        public void Save(string strPath, SaveFormat format)
        {
            if (format == SaveFormat.Pdf)
            {
                string strXlsx = Office.TempPath(".xlsx");
                Save(strXlsx, SaveFormat.Xlsx);
                Office.Convert(strXlsx, "pdf", null, strPath);
                return;
            }

            IWorkbook wb = format == SaveFormat.Xlsx ? (IWorkbook)new NPOI.XSSF.UserModel.XSSFWorkbook() : new NPOI.HSSF.UserModel.HSSFWorkbook();
            foreach (Worksheet ws in Worksheets)
            {
                ws.Write(wb);
            }
            using (FileStream fs = File.Create(strPath))
            {
                wb.Write(fs);
            }
        }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private List<Worksheet> m_sheets = new List<Worksheet>();

        public int Count
        {
            get { return m_sheets.Count; }
        }

        public Worksheet this[int nIndex]
        {
            get { return m_sheets[nIndex]; }
        }

        internal void Add(Worksheet ws)
        {
            m_sheets.Add(ws);
        }

        public void Clear()
        {
            m_sheets.Clear();
        }

        public int Insert(int nIndex, SheetType type)
        {
            m_sheets.Insert(nIndex, new Worksheet { Name = "Sheet" + (m_sheets.Count + 1) });
            return nIndex;
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return m_sheets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Worksheet
    {
        // Cell values by (row, column); a value is a string, a double or a bool.
        private Dictionary<Tuple<int, int>, object> m_cells = new Dictionary<Tuple<int, int>, object>();

        public string Name { get; set; }

        /// <summary>
        /// Always Worksheet in this stub; Aspose.Cells reports chart and other sheet types.
        /// </summary>
        public SheetType Type
        {
            get { return SheetType.Worksheet; }
        }

        public PictureCollection Pictures { get; private set; } = new PictureCollection();

        /// <summary>
        /// Copies only cell values and pictures, whereas the Aspose.Cells Copy also brings
        /// formatting, merged cells and other sheet settings.
        /// </summary>
        public void Copy(Worksheet source)
        {
            m_cells = new Dictionary<Tuple<int, int>, object>(source.m_cells);
            Pictures = new PictureCollection();
            foreach (Picture picture in source.Pictures)
            {
                Pictures.Add(new Picture { Data = picture.Data, ImageType = picture.ImageType, m_anchor = picture.m_anchor });
            }
        }

        internal static Worksheet Read(ISheet sheet)
        {
            Worksheet ws = new Worksheet { Name = sheet.SheetName };
            foreach (IRow row in sheet)
            {
                foreach (ICell cell in row)
                {
                    // A formula cell keeps only its cached result here, whereas Aspose.Cells keeps
                    // the formula itself.
                    CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
                    object value = null;
                    if (type == CellType.Numeric)
                        value = cell.NumericCellValue;
                    else if (type == CellType.Boolean)
                        value = cell.BooleanCellValue;
                    else if (type == CellType.String)
                        value = cell.StringCellValue;
                    if (value != null)
                        ws.m_cells[Tuple.Create(cell.RowIndex, cell.ColumnIndex)] = value;
                }
            }

            IDrawing drawing = sheet.DrawingPatriarch ?? (sheet is NPOI.XSSF.UserModel.XSSFSheet ? ((NPOI.XSSF.UserModel.XSSFSheet)sheet).GetDrawingPatriarch() : null);
            IEnumerable<IPicture> pictures = drawing is NPOI.HSSF.UserModel.HSSFPatriarch ? ((NPOI.HSSF.UserModel.HSSFPatriarch)drawing).Children.OfType<IPicture>()
                : drawing is NPOI.XSSF.UserModel.XSSFDrawing ? ((NPOI.XSSF.UserModel.XSSFDrawing)drawing).GetShapes().OfType<IPicture>() : Enumerable.Empty<IPicture>();
            foreach (IPicture picture in pictures)
            {
                IClientAnchor anchor = picture.ClientAnchor;
                ws.Pictures.Add(new Picture
                {
                    Data = picture.PictureData.Data,
                    ImageType = ToImageType(picture.PictureData.PictureType),
                    m_anchor = new[] { anchor.Col1, anchor.Row1, anchor.Col2, anchor.Row2 },
                });
            }
            return ws;
        }

        internal void Write(IWorkbook wb)
        {
            ISheet sheet = wb.CreateSheet(Name);
            foreach (KeyValuePair<Tuple<int, int>, object> pair in m_cells)
            {
                IRow row = sheet.GetRow(pair.Key.Item1) ?? sheet.CreateRow(pair.Key.Item1);
                ICell cell = row.CreateCell(pair.Key.Item2);
                if (pair.Value is double)
                    cell.SetCellValue((double)pair.Value);
                else if (pair.Value is bool)
                    cell.SetCellValue((bool)pair.Value);
                else
                    cell.SetCellValue((string)pair.Value);
            }
            if (Pictures.Count == 0)
                return;

            IDrawing drawing = sheet.CreateDrawingPatriarch();
            foreach (Picture picture in Pictures)
            {
                int nIndex = wb.AddPicture(picture.Data, ToPictureType(picture.ImageType));
                IClientAnchor anchor = wb.GetCreationHelper().CreateClientAnchor();
                anchor.Col1 = picture.m_anchor[0];
                anchor.Row1 = picture.m_anchor[1];
                anchor.Col2 = Math.Max(picture.m_anchor[2], picture.m_anchor[0] + 1);
                anchor.Row2 = Math.Max(picture.m_anchor[3], picture.m_anchor[1] + 1);
                drawing.CreatePicture(anchor, nIndex);
            }
        }

        private static ImageType ToImageType(PictureType type)
        {
            switch (type)
            {
                case PictureType.JPEG:
                    return ImageType.Jpeg;
                case PictureType.PNG:
                    return ImageType.Png;
                case PictureType.DIB:
                    return ImageType.Dib;
            }
            return ImageType.Unknown;
        }

        private static PictureType ToPictureType(ImageType type)
        {
            switch (type)
            {
                case ImageType.Jpeg:
                    return PictureType.JPEG;
                case ImageType.Dib:
                    return PictureType.DIB;
            }
            return PictureType.PNG;
        }
    }
}

namespace Aspose.Cells.Drawing
{
    public enum ImageType
    {
        Unknown,
        Jpeg,
        Png,
        Dib,
    }

    public class Picture
    {
        public ImageType ImageType { get; internal set; }
        public byte[] Data { get; set; }
        // Column and row of the top-left and bottom-right cells.
        internal int[] m_anchor;
    }

    public class PictureCollection : IEnumerable<Picture>
    {
        private List<Picture> m_pictures = new List<Picture>();

        public int Count
        {
            get { return m_pictures.Count; }
        }

        internal void Add(Picture picture)
        {
            m_pictures.Add(picture);
        }

        public IEnumerator<Picture> GetEnumerator()
        {
            return m_pictures.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
