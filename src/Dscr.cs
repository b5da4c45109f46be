/*
 * Reads a ';'-delimited description file into a list of periods, each with a title, size, optional
 * header and styled text lines. load runs its work once per instance; it converts the file from
 * the default ANSI encoding into a temporary file, parses that line by line and deletes it. Lines
 * that follow a "descperiodo" line attach to that period, which is stored when the next one starts
 * or the file ends. Rows and columns are summed into m_i_rows and m_i_cols as it goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

public class Dscr
{
	public int m_i_class;
	public int m_iPeriodi;
	public string m_s_titolo_dscr;
	public string m_s_data_file;
	public List<Periodo> m_pPeriodi;
	private bool m_b_loaded;

	public int m_i_cols;
	public int m_i_rows;
	public bool m_b_used;
	public int m_i_period_text = -1;

	public Dscr()
	{
		m_i_class = 0;
		m_b_loaded = false;
		m_pPeriodi = new List<Periodo>();
	}

	public bool load()
	{
		if (m_b_loaded)
		{
			return true;
		}
		if( m_s_data_file==null || m_s_data_file == "" )
		{
			return false;
		}
		// The flag is set before reading, so a later call returns true without retrying even if
		// this load fails part way.
		m_b_loaded = true;
		m_b_used = true;
		// v. 5.0.21.1 Inserita questa gestione per eliminare da file i caratteri validi per DOS che danno problemi in Windos;
		//              (prima questo succedeva trasformando il file tutto in utf8 e facendo delle modifiche)
		byte[] bytes = File.ReadAllBytes(m_s_data_file);
		string ansiText = System.Text.Encoding.Default.GetString(bytes);
		// The text decoded as ANSI is rewritten as UTF-8, which is what the StreamReader below
		// reads by default.
		string s_tmp = m_s_data_file + ".tmp";
		File.WriteAllText(s_tmp, ansiText);

		StreamReader pInput;
		if ((pInput = Base.OpenFile4Read(s_tmp)) == null)
		{
			System.IO.File.Delete(s_tmp);
			return false;
		}
		string s;
		Periodo pPeriodo = null;

		int iPos = 0;

		while ((s = pInput.ReadLine()) != null)
		{
			// *.dscr i campi sono delimitati dal segno ';'
			string[] flds = s.Split(";".ToCharArray());
			if (flds.Count() >= 2)
			{
				s = flds[0].ToLower();
				if (s == "titolodscr")
				{
					m_s_titolo_dscr = flds[1];
					m_i_rows++;
				}
				else if (s.StartsWith("descperiodo"))              // Per l'ultimo periodo letto e non inserito
				{
					if (pPeriodo != null)
					{
						m_pPeriodi.Add(pPeriodo);
					}
					pPeriodo = null;

					// Only a line with exactly four fields builds a period; the "righe"/"colonne"
					// prefixes are matched case-sensitively and any other field becomes the title.
					if (flds.Count() == 4)
					{
						int j;

						int iRighe = 0;
						int iColonne = 0;
						string sTestoSopra = "";

						for (j = 1; j < flds.Count(); j++)
						{
							s = flds[j].ToLower();
							if (flds[j].StartsWith("righe"))
							{
								iRighe = Base.Atoi(s.Substring(5));
							}
							else if (flds[j].StartsWith("colonne"))
							{
								iColonne = Base.Atoi(s.Substring(7));
							}
							else
							{
								sTestoSopra = flds[j];
							}
						}
						if (sTestoSopra != "" &&
							 iRighe != 0 &&
							 iColonne != 0)
						{
							pPeriodo = new Periodo();
							pPeriodo.m_iPos = iPos++;
							pPeriodo.m_s_titolo_periodo = sTestoSopra;
							pPeriodo.m_i_cols = iColonne;
							pPeriodo.m_i_rows = iRighe;
							// Each period adds its own rows plus two more to the total; m_i_cols
							// keeps the widest period.
							m_i_rows += pPeriodo.m_i_rows + 2;
							if (m_i_cols < pPeriodo.m_i_cols)
							{
								m_i_cols = pPeriodo.m_i_cols;
							}
						}
					}
				}
				else if (s == "headerperiodo")
				{
					if (pPeriodo != null)
					{
						pPeriodo.m_header = new string[flds.Count() - 1];
						for (int iCol = 1; iCol < flds.Count(); iCol++)
						{
							pPeriodo.m_header[iCol-1] = flds[iCol];
						}
					}
				}
				else if ((s.StartsWith("riga") && pPeriodo != null
							&& flds.Count() == pPeriodo.m_i_cols + 3))
				{
					Linea pLinea = new Linea();
					if (pLinea.init_da_csv(pPeriodo.m_i_cols, s.Substring(4), flds))
					{
						pPeriodo.m_pLines.Add(pLinea);
					}
				}
			}
		}
		if (pPeriodo != null)                        // Per l'ultimo periodo letto e non inserito
		{
			m_pPeriodi.Add(pPeriodo);
		}
		// Two columns are added on top of the widest period.
		m_i_cols += 2;
		pInput.Close();
		System.IO.File.Delete(s_tmp);
		return true;
	}


	public class Linea
	{
		public string m_s_memo;
		public string m_s_testo;
		public int m_c_tipo;
		public bool m_b_bold;
		public bool m_b_green;
		public bool m_b_yellow;
		public string[] m_text;

		public Linea()
		{
		}

		public bool init_da_csv(int i_col_vals, string s0, string[] flds)
		{
			// Any 'b', 'g' or 'y' in the suffix turns on bold, green or yellow; all fields after
			// the first are kept as the line's text.
			m_b_bold = s0.IndexOf("b") >= 0;
			m_b_green = s0.IndexOf("g") >= 0;
			m_b_yellow = s0.IndexOf("y") >= 0;
			m_text = new string[flds.Count() - 1];
			for (int i = 1; i < flds.Count(); i++)
			{
				m_text[i - 1] = flds[i];
			}
			return true;
		}
	}
	
	public class Periodo
	{
		public string m_s_titolo_periodo;
		public int m_i_cols;
		public int m_i_rows;
		public string[] m_header;
		public List<Dscr.Linea> m_pLines;
		public int m_iPos = -1;

		public Periodo()
		{
			m_pLines = new List<Linea>();
		}
	}
}
