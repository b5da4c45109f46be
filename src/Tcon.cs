/*
 * Loads a semicolon-separated table description once into a list of typed rows. The first field
 * picks the row kind: "riga-separatore" takes optional text, while "titolo", "riga0", "riga1" and
 * "riga-totale" take an alignment and then cell texts. Any other key, or a cell row with fewer
 * than four fields, is skipped. The file is re-read in the system default code page through a
 * ".tmp" copy, which is deleted afterwards.
 */
using System.Collections.Generic;
using System.Linq;

public class Tcon
{
	public int m_iRows;
	public int m_iCols;
	public bool m_b_used;
	public string m_s_data_file;
	private bool m_b_loaded;
	public List<Linea> m_pLines;

	public Tcon()
	{
		m_b_loaded = false;
		m_pLines = new List<Linea>();
	}

	public bool load()
	{
		if (m_b_loaded) return true;

		m_iRows = m_iCols = 0;
		if (m_s_data_file == null || m_s_data_file == "")
			return false;

		// The flag is set before the file is opened, so later calls return true at once even if
		// this read fails.
		m_b_loaded = true;
		m_b_used = true;

		//trasferisci in UTF8.....
		byte[] bb = System.IO.File.ReadAllBytes(m_s_data_file);
		string s = System.Text.Encoding.Default.GetString(bb);
		string tempfile = m_s_data_file + ".tmp";
		System.IO.File.WriteAllText(tempfile, s);

		System.IO.StreamReader pFile = Base.OpenFile4Read(tempfile);
		if (pFile == null)
		{
			System.IO.File.Delete(tempfile);
			return false;
		}

		while ((s = pFile.ReadLine()) != null)
		{
			string[] ss = s.Split(";".ToCharArray());
			string s_key = ss[0].ToLower();
			Linea pNew = new Linea();

			if (s_key == "riga-separatore")
			{
				pNew.m_c_tipo = Linea.tipo.separatore;
				pNew.m_s_testo = ss.Count() > 1 ? ss[1] : "";
				m_pLines.Add(pNew);
			}
			else
			{
				if (ss.Count() < 4)
					continue;
				pNew.m_s_align = ss[1];

				if (s_key == "titolo")				pNew.m_c_tipo = Linea.tipo.titolo;
				else if (s_key == "riga0")			pNew.m_c_tipo = Linea.tipo.riga0;
				else if (s_key == "riga1")			pNew.m_c_tipo = Linea.tipo.riga1;
				else if (s_key == "riga-totale")	pNew.m_c_tipo = Linea.tipo.totale;
				else continue;

				// Cells start at field 2, so "riga0;left;A;B" gives 2 cells. m_iCols keeps the
				// widest cell row, and separators never change it.
				int k, j = ss.Count() - 2;
				pNew.m_text = new string[j];

				for (k = 0; k < j; k++)
					pNew.m_text[k] = ss[k + 2];
				if(m_iCols < j)
					m_iCols = j;

				m_pLines.Add(pNew);
			}
		}

		pFile.Close();
		System.IO.File.Delete(tempfile);

		// The row count includes separator rows.
		m_iRows = m_pLines.Count;
		return true;
	}

	public class Linea
	{
		public enum tipo
		{
			riga0, riga1, titolo, totale, separatore
		}
		public string m_s_memo;
		public string m_s_testo;
		public string m_s_align;
		public tipo m_c_tipo;
		public string[] m_text;

	}
}
