/*
 * Keeps numbered indicator records, each with a title, a category, a decimal count, an optional
 * comparison value and one value plus threshold flag per period. Params sends "indiceN=..."
 * parameter lines to Push and template tags to push_reference. Records are found by number with a
 * linear scan. write_2_file sorts them and appends one "indiceN=1" line each. m_iPeriodi must be
 * set before Push is called, because it fixes how many fields a line must have.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Indice
{
	public int m_iNumero;
	public string m_sTitolo;
	public enum categoria { percentuale, numero };
	public categoria m_cCategoria = categoria.numero;
	
	public int m_iDecimali;
	public bool m_bValoreConfronto;
	public double m_dValoreConfronto;
	public double[] m_dValori;
	public bool[] m_bStatoSoglia;

	/// <summary>
	/// Only a positive number is stored, so for zero or the default -1 the number stays 0.
	/// </summary>
	public Indice(int iNumero = -1)
	{
		if (iNumero > 0)
			m_iNumero = iNumero;
	}
}

public class Indici
{
	List<Indice> m_pList;
	public int m_iPeriodi;

	public Indici()
	{
		m_pList = new List<Indice>();
	}

	public void Sort()
	{
		if (m_pList.Count > 1)
			m_pList.Sort((v1, v2) => v1.m_iNumero.CompareTo(v2.m_iNumero));
	}

	public Indice find_by_num(string s)
	{
		if (!s.StartsWith("indice"))
			return null;
		return find_by_num(Base.Atoi(s.Substring(6)));
	}

	public Indice find_by_num(int iNum)
	{
		for (int i = 0; i < m_pList.Count; i++)
			if (m_pList[i].m_iNumero == iNum)
				return m_pList[i];

		return null;
	}

	/// <summary>
	/// Prefix and suffix are peeled in order, so "#indice12#" becomes "12". A number already
	/// present is left alone, and a new record gets only its number. The result is true in every
	/// case.
	/// </summary>
	public bool push_reference(string sindice)
	{
		if (sindice.StartsWith("#"))
			sindice = sindice.Substring(1);
		if (sindice.StartsWith("indice"))
			sindice = sindice.Substring(6);
		if (sindice.EndsWith("#"))
			sindice = sindice.Substring(0, sindice.Length - 1);

		if (find_by_num(Base.Atoi(sindice)) == null)
			m_pList.Add(new Indice(Base.Atoi(sindice)));

		return true;
	}

	/// <summary>
	/// Lines are appended to any existing content. If a write throws, the method returns false and
	/// the lines already written stay in the file.
	/// </summary>
	public bool write_2_file(string sFile)
	{
		Sort();

		try
		{
			for (int i = 0; i < m_pList.Count; i++)
				System.IO.File.AppendAllText(
					sFile,
					"indice" + m_pList[i].m_iNumero.ToString() + "=1" + Environment.NewLine
				);
		}
		catch { return false; }

		return true;
	}

	/// <summary>
	/// A number already present keeps its record and still returns true, without the values being
	/// read.
	/// </summary>
	public bool Push(string sNum, string sValues)
	{
		int iNum = Base.Atoi(sNum);
		if (iNum < 1)
			return false;

		Indice ptr = find_by_num(iNum);
		if (ptr == null) //aggiungilo
		{
			// Empty fields are dropped before counting. With m_iPeriodi = 2 the line needs exactly
			// 6 fields: title, category, decimals, comparison value, then two period values.
			string[] ss = sValues.Split("\t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			if (ss.Count() != m_iPeriodi + 4)
				return false;

			ptr = new Indice();
			ptr.m_iNumero = iNum;
			ptr.m_sTitolo = ss[0].Trim();

			// Only a category code of 1 means a plain number; every other value is treated as a
			// percentage.
			if (Base.Atoi(ss[1]) == 1) ptr.m_cCategoria = Indice.categoria.numero;
			else ptr.m_cCategoria = Indice.categoria.percentuale;

			ptr.m_iDecimali = Base.Atoi(ss[2]);
			if (ptr.m_iDecimali < 0)
				ptr.m_iDecimali = 0;

			// "_" means there is no comparison value, so m_bValoreConfronto keeps its default of
			// false.
			if (ss[3].Trim() != "_")
			{
				ptr.m_bValoreConfronto = true;
				ptr.m_dValoreConfronto = Base.Atodf(ss[3]);
			}

			ptr.m_dValori = new double[m_iPeriodi];
			ptr.m_bStatoSoglia = new bool[m_iPeriodi];
			for (int i = 0; i < m_iPeriodi; i++)
			{
				string s = ss[i + 4];
				// A leading "B" clears the threshold flag and is removed before parsing, so "B3.5"
				// gives false and 3.5.
				if (s.StartsWith("B"))
				{
					ptr.m_bStatoSoglia[i] = false;
					s = s.Substring(1);
				}
				else
					ptr.m_bStatoSoglia[i] = true;
				ptr.m_dValori[i] = Base.Atodf(s);
			}

			m_pList.Add(ptr);
		}

		return true;
	}
}
