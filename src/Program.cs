using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// One line of a row tag, as get_object_datas gives it; m_dValori is null for a title item.
/// </summary>
public class RigaDati
{
	public string m_sTitolo;
	public string m_sNumberFormat;
	public double m_dDiv;
	public int m_iDecimali;
	public string m_sPerc;
	public double[] m_dValori;
}

/// <summary>
/// Start: reads the parameters file (args[0]) and runs its operation on the model; what the
/// Word and Excel operations share.
/// </summary>
public class Program
{
	[STAThread]
	public static int Main(string[] args)
	{
		Params p = new Params();
		try
		{
			if (!p.load_from_ini(args[0]))
				return 1;

			if (p.m_sOperation == "analizza_docx")
				Docx.analizza(p);
			else if (p.m_sOperation == "analizza_xlsx")
				Xlsx.analizza(p);
			else if (p.m_sOperation == "compila_docx")
				Docx.compila(p);
			else if (p.m_sOperation == "compila_xlsx")
				Xlsx.compila(p);
			else
				errore("Operazione sconosciuta: " + p.m_sOperation);
		}
		catch (Exception e)
		{
			errore(e.Message);
		}

		if (Base.m_sErrorText != "" && Base.m_sErrorFile != null)
			File.WriteAllText(Base.m_sErrorFile, Base.m_sErrorText);
		return Base.m_sErrorText == "" ? 0 : 1;
	}

	public static void errore(string s)
	{
		Base.m_sErrorText += s + Environment.NewLine;
	}

	public static void avanzamento(Params p, string s)
	{
		if (p.m_hProgressWnd != 0)
			Base.send_msg_to_nota(p.m_hProgressWnd, 0x004A /* WM_COPYDATA */, p.m_hProgressCmd, 0, s);
	}

	//i tag di un testo: da un '#' al successivo, entrambi compresi
	public static List<string> tags(string s)
	{
		List<string> pTags = new List<string>();
		int i = s.IndexOf('#'), j;
		while (i >= 0 && (j = s.IndexOf('#', i + 1)) > 0)
		{
			pTags.Add(s.Substring(i, j - i + 1));
			i = s.IndexOf('#', j + 1);
		}
		return pTags;
	}

	public static void push_tags(Params p, string s)
	{
		foreach (string sTag in tags(s))
			p.push_object_generic(sTag);
	}

	//un tag #dato, #indice o #rcl che e' tutto il testo di una cella
	public static bool is_tag_riga(string s)
	{
		return (s.StartsWith("#dato") || s.StartsWith("#indice") || s.StartsWith("#rcl")) && s.IndexOf('#', 1) == s.Length - 1;
	}

	//le righe di un tag di riga: una, o una per voce di un #rcl:nome# completo; nessuna, ed e' un errore, se non ha dati
	public static List<RigaDati> righe_tag(Params p, string sTag)
	{
		List<RigaDati> pRighe = new List<RigaDati>();
		string sRcl = p.is_riclassificato_completo(sTag);
		if (sRcl == null)
			aggiungi_riga(p, sTag, false, pRighe);
		else
		{
			int iPos = 0;
			VoceRiclass pVoce;
			while ((pVoce = p.m_pRiclass.find_next_voce(sRcl, ref iPos)) != null)
				aggiungi_riga(p, "#rcl:" + sRcl + ":" + pVoce.m_id_voce + "#", pVoce.m_b_titolo, pRighe);
		}
		if (pRighe.Count == 0)
			errore("Riferimento senza dati: " + sTag);
		return pRighe;
	}

	static void aggiungi_riga(Params p, string sTag, bool bSoloTitolo, List<RigaDati> pRighe)
	{
		RigaDati r = new RigaDati();
		if (p.get_object_datas(sTag, ref r.m_sTitolo, ref r.m_sNumberFormat, ref r.m_dDiv, ref r.m_iDecimali, ref r.m_sPerc, ref r.m_dValori))
		{
			if (bSoloTitolo)
				r.m_dValori = null;
			pRighe.Add(r);
		}
	}

	//il testo al posto di un tag nel testo: #ang:nome# il suo valore, gli altri da ParseReference; null se non c'e' nulla da mettere
	public static string testo_tag(Params p, string sTag)
	{
		if (sTag.StartsWith("#ang:"))
			return p.m_Anagraf.value_by_name(sTag.Trim('#'));
		string s = p.ParseReference(sTag);
		return s == sTag ? null : s;
	}

	public static string sostituisci(Params p, string s)
	{
		foreach (string sTag in tags(s))
		{
			string sTesto = testo_tag(p, sTag);
			if (sTesto != null)
				s = s.Replace(sTag, sTesto);
		}
		return s;
	}

	//le righe delle tabelle #dscr_data# e #tcon_data#: pRiga(riga da 1, testi, grassetto, colore di fondo o 0)
	public static void righe_dscr(Dscr d, Action<int, string[], bool, uint> pRiga)
	{
		int r = 1;
		pRiga(r++, new string[] { d.m_s_titolo_dscr }, false, 0);
		foreach (Dscr.Periodo pPer in d.m_pPeriodi)
		{
			pRiga(r++, new string[] { pPer.m_s_titolo_periodo }, false, 0);
			pRiga(r++, pPer.m_header ?? new string[0], false, 0);
			foreach (Dscr.Linea l in pPer.m_pLines)
				pRiga(r++, l.m_text, l.m_b_bold, l.m_b_green ? Base.RGB(0, 255, 0) : l.m_b_yellow ? Base.RGB(255, 255, 0) : 0);
		}
	}

	public static void righe_tcon(Tcon t, Action<int, string[], bool, uint> pRiga)
	{
		int r = 1;
		foreach (Tcon.Linea l in t.m_pLines)
		{
			if (l.m_c_tipo == Tcon.Linea.tipo.separatore)
				pRiga(r++, new string[] { l.m_s_testo }, false, 0);
			else
				pRiga(r++, l.m_text, l.m_c_tipo == Tcon.Linea.tipo.titolo || l.m_c_tipo == Tcon.Linea.tipo.totale, 0);
		}
	}

	//il file di uscita dell'analisi: i riferimenti del modello
	public static void scrivi_analisi(Params p)
	{
		avanzamento(p, "Scrittura di " + p.m_sOutFile);
		Base.DeleteFile(p.m_sOutFile);
		p.m_pDati.write_2_file(p.m_sOutFile);
		p.m_pIndici.write_2_file(p.m_sOutFile);
		p.m_pRiclass.write_2_file(p.m_sOutFile);
		if (p.m_pDscr.m_b_used)
			File.AppendAllText(p.m_sOutFile, "dscr_data=1" + Environment.NewLine);
		if (p.m_pTcon.m_b_used)
			File.AppendAllText(p.m_sOutFile, "tcon_data=1" + Environment.NewLine);
	}
}
