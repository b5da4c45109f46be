/*
 * Keeps reclassification entries keyed by identifier plus occurrence index. Push builds full
 * entries from "rcl:ident:n" parameter lines, and push_reference adds bare placeholders for
 * template tags. find_by_num needs both parts and ignores case. find_next_voce matches the
 * identifier exactly and can resume from a position to walk repeated entries. write_2_file sorts
 * the entries and appends one "rcl:..." line each.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class VoceRiclass
{
	public string m_sIdent;
	public int m_id_voce;   //> 0 se ci sono più identici #Rcl:ident:x#
	public bool m_b_titolo;
	public string m_sTitolo;
	public enum categoria { percentuale, numero };
	public double[] m_dValori;
}

public class VociRiclass
{
	List<VoceRiclass> m_pList;
	public int m_iPeriodi;

	public VociRiclass()
	{
		m_pList = new List<VoceRiclass>();
	}

	public void Sort()
	{
		//prima per nome, poi per numero
		if(m_pList.Count > 1)
			m_pList.Sort((v1, v2) =>
				{
					int i = v1.m_sIdent.CompareTo(v2.m_sIdent);
					if (i == 0)
						i = v1.m_id_voce.CompareTo(v2.m_id_voce);
					return i;
				}
			);
	}

	/// <summary>
	/// Needs an ":n" index. "rcl:Ricavi:2" matches identifier "ricavi" with index 2, ignoring case;
	/// a name without ':' always gives null.
	/// </summary>
	public VoceRiclass find_by_num(string sNum)
	{
		if (sNum.StartsWith("rcl"))
			sNum = sNum.Substring(3);
		if (sNum[0] == ':')
			sNum = sNum.Substring(1);
		int i = sNum.IndexOf(':');
		if (i > 0)
		{
			int x = Base.Atoi(sNum.Substring(i + 1));
			sNum = sNum.Substring(0, i).ToLower();
			for (i = 0; i < m_pList.Count; i++)
				if (m_pList[i].m_sIdent.ToLower() == sNum && m_pList[i].m_id_voce == x)
					return m_pList[i];
		}
		return null;
	}

	//cerca una voce priva di #x#, magari quella buona è la successiva....(leggi seguito)
	public VoceRiclass find_next_voce(string sNum)
	{
		int i = 0;
		return find_next_voce(sNum, ref i);
	}

	//utilizzata in 2 modi:
	//metodo 1: per verificare un riferimento completo #rcl:nome:x#
	//metodo 2: per contare quante volte compare un riferimento
	public VoceRiclass find_next_voce(string sNum, ref int iPosition)
	{
		if (iPosition < 0) iPosition = 0;
		for (int i = iPosition ; i < m_pList.Count; i++)
		{
			if (m_pList[i].m_sIdent == sNum)
			{
				iPosition = i + 1;
				return m_pList[i];
			}
		}
		return null;
	}

	//viene spesso letto dal modello con #rcl:nome#
	public bool push_reference(string sNum)
	{
		if (sNum.StartsWith("rcl"))
			sNum = sNum.Substring(3);
		if (sNum[0] == ':')
			sNum = sNum.Substring(1);
		// A tag without an index is stored with index -1.
		int x = -1;
		int i = sNum.IndexOf(":");
		if (i > 0)
		{
			 x = Base.Atoi(sNum.Substring(i+1));
			 sNum = sNum.Substring(0, i);
		}

		string s = sNum.ToLower();
		VoceRiclass ptr;
		for (i = 0; i < m_pList.Count; i++)
		{
			ptr = m_pList[i];
			if (ptr.m_sIdent.ToLower() == s)
			{
				// An entry with the same identifier (ignoring case) blocks the insert when its
				// index equals x or is -1. So once "a" is present with index -1, pushing "a:3"
				// returns false and adds nothing.
				if(ptr.m_id_voce != x && ptr.m_id_voce != -1)
					continue;
				return false;
			}
		}

		ptr = new VoceRiclass();
		ptr.m_sIdent = sNum;
		ptr.m_id_voce = x;
		m_pList.Add(ptr);
		return true;
	}

	public bool Push(string sNum, string sValues)
	{
		if (sNum.StartsWith("rcl"))
			sNum = sNum.Substring(3);
		if (sNum[0] == ':')
			sNum = sNum.Substring(1);
		VoceRiclass ptr = find_by_num(sNum);
		if (ptr == null) //aggiungilo
		{
			int i = sNum.IndexOf(':');
			if (i < 0)
				return false;
			string ss = sNum.Substring(0, i);
			int ii = Base.Atoi( sNum.Substring(i + 1) );

			// Empty fields are kept here, so positions stay fixed. With m_iPeriodi = 3 exactly 7
			// fields are needed. Field 0 is the title, field 3 set to 0 marks a title row, and
			// fields 1 and 2 are not read.
			string[] ss2 = sValues.Split("\t".ToCharArray());
			if (ss2.Count() != m_iPeriodi + 4)
				return false;

			ptr = new VoceRiclass();
			ptr.m_sIdent = ss;
			ptr.m_id_voce = ii;
			ptr.m_b_titolo = (Base.Atoi(ss2[3]) == 0);
			ptr.m_sTitolo = ss2[0].Trim();

			ptr.m_dValori = new double[m_iPeriodi];
			for (i = 0; i < m_iPeriodi; i++)
			{
				string s = ss2[i + 4];

				ptr.m_dValori[i] = Base.Atodf(s);
			}

			m_pList.Add(ptr);
		}

		return true;
	}

	public bool write_2_file(string sFile)
	{
		Sort();

		try
		{
			for (int i = 0; i < m_pList.Count; i++)
			{
				string s = "rcl:" + m_pList[i].m_sIdent;
				// An index of 0 or -1 is left out, so a placeholder from "#rcl:a#" is written as
				// "rcl:a=1".
				if(m_pList[i].m_id_voce > 0)
					s += ":" + m_pList[i].m_id_voce.ToString();
				System.IO.File.AppendAllText(
					sFile,
					s + "=1" + Environment.NewLine
				);
			}
		}
		catch { return false; }

		return true;
	}
}
