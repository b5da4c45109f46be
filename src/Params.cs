/*
 * Reads a key=value parameter file and sends each key to the collection that owns it: data,
 * indicators, reclassification entries, personal details and the two table sources. It then
 * resolves "#...#" template tags against those collections. load_from_ini must run first. Its
 * "elenco_periodi" line copies the period count into the collections, so indicator and
 * reclassification lines read before it are checked against zero periods. The other methods only
 * read what loading built, except the push_* calls, which add placeholder entries for tags found
 * in a model.
 */
using System;
using System.Linq;

public class Params
{
	public string m_sIniFile;
	public string m_sOperation;
	public string m_sModelFile;
	public bool m_bCopyFromModel;
	public string m_sOutFile;
	public string[] m_sPeriodiI;
	public string[] m_sPeriodiF;
	public Dscr m_pDscr;
	public Tcon m_pTcon;
	public Dati m_pDati;
	public Indici m_pIndici;
	public VociRiclass m_pRiclass;
	public Anagrafici m_Anagraf;

	//analisi
	public int m_hProgressWnd;
	public int m_hProgressCmd;

	public bool m_bOleVisible;
	public bool m_bOleQuits;

	public Params()
	{
		m_sPeriodiI = null;
		m_sPeriodiF = null;
		m_pDscr = new Dscr();
		m_pTcon = new Tcon();
		m_pDati = new Dati();
		m_pIndici = new Indici();
		m_pRiclass = new VociRiclass();
		m_Anagraf = new Anagrafici();
		m_hProgressWnd = 0;
		m_hProgressCmd = 0;
		m_bCopyFromModel = true;
		m_bOleVisible = true;
		m_bOleQuits = true;
	}

	/// <summary>
	/// Counts the end dates, which has the same length as the start array.
	/// </summary>
	public int numero_periodi
	{
		get
		{
			if (m_sPeriodiF != null) return m_sPeriodiF.Count();
			return 0;
		}
	}

	/// <summary>
	/// The file is re-read from the system default code page and rewritten as a ".tmp" file that is
	/// parsed instead; that temporary copy is deleted once it has been read.
	/// </summary>
	public bool load_from_ini(string sIni)
	{
		//trasferisci in UTF8.....
		byte[] bb = System.IO.File.ReadAllBytes(sIni);
		string s = System.Text.Encoding.Default.GetString(bb);
		sIni += ".tmp";
		System.IO.File.WriteAllText(sIni, s);

		System.IO.StreamReader tx = Base.OpenFile4Read(sIni);
		if (tx == null)
		{
			System.Windows.Forms.MessageBox.Show("file di parametri non accessibile", "makebilxdoc",
				System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			return false;
		}

		while ((s = tx.ReadLine()) != null)
		{
			s = s.Trim();
			// Comment lines and section headers are skipped, so every key counts for the whole
			// file whatever section it sits in.
			if (s.Length == 0 || s[0] == '#' || s[0] == ';' || s[0] == '[')
				continue;

			int p = s.IndexOf('=');
			// A line with no '=' or with an empty key is skipped.
			if (p < 1)
				continue;

			// Keys are compared in lower case. Values keep their case, except the operation name.
			string ss1 = s.Substring(0, p).Trim().ToLower();
			string ss2 = s.Substring(p + 1).Trim();

			if (ss1 == "progresshwnd")
			{
				// The value must be two tab-separated numbers: command first, then window. If
				// either is not positive, both are reset to 0.
				string[] ss = ss2.Split("\t".ToCharArray());
				if (ss.Count() == 2)
				{
					m_hProgressCmd = Base.Atoi(ss[0]);
					m_hProgressWnd = Base.Atoi(ss[1]);
					if (m_hProgressWnd <= 0 || m_hProgressCmd <= 0)
						m_hProgressWnd = m_hProgressCmd = 0;
				}
			}
			else if (ss1 == "operation")
				m_sOperation = ss2.ToLower();
			else if (ss1 == "olevisibile")
				m_bOleVisible = (Base.Atoi(ss2) != 0);
			else if (ss1 == "olequits")
				m_bOleQuits = (Base.Atoi(ss2) != 0);

			else if (ss1 == "modelfile" || ss1 == "skipcopymodelfile")
			{
				m_sModelFile = ss2;
				// Both keys set the model file; only the "skip" form also turns off copying from
				// the model.
				if (ss1 == "skipcopymodelfile")
					m_bCopyFromModel = false;
			}
			else if (ss1 == "errfile")
				Base.m_sErrorFile = ss2;
			else if (ss1 == "outfile")
				m_sOutFile = ss2;
			else if (ss1 == "elenco_periodi")
			{
				string[] p_per = ss2.Split("\t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				m_sPeriodiI = new string[p_per.Count()];
				m_sPeriodiF = new string[p_per.Count()];
				int k;
				for (k = 0; k < p_per.Count(); k++)
				{
					// The separator is split into single characters, so any space or hyphen breaks
					// the text. Only a period that yields exactly two parts keeps its start and
					// end; any other gets two empty strings.
					string[] pks = p_per[k].Split(" - ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
					if (pks.Count() == 2) { m_sPeriodiI[k] = pks[0]; m_sPeriodiF[k] = pks[1]; }
					else { m_sPeriodiI[k] = m_sPeriodiF[k] = ""; }
				}
				m_pDati.m_iPeriodi = m_pIndici.m_iPeriodi = m_pRiclass.m_iPeriodi = m_pDscr.m_iPeriodi = numero_periodi;
			}
			else if (ss1 == "dati_anagrafici" || ss1 == "dati_firma")
				m_Anagraf.Push(ss2);

			else if (ss1.StartsWith("dato"))
				m_pDati.Push(ss1.Substring(4).Trim(), ss2);
			else if (ss1.StartsWith("indice"))
				m_pIndici.Push(ss1.Substring(6).Trim(), ss2);
			else if (ss1.StartsWith("rcl"))
				m_pRiclass.Push(ss1.Substring(3).Trim(), ss2);

			else if (ss1 == "tcon_data")
			{
				m_pTcon.m_s_data_file = ss2;
				// The table file is read as soon as this key appears, not after the whole
				// parameter file is read.
				m_pTcon.load();
			}

			else if (ss1.StartsWith("dscr_"))
			{
				ss1 = ss1.Substring(5);
				if (ss1 == "app")
					m_pDscr.m_i_class = Base.Atoi(ss2);
				else if (ss1 == "data")
				{
					m_pDscr.m_s_data_file = ss2;
					m_pDscr.load();
				}
			}

		}

		tx.Close();
		tx.Dispose();

		Base.DeleteFile(sIni);

		// The model file, output file and operation are required. Periods are required too, unless
		// the operation is "analizza_docx" or "analizza_xlsx".
		if (m_sModelFile == "" || m_sOutFile == "" || m_sOperation == "" ||
			(numero_periodi == 0 && m_sOperation != "analizza_docx" && m_sOperation != "analizza_xlsx"))
		{
			System.Windows.Forms.MessageBox.Show("Parametri insufficienti in: " + sIni, "BilX",
				System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			return false;
		}

		// Sorting puts entries with the same identifier next to each other in ascending index,
		// which is the order in which repeated find_next_voce calls return them.
		m_pRiclass.Sort();

		return true;
	}


	//dai tag #...# nelle opzioni, restituisci il titolo corrispondente
	private string titolo_oggetto(string s_oggetto)
	{
		// Only "indice" tags can be resolved; anything else, or an unknown number, gives null.
		string s_ret = null;

		if (s_oggetto.StartsWith("indice"))
		{
			Indice pInd = m_pIndici.find_by_num(Base.Atoi(s_oggetto.Substring(6)));
			if (pInd != null) s_ret = pInd.m_sTitolo;
		}

		return s_ret;
	}

	//sostituisci i tag #...# nelle opzioni, con il titolo corrispondente
	public string ParseReference(string s_string)
	{
		string s_ret = "";
		bool b_ref = false;
		string s_mem = "";
		int i;

		// Each '#' toggles between copying text and gathering a tag name. With "Valore #indice3#
		// ok" and indicator 3 titled "ROE", the result is "Valore ROE ok".
		for (i = 0; i < s_string.Length; i++)
		{
			if (s_string[i] == '#')
			{
				if (b_ref)
				{
					string ss = titolo_oggetto(s_mem);
					// A tag that cannot be resolved is put back with its hashes, so "#x#" stays as
					// written.
					if (ss == null) ss = "#" + s_mem + "#";
					s_ret += ss;
					s_mem = "";
				}
				b_ref = !b_ref;
				continue;
			}
			if (b_ref)
				s_mem += s_string[i].ToString();
			else
				s_ret += s_string[i].ToString();
		}
		// An unclosed tag is copied back with its opening '#'.
		if (b_ref)
			s_ret += "#" + s_mem;

		return s_ret;
	}


	public string is_riclassificato_completo( string s )
	{
		s = s.Trim().ToLower();
		if (!s.StartsWith("#rcl") || !s.EndsWith("#"))
			return null;

		// For "#RCL:Ricavi#" this leaves "ricavi". A name that still contains ':' had an index and
		// is rejected. The name is returned only if some entry has exactly this identifier.
		s = s.Substring(4, s.Length - 5).Trim().ToLower();
		if (s.Length > 0 && s[0] == ':') s = s.Substring(1);
		if (s.IndexOf(":")>0)
			return null;

		if (m_pRiclass.find_next_voce(s) != null)
			return s;

		return null;
	}

	public bool push_object_generic(string s)
	{
		if (s == "#dscr_data#")
			m_pDscr.m_b_used = true;
		else if (s == "#tcon_data#")
			m_pTcon.m_b_used = true;
		else if (s.StartsWith("#dato") && s.EndsWith("#"))
		{
			// Strips any "@title" so only "#datoN" is passed on.
			int i = s.IndexOf('@');
			if (i > 0) s = s.Substring(0, i);
			m_pDati.push_reference(s);
		}
		else if (s.StartsWith("#indice") && s.EndsWith("#"))
		{
			// The closing '#' is removed before any "@" title is cut off, so "#indice4#" is passed
			// on as "#indice4".
			s = s.Substring(0, s.Length - 1);
			int i = s.IndexOf('@');
			if (i > 0) s = s.Substring(0, i);
			m_pIndici.push_reference(s);
		}
		else if (s.StartsWith("#rcl") && s.EndsWith("#"))
		{
			// Both hashes are removed, so the reclassification parser sees the "rcl" prefix it
			// expects.
			s = s.Substring(0, s.Length - 1).Substring(1);	// '#rcl:nome:2' - divento> 'rcl:nome:2'
			int i = s.IndexOf('@');
			if (i > 0) s = s.Substring(0, i);
			m_pRiclass.push_reference(s);
		}

		// Returns false whatever was registered.
		return false;
	}

	//da dato,indice,rcl ...ricava le informazioni generiche, restituisce anche titolo e formato
	public bool get_object_datas(string s, ref string s_titolo_riga, ref string sNumberFormat, ref double dDiv, ref int indec, ref string s_perc, ref double[] d_valori)
	{
		bool bFound = false;
		// Defaults are no decimals in the format, divisor 1, indec 2 and no percent sign. A record
		// with decimals > 0 replaces both the format and indec, so 2 decimals gives "#,##0.00".
		sNumberFormat = "#,##0";//esempio "#,##0.00"
		dDiv = 1.0;
		d_valori = null;
		indec = 2;
		s_perc = "";

		if (s.StartsWith("#dato") && s.EndsWith("#"))
		{
			//#dato1#@titolo o #dato1#
			s = s.Substring(0, s.Length - 1);
			int i = s.IndexOf('@');
			if (i > 0)
			{
				// A title after '@' wins. Otherwise s_titolo_riga is filled only when the caller
				// passed null, because the method never clears it.
				s_titolo_riga = s.Substring(i + 1);
				s = s.Substring(0, i);
			}
			Dato pDato = m_pDati.find_by_num(Base.Atoi(s.Substring(5)));
			if (pDato != null)
			{
				if (pDato.m_iDecimali > 0)
				{
					sNumberFormat += ".";
					for (i = 0; i < pDato.m_iDecimali; i++) 
						sNumberFormat += "0";
					indec = pDato.m_iDecimali;
				}
				if (s_titolo_riga == null)
					s_titolo_riga = pDato.m_sTitolo;
				d_valori = pDato.m_dValori;
				bFound = true;
			}
		}
		else if (s.StartsWith("#indice") && s.EndsWith("#"))
		{
			//#indice1#@titolo o #indice1#
			s = s.Substring(0, s.Length - 1);
			int i = s.IndexOf('@');
			if (i > 0) 
			{
				s_titolo_riga = s.Substring(i + 1);
				s = s.Substring(0, i);
			}
			Indice pIndice = m_pIndici.find_by_num(Base.Atoi(s.Substring(7)));
			if (pIndice != null)
			{
				if (pIndice.m_iDecimali > 0)
				{
					sNumberFormat += ".";
					for (i = 0; i < pIndice.m_iDecimali; i++)
						sNumberFormat += "0";
					indec = pIndice.m_iDecimali;
				}
				if (pIndice.m_cCategoria == Indice.categoria.percentuale)
				{
					// For a percentage, "%" is added to the format and the divisor becomes 100, so
					// "#,##0.0" becomes "#,##0.0%".
					sNumberFormat += "%";
					dDiv = 100;
					s_perc = "%";
				}
				if (s_titolo_riga == null)
					s_titolo_riga = pIndice.m_sTitolo;
				d_valori = pIndice.m_dValori;
				bFound = true;
			}
		}
		else if (s.StartsWith("#rcl") && s.EndsWith("#"))
		{
			//#rcl:ricavi-delle-vendite:4#@titolo o #rcl:ricavi-delle-vendite:4#
			s = s.Substring(0, s.Length - 1).Substring(1);
			int i = s.IndexOf('@');
			if (i > 0)
			{
				s_titolo_riga = s.Substring(i + 1);
				s = s.Substring(0, i);
			}

			// Reclassification entries change only the title and the values. The format stays
			// "#,##0" and indec stays 2.
			VoceRiclass pRcl = m_pRiclass.find_by_num(s);
			if (pRcl != null)
			{
				//titolo
				if (s_titolo_riga == null)
					s_titolo_riga = pRcl.m_sTitolo;
				d_valori = pRcl.m_dValori;
				bFound = true;
			}

		}
		return bFound;
	}
}
