/*
 * Runs the two Word operations on a model. Analysis opens the model read-only, hands the text of
 * every paragraph and every cell of the first sheet of each chart's data to Program's tag
 * collection, then writes the reference list. Compilation works on the output file, which is first
 * copied from the model when asked. It fills form fields, expands row tags inside tables, puts
 * generated tables in place of #dscr_data# and #tcon_data#, replaces the remaining text tags,
 * fills chart data sheets through Xlsx, and saves.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// The operations on a Word model: analizza_docx and compila_docx.
/// </summary>
public class Docx
{
	public static void analizza(Params p)
	{
		Application pWord = new Application();
		pWord.Visible = p.m_bOleVisible;
		Program.avanzamento(p, "Analisi di " + p.m_sModelFile);
		Document pDoc = pWord.Documents.Open(p.m_sModelFile, ReadOnly: true);

		// Document.Paragraphs also holds the paragraphs inside table cells, so tags in tables are
		// collected here too.
		foreach (Paragraph pPar in pDoc.Paragraphs)
			Program.push_tags(p, pPar.Range.Text);
		foreach (DescChart pGrafico in grafici(pDoc))
			Xlsx.analizza_foglio(p, foglio_dati(pGrafico));

		pDoc.Close();
		if (p.m_bOleQuits)
			pWord.Quit();
		Program.scrivi_analisi(p);
	}

	public static void compila(Params p)
	{
		// When the copy fails, the method returns before Word is started, and the error text makes
		// Main exit with 1.
		if (p.m_bCopyFromModel && !Base.CopyFile(p.m_sModelFile, p.m_sOutFile))
		{
			Program.errore("Copia non riuscita: " + p.m_sOutFile);
			return;
		}
		Application pWord = new Application();
		pWord.Visible = p.m_bOleVisible;
		Program.avanzamento(p, "Compilazione di " + p.m_sOutFile);
		Document pDoc = pWord.Documents.Open(p.m_sOutFile);

		//campi modulo
		List<DescField> pCampi = new List<DescField>();
		// The fields are numbered from 1 in document order. The fields are gathered into a list
		// before any Result is changed, so the replacement runs over a fixed set rather than over
		// the live collection.
		foreach (FormField pField in pDoc.FormFields)
		{
			DescField pCampo = new DescField();
			pCampo.m_sNome = pField.Name;
			pCampo.m_iDocxNum = pCampi.Count + 1;
			pCampo.m_wField = pField;
			pCampi.Add(pCampo);
		}
		foreach (DescField pCampo in pCampi)
			pCampo.m_wField.Result = Program.sostituisci(p, pCampo.m_wField.Result);

		//righe delle tabelle
		foreach (Table pTab in pDoc.Tables)
		{
			// Rows.Count is read again on each pass because expanding a tag changes the row count.
			for (int r = 1; r <= pTab.Rows.Count; r++)
			{
				string s = testo(pTab.Cell(r, 1).Range);
				// Only a cell that is wholly one #dato, #indice or #rcl tag counts. Any other text
				// in the first column is left for the text pass below.
				if (!Program.is_tag_riga(s))
					continue;
				List<RigaDati> pRighe = Program.righe_tag(p, s);
				// A tag without data keeps its text in the table; righe_tag has already recorded
				// the error.
				if (pRighe.Count == 0)
					continue;
				if (p.is_riclassificato_completo(s) == null)
					scrivi_riga(pTab, r, pRighe[0]);
				else
				{
					foreach (RigaDati pRiga in pRighe)
					{
						// Each Rows.Add puts a blank copy above row r, which is then written, so
						// the tag row moves one down each time. For a tag at row 5 with 3 items,
						// the items land in rows 5 to 7 and the tag is at row 8, which is then
						// deleted. r-- makes the loop's r++ resume at row 8, the row that followed
						// the tag.
						pTab.Rows.Add(pTab.Rows[r]);
						scrivi_riga(pTab, r++, pRiga);
					}
					pTab.Rows[r--].Delete();
				}
			}
		}

		//tabelle dscr e tcon, poi gli altri tag del testo
		foreach (Paragraph pPar in pDoc.Paragraphs)
		{
			string s = testo(pPar.Range);
			if (s == "#dscr_data#" && p.m_pDscr.m_b_used)
			{
				// The table takes the paragraph's place, sized from the counts stored in the Dscr
				// data. righe_dscr then writes it row by row through the callback.
				Table pTab = pDoc.Tables.Add(pPar.Range, p.m_pDscr.m_i_rows, p.m_pDscr.m_i_cols);
				Program.righe_dscr(p.m_pDscr, (r, pTesti, bBold, uiColore) => scrivi_riga(pTab, r, pTesti, bBold, uiColore));
			}
			else if (s == "#tcon_data#" && p.m_pTcon.m_b_used)
			{
				Table pTab = pDoc.Tables.Add(pPar.Range, p.m_pTcon.m_iRows, p.m_pTcon.m_iCols);
				Program.righe_tcon(p.m_pTcon, (r, pTesti, bBold, uiColore) => scrivi_riga(pTab, r, pTesti, bBold, uiColore));
			}
			else
			{
				// Each tag's text replaces every occurrence in the whole document, not just in
				// this paragraph. A tag whose text_tag is null stays as it is.
				foreach (string sTag in Program.tags(s))
				{
					string sTesto = Program.testo_tag(p, sTag);
					if (sTesto != null)
						pDoc.Content.Find.Execute(FindText: sTag, ReplaceWith: sTesto, Replace: WdReplace.wdReplaceAll);
				}
			}
		}

		foreach (DescChart pGrafico in grafici(pDoc))
			Xlsx.compila_foglio(p, foglio_dati(pGrafico));

		pDoc.Save();
		pDoc.Close();
		if (p.m_bOleQuits)
			pWord.Quit();
	}

	static string testo(Range pRange)
	{
		// Removes the end marks that Word adds to text, so a cell read as "#dato1#\r\a" gives
		// "#dato1#".
		return pRange.Text.Trim(' ', '\t', '\r', '\a');
	}

	static void scrivi_riga(Table pTab, int r, RigaDati pRiga)
	{
		pTab.Cell(r, 1).Range.Text = pRiga.m_sTitolo;
		if (pRiga.m_dValori != null)
			for (int i = 0; i < pRiga.m_dValori.Length; i++)
				pTab.Cell(r, i + 2).Range.Text = Base.Double2String(pRiga.m_dValori[i], false, pRiga.m_iDecimali) + pRiga.m_sPerc;
	}

	static void scrivi_riga(Table pTab, int r, string[] pTesti, bool bBold, uint uiColore)
	{
		for (int c = 0; c < pTesti.Length; c++)
		{
			Cell pCella = pTab.Cell(r, c + 1);
			pCella.Range.Text = pTesti[c];
			if (bBold)
				pCella.Range.Font.Bold = 1;
			// 0 means no fill, so black (COLORREF 0) can never be set as a background.
			if (uiColore != 0)
				pCella.Shading.BackgroundPatternColor = (WdColor)uiColore;
		}
	}

	static List<DescChart> grafici(Document pDoc)
	{
		List<DescChart> pGrafici = new List<DescChart>();
		foreach (InlineShape pShape in pDoc.InlineShapes)
		{
			if (pShape.Type != WdInlineShapeType.wdInlineShapeChart)
				continue;
			DescChart pGrafico = new DescChart();
			pGrafico.m_sNome = pShape.Title;
			// The charts are numbered from 1 among charts only; other inline shapes are skipped.
			pGrafico.m_iDocxNum = pGrafici.Count + 1;
			pGrafico.m_wChart = pShape.Chart;
			pGrafici.Add(pGrafico);
		}
		return pGrafici;
	}

	//il foglio dati di un grafico: il primo della sua cartella
	static Excel.Worksheet foglio_dati(DescChart pGrafico)
	{
		// Activate must come before Workbook is read: it is what opens the chart's data workbook.
		pGrafico.m_wChart.ChartData.Activate();
		return (Excel.Worksheet)((Excel.Workbook)pGrafico.m_wChart.ChartData.Workbook).Worksheets[1];
	}
}
