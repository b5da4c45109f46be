/*
 * Runs Main on each of the four operations against a fresh copy of the example folder. The files
 * it writes are then read back with the Open XML SDK. The analysis tests compare the reference
 * list line by line. The compile tests expect exit code 1, caused by one reference without data,
 * and inspect table rows, bold and shading, form field text, cell values and number formats. Every
 * test also checks that the model file is byte-for-byte unchanged.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;
using X = DocumentFormat.OpenXml.Spreadsheet;

// Main works on static state (Base's errors) and on the current folder
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each operation through Main, on a copy of example/, reading what it writes.
/// </summary>
public class OperazioniTest
{
	/// <summary>
	/// Each call gets its own temporary folder, so outputs from earlier tests cannot be read by
	/// mistake.
	/// </summary>
	static string esegui(string sIni, int iExit)
	{
		string sDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(sDir);
		foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example")))
			File.Copy(f, Path.Combine(sDir, Path.GetFileName(f)));
		// The static error state is reset because Main only ever appends to it. m_sErrorFile is
		// cleared so that only the ini file read by Main can name an error file.
		Base.m_sErrorText = "";
		Base.m_sErrorFile = null;
		// The ini names are given without a folder, so Main must run from the copied folder.
		Environment.CurrentDirectory = sDir;
		Assert.Equal(iExit, Program.Main(new[] { sIni }));
		return sDir;
	}

	static void modello_intatto(string sDir, string sModello)
	{
		// The model is compared as raw bytes. Any write to it, whether from the read-only analysis
		// or from the compile's copy, fails the test.
		Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example", sModello)), File.ReadAllBytes(Path.Combine(sDir, sModello)));
	}

	static string[][] righe(W.Table t)
	{
		// InnerText joins all the text in a cell, so an empty cell gives "".
		return t.Elements<W.TableRow>().Select(r => r.Elements<W.TableCell>().Select(c => c.InnerText).ToArray()).ToArray();
	}

	// the text or value of a cell, and its number format
	static string[] cella(SpreadsheetDocument pDoc, int iFoglio, string sRef)
	{
		WorkbookPart wp = pDoc.WorkbookPart;
		X.Sheet s = wp.Workbook.Sheets.Elements<X.Sheet>().ElementAt(iFoglio);
		X.Cell c = ((WorksheetPart)wp.GetPartById(s.Id)).Worksheet.Descendants<X.Cell>().First(x => x.CellReference == sRef);
		// A cell's text is looked up in the shared strings when it is stored there; otherwise its
		// own inner text is used. The format is null when the cell has no style index.
		string sTesto = c.DataType?.Value == X.CellValues.SharedString ? wp.SharedStringTablePart.SharedStringTable.ElementAt(int.Parse(c.CellValue.Text)).InnerText : c.InnerText;
		string sFormato = null;
		if (c.StyleIndex != null)
		{
			uint uiFmt = wp.WorkbookStylesPart.Stylesheet.CellFormats.Elements<X.CellFormat>().ElementAt((int)c.StyleIndex.Value).NumberFormatId;
			sFormato = wp.WorkbookStylesPart.Stylesheet.NumberingFormats.Elements<X.NumberingFormat>().First(f => f.NumberFormatId == uiFmt).FormatCode;
		}
		return new[] { sTesto, sFormato };
	}

	[Fact]
	public void analizza_docx_lists_the_references_of_text_tables_form_field_and_chart()
	{
		string sDir = esegui("analizza_docx.ini", 0);
		// The expected lines follow scrivi_analisi's order: data, indices, reclassifications, then
		// the dscr and tcon flags.
		Assert.Equal(new[] { "Dato1=1", "Dato2=1", "Dato4=1", "indice1=1", "rcl:costi:1=1", "rcl:ricavi=1", "dscr_data=1", "tcon_data=1" },
			File.ReadAllLines(Path.Combine(sDir, "riferimenti_docx.txt")));
		modello_intatto(sDir, "modello.docx");
	}

	[Fact]
	public void analizza_xlsx_lists_the_references_of_every_sheet()
	{
		string sDir = esegui("analizza_xlsx.ini", 0);
		Assert.Equal(new[] { "Dato3=1", "Dato5=1", "indice2=1", "rcl:ricavi=1", "dscr_data=1", "tcon_data=1" },
			File.ReadAllLines(Path.Combine(sDir, "riferimenti_xlsx.txt")));
		modello_intatto(sDir, "modello.xlsx");
	}

	[Fact]
	public void compila_docx_fills_rows_text_form_field_tables_and_chart()
	{
		// Exit code 1 comes from the single error line checked next; the rest of the document is
		// still filled and saved.
		string sDir = esegui("compila_docx.ini", 1);
		Assert.Equal("Riferimento senza dati: #rcl:costi:1#", File.ReadAllText(Path.Combine(sDir, "errori_docx.txt")).Trim());
		modello_intatto(sDir, "modello.docx");

		using (WordprocessingDocument pDoc = WordprocessingDocument.Open(Path.Combine(sDir, "compilato.docx"), false))
		{
			W.Body pBody = pDoc.MainDocumentPart.Document.Body;
			string sTesto = string.Join("|", pBody.Elements<W.Paragraph>().Select(p => p.InnerText));
			// InnerText includes the field's instruction text, which is why " FORMTEXT " stands
			// before the field's result, Milano.
			Assert.StartsWith("Bilancio di Rossi S.r.l.|Sede:  FORMTEXT Milano|Il ROE misura", sTesto);
			Assert.DoesNotContain("#", sTesto);

			W.Table[] pTab = pBody.Elements<W.Table>().ToArray();
			// Row 5 onwards shows #rcl:ricavi# expanded into its title item and two items.
			// #rcl:costi:1# has no data, so it keeps its tag text and its row is not filled.
			Assert.Equal(new[]
			{
				new[] { "Voce", "2025", "2024" },
				new[] { "Ricavi delle vendite", "1.234,50", "1.100,00" },
				new[] { "Titolo", "500,00", "450,00" },
				new[] { "ROE", "12,50%", "10,25%" },
				new[] { "Ricavi", "", "" },
				new[] { "Vendite Italia", "800,00", "700,00" },
				new[] { "Vendite estero", "434,50", "400,00" },
				new[] { "#rcl:costi:1#", "", "" },
			}, righe(pTab[0]));

			// dscr: title, then per period its title, header and lines; rigab bold, rigag green, rigay yellow
			string[][] pDscr = righe(pTab[1]);
			// 9 rows are 1 title plus, for each of the 2 periods, a title, a header and 2 lines.
			Assert.Equal(9, pDscr.Length);
			Assert.Equal(new[] { "Dettaglio dei conti", "Esercizio 2025", "Codice", "01", "02", "Esercizio 2024", "Codice", "01", "02" }, pDscr.Select(r => r[0]));
			Assert.Equal(new[] { "02", "Banca", "250,00", "50,00" }, pDscr[4]);
			W.TableRow[] pRighe = pTab[1].Elements<W.TableRow>().ToArray();
			Assert.All(pRighe[4].Descendants<W.Run>(), r => Assert.NotNull(r.RunProperties?.Bold));
			Assert.Empty(pRighe[3].Descendants<W.Bold>());
			// Fill is written as RRGGBB, so COLORREF green gives "00FF00" and yellow gives
			// "FFFF00".
			Assert.Equal("00FF00", pRighe[7].Descendants<W.Shading>().First().Fill);
			Assert.Equal("FFFF00", pRighe[8].Descendants<W.Shading>().First().Fill);

			// tcon: a row a line; the separatore's text in the first cell; titolo and totale bold
			Assert.Equal(new[] { new[] { "Conto", "Saldo" }, new[] { "Cassa", "100,00" }, new[] { "Banca", "200,00" }, new[] { "Passivo", "" }, new[] { "Totale", "300,00" } }, righe(pTab[2]));
			// Only the first and last rows, the titolo and the totale, are bold. The separatore
			// row "Passivo" is not.
			Assert.Equal(new[] { true, false, false, false, true }, pTab[2].Elements<W.TableRow>().Select(r => r.Descendants<W.Bold>().Any()));

			// the chart's data sheet: titles, and value / dDiv with get_object_datas's format
			MemoryStream pDati = new MemoryStream();
			pDoc.MainDocumentPart.ChartParts.First().EmbeddedPackagePart.GetStream().CopyTo(pDati);
			using (SpreadsheetDocument pFoglio = SpreadsheetDocument.Open(pDati, false))
			{
				Assert.Equal(new[] { "Ricavi delle vendite", null }, cella(pFoglio, 0, "A2"));
				// The cell holds 1234.5 as a raw number with its own format. The Word table shows
				// the same value as text, "1.234,50".
				Assert.Equal(new[] { "1234.5", "#,##0.00" }, cella(pFoglio, 0, "B2"));
				Assert.Equal(new[] { "0.1025", "#,##0.00%" }, cella(pFoglio, 0, "C3"));
				Assert.Equal(new[] { "300", "#,##0" }, cella(pFoglio, 0, "B4"));
			}
		}

		// with no periods listed the data cannot be read, and nothing is filled
		File.WriteAllLines("senza_periodi.ini", File.ReadAllLines("compila_docx.ini").Where(s => !s.StartsWith("elenco_periodi")).Select(s => s.Replace("compilato", "senza_periodi")));
		// This runs in the folder that esegui left current, so the new ini and the missing
		// senza_periodi.docx are both looked up there.
		Assert.Equal(1, Program.Main(new[] { "senza_periodi.ini" }));
		Assert.False(File.Exists("senza_periodi.docx"));
	}

	[Fact]
	public void compila_xlsx_fills_rows_rcl_items_text_and_tables()
	{
		string sDir = esegui("compila_xlsx.ini", 1);
		// #dato5# has no data, so it is the only error and its cell keeps the tag's text.
		Assert.Equal("Riferimento senza dati: #dato5#", File.ReadAllText(Path.Combine(sDir, "errori_xlsx.txt")).Trim());
		modello_intatto(sDir, "modello.xlsx");

		using (SpreadsheetDocument pDoc = SpreadsheetDocument.Open(Path.Combine(sDir, "compilato.xlsx"), false))
		{
			Assert.Equal(new[] { "Patrimonio netto", null }, cella(pDoc, 0, "A2"));
			Assert.Equal(new[] { "2500.75", "#,##0.00" }, cella(pDoc, 0, "B2"));
			Assert.Equal(new[] { "Titolo", null }, cella(pDoc, 0, "A3"));
			Assert.Equal(new[] { "0.079", "#,##0.0%" }, cella(pDoc, 0, "C3"));
			// #rcl:ricavi#: the title item, then two items in rows inserted below; what followed moves down
			Assert.Equal(new[] { "Ricavi", "Vendite Italia", "Vendite estero", "#dato5#" }, new[] { "A4", "A5", "A6", "A7" }.Select(r => cella(pDoc, 0, r)[0]));
			Assert.Equal(new[] { "434.5", "#,##0" }, cella(pDoc, 0, "B6"));
			Assert.Equal("Ditta: Rossi S.r.l., ROI in crescita", cella(pDoc, 0, "A8")[0]);
			// tcon from A1, dscr from A8, rightwards and down
			Assert.Equal(new[] { "Conto", "Saldo", "Passivo", "300,00" }, new[] { "A1", "B1", "A4", "B5" }.Select(r => cella(pDoc, 1, r)[0]));
			Assert.Equal(new[] { "Dettaglio dei conti", "Avere", "Banca", "10,00" }, new[] { "A8", "D10", "B12", "D16" }.Select(r => cella(pDoc, 1, r)[0]));
		}
	}
}
