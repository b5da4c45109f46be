/*
 * Runs the two Excel operations and the sheet work that Docx reuses on a chart's data sheet.
 * Analysis passes every cell of each sheet's used range to Program's tag collection, then writes
 * the reference list. Compilation opens the output file, which is first copied from the model when
 * asked, then runs compila_foglio on each sheet and saves. Row tags are expanded into inserted
 * rows, and #dscr_data# and #tcon_data# are written as text grids from the tag's cell. Any other
 * tags in a cell's text are replaced in place.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

/// <summary>
/// The operations on an Excel model, analizza_xlsx and compila_xlsx, and the sheet work that a
/// Word chart's data sheet shares.
/// </summary>
public class Xlsx
{
	public static void analizza(Params p)
	{
		Application pExcel = new Application();
		pExcel.Visible = p.m_bOleVisible;
		Program.avanzamento(p, "Analisi di " + p.m_sModelFile);
		Workbook pBook = pExcel.Workbooks.Open(p.m_sModelFile, ReadOnly: true);
		foreach (Worksheet pSheet in pBook.Worksheets)
			analizza_foglio(p, pSheet);
		pBook.Close();
		if (p.m_bOleQuits)
			pExcel.Quit();
		Program.scrivi_analisi(p);
	}

	public static void compila(Params p)
	{
		if (p.m_bCopyFromModel && !Base.CopyFile(p.m_sModelFile, p.m_sOutFile))
		{
			Program.errore("Copia non riuscita: " + p.m_sOutFile);
			return;
		}
		Application pExcel = new Application();
		pExcel.Visible = p.m_bOleVisible;
		Program.avanzamento(p, "Compilazione di " + p.m_sOutFile);
		Workbook pBook = pExcel.Workbooks.Open(p.m_sOutFile);
		foreach (Worksheet pSheet in pBook.Worksheets)
			compila_foglio(p, pSheet);
		pBook.Save();
		pBook.Close();
		if (p.m_bOleQuits)
			pExcel.Quit();
	}

	public static void analizza_foglio(Params p, Worksheet pSheet)
	{
		Range pUsed = pSheet.UsedRange;
		// The bounds come from UsedRange, so the loop starts at the first used cell rather than at
		// A1.
		for (int r = pUsed.Row; r < pUsed.Row + pUsed.Rows.Count; r++)
			for (int c = pUsed.Column; c < pUsed.Column + pUsed.Columns.Count; c++)
				Program.push_tags(p, Convert.ToString(pSheet.Cells[r, c].Value2));
	}

	public static void compila_foglio(Params p, Worksheet pSheet)
	{
		Range pUsed = pSheet.UsedRange;
		// The last row is kept in a variable because the inserted rows push the used area down.
		// UsedRange is not read again while the loop runs.
		int iUltima = pUsed.Row + pUsed.Rows.Count - 1;
		for (int r = pUsed.Row; r <= iUltima; r++)
		{
			for (int c = pUsed.Column; c < pUsed.Column + pUsed.Columns.Count; c++)
			{
				string s = Convert.ToString(pSheet.Cells[r, c].Value2).Trim();
				if (Program.is_tag_riga(s))
				{
					//un #rcl:nome# completo: una riga per voce, aggiunte sotto
					List<RigaDati> pRighe = Program.righe_tag(p, s);
					for (int k = 0; k < pRighe.Count; k++)
					{
						if (k > 0)
						{
							// From the second item on, a blank row is inserted at r+1 and the old
							// contents move down. A tag in row 4 with 3 items fills rows 4 to 6,
							// and what was in row 5 ends up in row 7.
							pSheet.Rows[++r].Insert();
							iUltima++;
						}
						scrivi_riga(pSheet, r, c, pRighe[k]);
					}
				}
				else if (s == "#dscr_data#" && p.m_pDscr.m_b_used)
					Program.righe_dscr(p.m_pDscr, (i, pTesti, bBold, uiColore) => scrivi_riga(pSheet, r + i - 1, c, pTesti));
				else if (s == "#tcon_data#" && p.m_pTcon.m_b_used)
					Program.righe_tcon(p.m_pTcon, (i, pTesti, bBold, uiColore) => scrivi_riga(pSheet, r + i - 1, c, pTesti));
				else
				{
					string sTesto = Program.sostituisci(p, s);
					// A cell is only written back when a tag actually changed its text. This keeps
					// numeric cells from being rewritten as strings.
					if (sTesto != s)
						pSheet.Cells[r, c].Value2 = sTesto;
				}
			}
		}
	}

	static void scrivi_riga(Worksheet pSheet, int r, int c, RigaDati pRiga)
	{
		pSheet.Cells[r, c].Value2 = pRiga.m_sTitolo;
		if (pRiga.m_dValori != null)
		{
			for (int i = 0; i < pRiga.m_dValori.Length; i++)
			{
				// Each value is divided by m_dDiv and given get_object_datas's format, so 10.25
				// with a divisor of 100 shows as 0.1025 under "#,##0.00%".
				pSheet.Cells[r, c + i + 1].Value2 = pRiga.m_dValori[i] / pRiga.m_dDiv;
				pSheet.Cells[r, c + i + 1].NumberFormat = pRiga.m_sNumberFormat;
			}
		}
	}

	static void scrivi_riga(Worksheet pSheet, int r, int c, string[] pTesti)
	{
		for (int i = 0; i < pTesti.Length; i++)
			pSheet.Cells[r, c + i].Value2 = pTesti[i];
	}
}
