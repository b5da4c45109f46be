/*
 * Holds name/value pairs taken from tab-separated "name:value" fields and looks them up by name.
 * Push appends pairs in input order and value_by_name scans them in that order, so a repeated name
 * keeps the value it was first given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Anagrafici
{
	List<string> m_pNomi;
	List<string> m_pValori;
	public int m_iPeriodi;

	public Anagrafici()
	{
		m_pNomi = new List<string>();
		m_pValori = new List<string>();
	}
	/// <summary>
	/// The query is lowercased and an "ang:" prefix is removed, so "ANG:Nome" matches a stored
	/// "nome"; returns null when nothing matches.
	/// </summary>
	public string value_by_name(string name)
	{
		name = name.ToLower();
		if (name.StartsWith("ang:"))
		{
			name = name.Substring(4);
		}
		for (int i = 0; i < m_pNomi.Count; i++)
		{
			if (m_pNomi[i] == name)
			{
				return m_pValori[i];
			}
		}
		return null;
	}
	public bool Push(string sValues)
	{
		string[] flds = sValues.Split("\t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < flds.Count(); i++)
		{
			string s = flds[i];
			int istart;
			// An index of at least 1 is required, so a field with no colon or one starting with
			// ':' is skipped.
			if ((istart = s.IndexOf(':')) >= 1)
			{
				string sName = s.Substring(0, istart).Trim().ToLower();
				if (sName != "")
				{
					m_pNomi.Add(sName);
					m_pValori.Add(s.Substring(istart+1).TrimEnd());
				}
			}
		}
		return true;
	}
}
