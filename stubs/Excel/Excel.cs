// Stand-in for Excel's automation assembly (Microsoft.Office.Interop.Excel): Excel is not on these
// machines, so the members that the program calls work on the .xlsx file itself through
// DocumentFormat.OpenXml. There is no window: Visible is only kept.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml.Packaging;
using X = DocumentFormat.OpenXml.Spreadsheet;

[assembly: InternalsVisibleTo("Microsoft.Office.Interop.Word")]

namespace Microsoft.Office.Interop.Excel
{
	public class Application
	{
		public bool Visible { get; set; }
		public Workbooks Workbooks { get; } = new Workbooks();

		/// <summary>
		/// Quit does nothing here, whereas Excel's Quit closes the Excel application.
		/// </summary>
		public void Quit()
		{
		}
	}

	public class Workbooks : List<Workbook>
	{
		public Workbook Open(string Filename, bool ReadOnly = false)
		{
			Workbook pBook = new Workbook(SpreadsheetDocument.Open(Filename, !ReadOnly, new OpenSettings { AutoSave = false }));
			Add(pBook);
			return pBook;
		}
	}

	public class Workbook
	{
		internal SpreadsheetDocument m_pDoc;
		public Sheets Worksheets { get; } = new Sheets();

		internal Workbook(SpreadsheetDocument pDoc)
		{
			m_pDoc = pDoc;
			WorkbookPart pPart = pDoc.WorkbookPart;
			foreach (X.Sheet s in pPart.Workbook.Sheets.Elements<X.Sheet>())
				Worksheets.Add(new Worksheet(this, (WorksheetPart)pPart.GetPartById(s.Id)));
		}

		// a workbook embedded in another file (a Word chart's data), read from its bytes
		internal Workbook(Stream pStream) : this(SpreadsheetDocument.Open(pStream, true, new OpenSettings { AutoSave = false }))
		{
		}

		public void Save()
		{
			m_pDoc.Save();
		}

		public void Close()
		{
			m_pDoc.Dispose();
		}
	}

	public class Sheets : List<Worksheet>
	{
		public new Worksheet this[int Index] => base[Index - 1];
	}

	public class Worksheet
	{
		internal Workbook m_pBook;
		internal WorksheetPart m_pPart;

		internal Worksheet(Workbook pBook, WorksheetPart pPart)
		{
			m_pBook = pBook;
			m_pPart = pPart;
		}

		internal X.SheetData Dati => m_pPart.Worksheet.GetFirstChild<X.SheetData>();
		public Range Cells => new Range(this, 1, 1, 1048576, 16384);
		public Range Rows => Cells;

		// from the first to the last row and column that hold a cell
		public Range UsedRange
		{
			get
			{
				List<X.Cell> pCelle = Dati.Descendants<X.Cell>().ToList();
				if (pCelle.Count == 0)
					return new Range(this, 1, 1, 1, 1);
				List<int> pRighe = pCelle.Select(c => Range.riga(c.CellReference)).ToList();
				List<int> pColonne = pCelle.Select(c => Range.colonna(c.CellReference)).ToList();
				return new Range(this, pRighe.Min(), pColonne.Min(), pRighe.Max() - pRighe.Min() + 1, pColonne.Max() - pColonne.Min() + 1);
			}
		}
	}

	public class Range
	{
		Worksheet m_pSheet;
		int m_iRow, m_iCol, m_iRows, m_iCols;

		internal Range(Worksheet pSheet, int iRow, int iCol, int iRows, int iCols)
		{
			m_pSheet = pSheet;
			m_iRow = iRow;
			m_iCol = iCol;
			m_iRows = iRows;
			m_iCols = iCols;
		}

		public int Row => m_iRow;
		public int Column => m_iCol;
		public int Count => m_iRows * m_iCols;
		public Range Rows => new Range(m_pSheet, m_iRow, m_iCol, m_iRows, 1);
		public Range Columns => new Range(m_pSheet, m_iRow, m_iCol, 1, m_iCols);
		// the row of a range of rows (Worksheet.Rows[r])
		public Range this[int RowIndex] => new Range(m_pSheet, m_iRow + RowIndex - 1, m_iCol, 1, m_iCols);
		public Range this[int RowIndex, int ColumnIndex] => new Range(m_pSheet, m_iRow + RowIndex - 1, m_iCol + ColumnIndex - 1, 1, 1);

		public object Value2
		{
			get
			{
				X.Cell c = cella(false);
				if (c == null || c.DataType == null && c.CellValue == null)
					return null;
				if (c.DataType == null || c.DataType.Value == X.CellValues.Number)
					return double.Parse(c.CellValue.Text, CultureInfo.InvariantCulture);
				if (c.DataType.Value == X.CellValues.SharedString)
					return m_pSheet.m_pBook.m_pDoc.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<X.SharedStringItem>().ElementAt(int.Parse(c.CellValue.Text)).InnerText;
				if (c.DataType.Value == X.CellValues.InlineString)
					return c.InlineString.InnerText;
				// A boolean or error cell gives its stored text here (such as "1"), whereas
				// Excel's Value2 gives a bool or an error code.
				return c.CellValue?.Text;
			}
			set
			{
				X.Cell c = cella(true);
				c.CellFormula = null;
				c.CellValue = null;
				c.InlineString = null;
				c.DataType = null;
				// Every string is stored as literal inline text here. Excel turns a string that
				// reads as a number into a number, and one starting with "=" into a formula.
				if (value is string)
				{
					c.DataType = X.CellValues.InlineString;
					c.InlineString = new X.InlineString(new X.Text((string)value));
				}
				else if (value != null)
					c.CellValue = new X.CellValue(Convert.ToDouble(value));
			}
		}

		// a format code in Excel's own (en-US) notation, such as "#,##0.00"
		public object NumberFormat
		{
			set
			{
				X.Stylesheet pStili = m_pSheet.m_pBook.m_pDoc.WorkbookPart.WorkbookStylesPart.Stylesheet;
				if (pStili.NumberingFormats == null)
					pStili.NumberingFormats = new X.NumberingFormats();
				// Each call adds a new number format and a new cell format, even when the same
				// code already exists, whereas Excel reuses a matching format. There is also no
				// getter, unlike Excel.
				uint uiId = pStili.NumberingFormats.Elements<X.NumberingFormat>().Select(f => f.NumberFormatId.Value + 1).DefaultIfEmpty(164u).Max();
				pStili.NumberingFormats.AppendChild(new X.NumberingFormat { NumberFormatId = uiId, FormatCode = (string)value });
				pStili.NumberingFormats.Count = (uint)pStili.NumberingFormats.ChildElements.Count;

				X.Cell c = cella(true);
				X.CellFormat pFormato = (X.CellFormat)pStili.CellFormats.ElementAt((int)(c.StyleIndex?.Value ?? 0)).CloneNode(true);
				pFormato.NumberFormatId = uiId;
				pFormato.ApplyNumberFormat = true;
				pStili.CellFormats.AppendChild(pFormato);
				pStili.CellFormats.Count = (uint)pStili.CellFormats.ChildElements.Count;
				c.StyleIndex = pStili.CellFormats.Count - 1;
			}
		}

		// inserts blank rows in place of these rows, which move down with all below them
		public void Insert()
		{
			// Only row numbers and cell references shift here. Formulas, merged cells and defined
			// names that point at the moved rows are not adjusted as Excel adjusts them.
			foreach (X.Row r in m_pSheet.Dati.Elements<X.Row>().Where(r => r.RowIndex.Value >= m_iRow))
			{
				r.RowIndex = r.RowIndex.Value + (uint)m_iRows;
				foreach (X.Cell c in r.Elements<X.Cell>())
					c.CellReference = lettere(colonna(c.CellReference)) + r.RowIndex.Value;
			}
		}

		X.Cell cella(bool bCrea)
		{
			X.SheetData pDati = m_pSheet.Dati;
			string sRef = lettere(m_iCol) + m_iRow;
			X.Row pRiga = pDati.Elements<X.Row>().FirstOrDefault(r => r.RowIndex.Value == m_iRow);
			if (pRiga == null)
			{
				if (!bCrea)
					return null;
				pRiga = new X.Row { RowIndex = (uint)m_iRow };
				pDati.InsertBefore(pRiga, pDati.Elements<X.Row>().FirstOrDefault(r => r.RowIndex.Value > m_iRow));
			}
			X.Cell pCella = pRiga.Elements<X.Cell>().FirstOrDefault(c => c.CellReference == sRef);
			if (pCella == null && bCrea)
			{
				pCella = new X.Cell { CellReference = sRef };
				pRiga.InsertBefore(pCella, pRiga.Elements<X.Cell>().FirstOrDefault(c => colonna(c.CellReference) > m_iCol));
			}
			return pCella;
		}

		internal static string lettere(int iCol)
		{
			string s = "";
			for (; iCol > 0; iCol = (iCol - 1) / 26)
				s = (char)('A' + (iCol - 1) % 26) + s;
			return s;
		}

		internal static int colonna(string sRef)
		{
			int iCol = 0;
			foreach (char c in sRef.TakeWhile(char.IsLetter))
				iCol = iCol * 26 + c - 'A' + 1;
			return iCol;
		}

		internal static int riga(string sRef)
		{
			return int.Parse(new string(sRef.SkipWhile(char.IsLetter).ToArray()));
		}
	}
}
