/*
 * Collects Dato records keyed by number, either from full tab-separated data lines or as bare
 * references to a number. Push needs m_iPeriodi set beforehand, since it decides the expected
 * field count and the size of each value array. Duplicate numbers are ignored, and write_2_file
 * sorts the list before appending one line per number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Dati
{
	private List<Dato> m_pList;
	public int m_iPeriodi;

	public Dati()
	{
		m_pList = new List<Dato>();
	}
	public void Sort()
	{
		if (m_pList.Count > 1)
		{
			// Ordered by m_iNumero so write_2_file emits numbers in ascending order.
			m_pList.Sort((Dato v1, Dato v2) => v1.m_iNumero.CompareTo(v2.m_iNumero));
		}
	}
	public Dato find_by_num(string s)
	{
		if (!s.StartsWith("dato"))
		{
			return null;
		}
		// Only a lowercase "dato" prefix is recognised; "dato12" looks up 12.
		return find_by_num(Base.Atoi(s.Substring(4)));
	}
	public Dato find_by_num(int iNum)
	{
		for (int i = 0; i < m_pList.Count; i++)
		{
			if (m_pList[i].m_iNumero == iNum)
			{
				return m_pList[i];
			}
		}
		return null;
	}
	/// <summary>
	/// Accepts forms such as "#dato7#", "dato7" or "7"; a new entry made here carries only its
	/// number, with no title or values.
	/// </summary>
	public bool push_reference(string sdato)
	{
		if (sdato.StartsWith("#"))
		{
			sdato = sdato.Substring(1);
		}
		if (sdato.StartsWith("dato"))
		{
			sdato = sdato.Substring(4);
		}
		if (sdato.EndsWith("#"))
		{
			sdato = sdato.Substring(0, sdato.Length - 1);
		}
		if (find_by_num(Base.Atoi(sdato)) == null)
		{
			m_pList.Add(new Dato(Base.Atoi(sdato)));
		}
		return true;
	}
	/// <summary>
	/// Lines are appended, so existing file content is kept; returns false on the first write
	/// error.
	/// </summary>
	public bool write_2_file(string sFile)
	{
		Sort();
		try
		{
			for (int i = 0; i < m_pList.Count; i++)
			{
				System.IO.File.AppendAllText(sFile, "Dato" + m_pList[i].m_iNumero.ToString() + "=1" + System.Environment.NewLine);
			}
		}
		catch
		{
			return false;
		}
		return true;
	}

	public bool Push(string sNum, string sValues)
	{
		int iNum = Base.Atoi(sNum);
		if (iNum < 1)
		{
			return false;
		}
		Dato dato = find_by_num(iNum);
		if (dato == null)
		{
			string[] flds = sValues.Split("\t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			// A line needs a title, a category flag, a decimal count and one value per period:
			// with 4 periods, exactly 7 fields.
			if (flds.Count() != m_iPeriodi + 3)
			{
				return false;
			}

			dato = new Dato();
			dato.m_iNumero = iNum;
			dato.m_sTitolo = flds[0].Trim();

			if (Base.Atoi(flds[1]) == 1)
			{
				dato.m_cCategoria = Dato.categoria.numero;
			}
			else
			{
				dato.m_cCategoria = Dato.categoria.percentuale;
			}

			dato.m_iDecimali = Base.Atoi(flds[2]);
			if (dato.m_iDecimali < 0)
			{
				dato.m_iDecimali = 0;
			}
			dato.m_dValori = new double[m_iPeriodi];
			dato.m_bValid = new bool[m_iPeriodi];
			for (int i = 0; i < m_iPeriodi; i++)
			{
				string s = flds[i + 3];
				// "_" marks a period with no value: it stays 0 and is flagged invalid.
				if (s == "_")
				{
					dato.m_bValid[i] = false;
					dato.m_dValori[i] = 0;
				}
				else
				{
					dato.m_bValid[i] = true;
					dato.m_dValori[i] = Base.Atodf(s);
				}
			}
			m_pList.Add(dato);
		}
		return true;
	}
}
