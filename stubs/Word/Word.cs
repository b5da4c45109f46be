// Stand-in for Word's automation assembly (Microsoft.Office.Interop.Word): Word is not on these
// machines, so the members that the program calls work on the .docx file itself through
// DocumentFormat.OpenXml. There is no window: Visible is only kept. A chart's data sheet is its
// embedded workbook, handed on through the Excel stand-in and saved back with the document.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Excel = Microsoft.Office.Interop.Excel;

namespace Microsoft.Office.Interop.Word
{
	public enum WdInlineShapeType { wdInlineShapePicture = 3, wdInlineShapeChart = 12 }
	public enum WdColor { wdColorAutomatic = -16777216 }
	public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1, wdReplaceAll = 2 }

	public class Application
	{
		public bool Visible { get; set; }
		public Documents Documents { get; } = new Documents();

		/// <summary>
		/// Quit does nothing here, whereas Word's Quit closes Word.
		/// </summary>
		public void Quit()
		{
		}
	}

	public class Documents : List<Document>
	{
		public Document Open(string FileName, bool ReadOnly = false)
		{
			Document pDoc = new Document(WordprocessingDocument.Open(FileName, !ReadOnly, new OpenSettings { AutoSave = false }));
			Add(pDoc);
			return pDoc;
		}
	}

	public class Document
	{
		internal WordprocessingDocument m_pDoc;
		internal List<ChartData> m_pGrafici = new List<ChartData>();

		internal Document(WordprocessingDocument pDoc)
		{
			m_pDoc = pDoc;
		}

		W.Body Corpo => m_pDoc.MainDocumentPart.Document.Body;
		public Range Content => new Range(Corpo);
		public List<Paragraph> Paragraphs => Corpo.Descendants<W.Paragraph>().Select(p => new Paragraph { Range = new Range(p) }).ToList();
		public Tables Tables => new Tables(Corpo.Elements<W.Table>().Select(t => new Table(t)));
		public List<FormField> FormFields => Corpo.Descendants<W.FieldChar>().Where(f => f.FormFieldData != null).Select(f => new FormField(f)).ToList();
		public List<InlineShape> InlineShapes => Corpo.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline>().Select(i => new InlineShape(this, i)).ToList();

		public void Save()
		{
			foreach (ChartData c in m_pGrafici)
				c.salva();
			m_pDoc.Save();
		}

		public void Close()
		{
			m_pDoc.Dispose();
		}
	}

	public class Paragraph
	{
		public Range Range { get; internal set; }
	}

	// the text of a paragraph, of a table cell or of the whole body
	public class Range
	{
		internal OpenXmlElement m_p;

		internal Range(OpenXmlElement p)
		{
			m_p = p;
		}

		internal IEnumerable<W.Paragraph> paragrafi()
		{
			return m_p is W.Paragraph ? new[] { (W.Paragraph)m_p } : m_p.Descendants<W.Paragraph>();
		}

		// as in Word, each paragraph ends with '\r' and a cell with "\r\a"
		public string Text
		{
			get
			{
				string s = string.Concat(paragrafi().Select(p => string.Concat(p.Descendants<W.Text>().Select(t => t.Text)) + "\r"));
				return m_p is W.TableCell ? s + "\a" : s;
			}
			set
			{
				W.Paragraph p = paragrafi().First();
				foreach (W.Paragraph pAltro in paragrafi().Skip(1).ToList())
					pAltro.Remove();
				W.Run pRun = new W.Run();
				W.RunProperties pStile = p.Descendants<W.RunProperties>().FirstOrDefault();
				if (pStile != null)
					pRun.AppendChild(pStile.CloneNode(true));
				pRun.AppendChild(new W.Text(value) { Space = SpaceProcessingModeValues.Preserve });
				foreach (OpenXmlElement e in p.ChildElements.Where(e => !(e is W.ParagraphProperties)).ToList())
					e.Remove();
				p.AppendChild(pRun);
			}
		}

		public Font Font => new Font { m_pRange = this };
		public Find Find => new Find { m_pRange = this };
	}

	public class Font
	{
		internal Range m_pRange;

		public int Bold
		{
			set
			{
				foreach (W.Run r in m_pRange.m_p.Descendants<W.Run>())
					(r.RunProperties ??= new W.RunProperties()).Bold = value != 0 ? new W.Bold() : null;
			}
		}
	}

	public class Find
	{
		internal Range m_pRange;

		// replaces every occurrence (the program asks for wdReplaceAll), also across runs: the new
		// text takes the place of the first run's part, the other runs lose theirs
		public bool Execute(string FindText, string ReplaceWith, WdReplace Replace)
		{
			// ReplaceWith has no length limit here, whereas Word's Find rejects a replacement text
			// longer than 255 characters.
			bool bTrovato = false;
			foreach (W.Paragraph p in m_pRange.paragrafi())
			{
				int iDa = 0, i;
				List<W.Text> pTesti;
				while ((i = string.Concat((pTesti = p.Descendants<W.Text>().ToList()).Select(t => t.Text)).IndexOf(FindText, iDa, StringComparison.Ordinal)) >= 0)
				{
					int iPos = 0, iFine = i + FindText.Length;
					bool bPrimo = true;
					foreach (W.Text t in pTesti)
					{
						int iInizio = iPos;
						iPos += t.Text.Length;
						if (iPos <= i || iInizio >= iFine)
							continue;
						t.Text = t.Text.Substring(0, Math.Max(i - iInizio, 0)) + (bPrimo ? ReplaceWith : "") + t.Text.Substring(Math.Min(iFine, iPos) - iInizio);
						t.Space = SpaceProcessingModeValues.Preserve;
						bPrimo = false;
					}
					iDa = i + ReplaceWith.Length;
					bTrovato = true;
				}
			}
			return bTrovato;
		}
	}

	public class Tables : List<Table>
	{
		internal Tables(IEnumerable<Table> pTabelle) : base(pTabelle)
		{
		}

		// the table takes the place of the paragraph's text; the emptied paragraph follows it
		public Table Add(Range Range, int NumRows, int NumColumns)
		{
			W.TableBorders pBordi = new W.TableBorders(new W.TopBorder(), new W.LeftBorder(), new W.BottomBorder(), new W.RightBorder(), new W.InsideHorizontalBorder(), new W.InsideVerticalBorder());
			foreach (W.BorderType b in pBordi.ChildElements)
			{
				b.Val = W.BorderValues.Single;
				b.Size = 4;
			}
			W.Table t = new W.Table(new W.TableProperties(pBordi), new W.TableGrid(Enumerable.Range(0, NumColumns).Select(c => new W.GridColumn { Width = (9000 / NumColumns).ToString() })));
			for (int r = 0; r < NumRows; r++)
				t.AppendChild(new W.TableRow(Enumerable.Range(0, NumColumns).Select(c => new W.TableCell(new W.Paragraph()))));
			W.Paragraph p = Range.paragrafi().First();
			p.InsertBeforeSelf(t);
			foreach (OpenXmlElement e in p.ChildElements.Where(e => !(e is W.ParagraphProperties)).ToList())
				e.Remove();
			Table pTabella = new Table(t);
			Add(pTabella);
			return pTabella;
		}
	}

	public class Table
	{
		W.Table m_p;

		internal Table(W.Table p)
		{
			m_p = p;
		}

		public Rows Rows => new Rows(m_p.Elements<W.TableRow>().Select(r => new Row { m_p = r }));

		public Cell Cell(int Row, int Column)
		{
			return new Cell { m_p = m_p.Elements<W.TableRow>().ElementAt(Row - 1).Elements<W.TableCell>().ElementAt(Column - 1) };
		}
	}

	public class Rows : List<Row>
	{
		internal Rows(IEnumerable<Row> pRighe) : base(pRighe)
		{
		}

		public new Row this[int Index] => base[Index - 1];

		// a new empty row, formatted as BeforeRow, before it
		public Row Add(object BeforeRow)
		{
			W.TableRow pPrima = ((Row)BeforeRow).m_p;
			W.TableRow r = (W.TableRow)pPrima.CloneNode(true);
			foreach (W.Text t in r.Descendants<W.Text>().ToList())
				t.Remove();
			pPrima.InsertBeforeSelf(r);
			return new Row { m_p = r };
		}
	}

	public class Row
	{
		internal W.TableRow m_p;

		public void Delete()
		{
			m_p.Remove();
		}
	}

	public class Cell
	{
		internal W.TableCell m_p;

		public Range Range => new Range(m_p);
		public Shading Shading => new Shading { m_p = m_p };
	}

	public class Shading
	{
		internal W.TableCell m_p;

		// a COLORREF, 0x00BBGGRR
		public WdColor BackgroundPatternColor
		{
			set
			{
				int c = (int)value;
				(m_p.TableCellProperties ??= new W.TableCellProperties()).Shading = new W.Shading { Val = W.ShadingPatternValues.Clear, Color = "auto", Fill = $"{c & 0xFF:X2}{c >> 8 & 0xFF:X2}{c >> 16 & 0xFF:X2}" };
			}
		}
	}

	// a form field: its begin mark holds its name; its result is the text between its separate and end marks
	public class FormField
	{
		W.FieldChar m_p;

		internal FormField(W.FieldChar p)
		{
			m_p = p;
		}

		public string Name => m_p.FormFieldData.GetFirstChild<W.FormFieldName>()?.Val?.Value ?? "";

		List<W.Run> risultato()
		{
			List<W.Run> pRuns = new List<W.Run>();
			bool bRisultato = false;
			foreach (W.Run r in m_p.Parent.ElementsAfter().OfType<W.Run>())
			{
				W.FieldChar f = r.GetFirstChild<W.FieldChar>();
				if (f != null && f.FieldCharType.Value == W.FieldCharValues.End)
					break;
				if (bRisultato)
					pRuns.Add(r);
				if (f != null && f.FieldCharType.Value == W.FieldCharValues.Separate)
					bRisultato = true;
			}
			return pRuns;
		}

		public string Result
		{
			get
			{
				return string.Concat(risultato().SelectMany(r => r.Elements<W.Text>()).Select(t => t.Text));
			}
			set
			{
				List<W.Run> pRuns = risultato();
				foreach (W.Run r in pRuns.Skip(1))
					r.Remove();
				pRuns[0].RemoveAllChildren<W.Text>();
				pRuns[0].AppendChild(new W.Text(value) { Space = SpaceProcessingModeValues.Preserve });
			}
		}
	}

	public class InlineShape
	{
		Document m_pDoc;
		DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline m_p;

		internal InlineShape(Document pDoc, DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline p)
		{
			m_pDoc = pDoc;
			m_p = p;
		}

		DocumentFormat.OpenXml.Drawing.Charts.ChartReference Grafico => m_p.Descendants<DocumentFormat.OpenXml.Drawing.Charts.ChartReference>().FirstOrDefault();
		/// <summary>
		/// Any inline shape that is not a chart counts as a picture here, whereas Word reports
		/// other kinds too, such as embedded OLE objects.
		/// </summary>
		public WdInlineShapeType Type => Grafico != null ? WdInlineShapeType.wdInlineShapeChart : WdInlineShapeType.wdInlineShapePicture;
		public string Title => m_p.DocProperties?.Title?.Value ?? "";
		public Chart Chart => new Chart { ChartData = new ChartData { m_pDoc = m_pDoc, m_pPart = (ChartPart)m_pDoc.m_pDoc.MainDocumentPart.GetPartById(Grafico.Id) } };
	}

	public class Chart
	{
		public ChartData ChartData { get; internal set; }
	}

	public class ChartData
	{
		internal Document m_pDoc;
		internal ChartPart m_pPart;
		MemoryStream m_pDati;

		public object Workbook { get; private set; }

		// opens the chart's embedded workbook
		public void Activate()
		{
			m_pDati = new MemoryStream();
			using (Stream s = m_pPart.EmbeddedPackagePart.GetStream())
				s.CopyTo(m_pDati);
			Workbook = new Excel.Workbook(m_pDati);
			m_pDoc.m_pGrafici.Add(this);
		}

		internal void salva()
		{
			((Excel.Workbook)Workbook).Save();
			((Excel.Workbook)Workbook).Close();
			// Only the embedded workbook is written back here; the chart part's cached series
			// values stay as they were. Word instead refreshes the chart from its edited data.
			m_pPart.EmbeddedPackagePart.FeedData(new MemoryStream(m_pDati.ToArray()));
		}
	}
}
