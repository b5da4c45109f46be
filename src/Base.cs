/*
 * Static helpers shared by the program: Win32 imports for INI files, printers, colors, window
 * updates and WM_COPYDATA-style messages, plus number, date, string-quoting and file wrappers. The
 * parsing and formatting helpers assume ',' is the decimal separator and '.' the thousands
 * separator of the current culture. Most helpers swallow errors and return 0, "", null or false
 * instead of throwing, and callers are expected to test for those values.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

public class Base
{
	public static string m_sErrorFile = null;
	public static string m_sErrorText = "";


	[DllImport("User32.dll")]
	public static extern Int32 SendMessage(System.Int32 hWnd, System.Int32 Msg, System.Int32 wParam, ref COPYDATASTRUCT lParam);

	[DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
	public static extern int GetPrivateProfileString(
		string lpAppName,       // points to section name
		string lpKeyName,       // points to key name
		string lpDefault,       // points to default string
		StringBuilder lpReturnString,  // points to destination buffer
		int nSize,              // size of destination buffer
		string lpFilename       // points to initialization filename
	);


	[DllImport("kernel32.dll")]
	private static extern uint GetPrivateProfileSectionNamesA(
		[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] lpszReturnBuffer, int nSize, string lpFileName);


	[DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
	public static extern int WritePrivateProfileString(
		string lpAppName,       // name of INI file section
		string lpKeyName,       // key name or null to delete section
		string lpString,        // string to add
		string lpFilename       // initialization filename
	);



	[System.Runtime.InteropServices.DllImport("winspool.drv", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
	static extern bool GetDefaultPrinter(System.Text.StringBuilder pszBuffer, ref int size);

	[System.Runtime.InteropServices.DllImport("winspool.drv", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
	public static extern bool SetDefaultPrinter(string Name);


	// BACK/TEXT COLORS
	[DllImport("gdi32.dll")]
	private static extern uint SetBkColor(IntPtr hdc, int crColor);
	[DllImport("gdi32.dll")]
	public static extern uint SetTextColor(IntPtr hdc, int crColor);

	//SCREEN/AREAS UPDATE
	[DllImport("user32.dll")]
	public static extern bool LockWindowUpdate(IntPtr hWndLock);

	[DllImport("user32")]
	public static extern int ValidateRgn(int hwnd, int hRgn);




	/// <summary>
	/// '.' is turned into ',' before parsing with the current culture, so "3.5" reads as 3.5 only
	/// where ',' is the decimal mark; any parse failure gives 0.
	/// </summary>
	public static double Atodf(string s)
	{
		double dVal = 0;
		s = s.Trim();
		if (s != "")
		{
			s = s.Replace('.', ',');
			try
			{
				dVal = double.Parse(s.Trim());
			}
			catch 
			{
			}
		}
		return dVal;
	}
	public static double Atof(string s)
	{
		double dVal = 0;
		s = s.Trim();
		if (s != "")
		{
			try
			{
				dVal = double.Parse(s.Trim());
			}
			catch
			{
			}
		}
		return dVal;
	}
	/// <summary>
	/// Blank or non-numeric text, or a value outside int range, returns 0.
	/// </summary>
	public static int Atoi(string s)
	{
		int iVal = 0;
		s = s.Trim();
		if (s != "")
		{
			try
			{
				iVal = int.Parse(s);
			}
			catch
			{
			}
		}
		return iVal;
	}


	/// <summary>
	/// Splits the culture text of d at ',' and truncates rather than rounds the decimals: 12.3456
	/// gives "12,34", 5 gives "5,0", and ndec 0 returns only the integer part.
	/// </summary>
	public static string FormatDouble(double d, int ndec = 2)
	{
		string sVal = d.ToString();
		int iPos = sVal.IndexOf(',');
		string sParteIntera;
		string sDec = "0";
		if (iPos > 0)
		{
			sParteIntera = sVal.Substring(0, iPos);
			sDec = sVal.Substring(iPos + 1);
			if (sDec == "")
			{
				sDec = "0";
			}
		}
		else
		{
			sParteIntera = sVal;
		}
		if(ndec>0)
		{ 
			if( sDec.Length>ndec)
			{
				sDec = sDec.Substring(0, ndec);
			}
			sParteIntera = sParteIntera + ',' + sDec;
		}
		return sParteIntera;
	}



	/// <summary>
	/// The product is computed as long so number*numerator cannot overflow before the division; a
	/// zero denominator throws, while SafeMulDiv returns 0 instead.
	/// </summary>
	public static int MulDiv(int number, int numerator, int denominator)
	{
		return (int)((long)number * numerator / denominator);
	}
	public static int SafeMulDiv(int number, int numerator, int denominator)
	{
		int iRes = 0;
		if (denominator != 0)
		{
			iRes = (int)((long)number * numerator / denominator);
		}
		return iRes;
	}
	/// <summary>
	/// Packs today's date as an int of the form YYYYMMDD.
	/// </summary>
	public static int GetToday()
	{
		DateTime dt = DateTime.Today;
		return dt.Year * 10000 + dt.Month * 100 + dt.Day;
	}

	public static void DeleteFile(string s)
	{
		try
		{
			File.Delete(s);
		}
		catch
		{
		}
	}



	public static bool CopyFile(string sFrom, string sTo, bool bOverwrite = true)
	{
		try
		{
			File.Copy(sFrom, sTo, true);
		}
		catch (Exception e)
		{
			MessageBox.Show("Errore nella copia da " + sFrom + " a " + sTo + ": " + e.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return false;
		}
		return true;
	}
	public static int Data_ggmmaaaa(int aaaammgg)
	{
		// Reorders a YYYYMMDD int into DDMMYYYY: day*1000000 + month*10000 + year.
		return (aaaammgg%100)*1000000+((aaaammgg/100)%100)*10000+(aaaammgg/10000);
	}
	/// <summary>
	/// Input is DDMMYYYY text; a 7-character value is padded with a leading zero so a single-digit
	/// day still lands in the first two characters.
	/// </summary>
	public static int Data_aaaammgg(string ggmmaaaa)
	{
		if (ggmmaaaa.Length<8) // succes quasi sempre per errori di programmazione { 5.0.21.17 }
		{
			ggmmaaaa = ggmmaaaa.PadLeft(8, '0');
		}
		return Atoi(ggmmaaaa.Substring(4)) * 10000 + Atoi(ggmmaaaa.Substring(2, 2)) * 100 + Atoi(ggmmaaaa.Substring(0, 2));
	}
	/// <summary>
	/// Two decimals, no thousands separators, '.' as the decimal mark, left-padded with zeros to 14
	/// characters.
	/// </summary>
	public static string Importo11_2(double d)
	{
		return Base.Double2String(d, false, 2, false).Replace(",",".").PadLeft(14,'0');
	}
	/// <summary>
	/// Returns null and puts the exception text in sMessage when the file cannot be opened; the
	/// caller owns and must close the returned writer.
	/// </summary>
	public static StreamWriter OpenFile4Write(string sFile, out string sMessage)
	{
		StreamWriter pOut = null;
		sMessage = "";
		try
		{
			pOut = new StreamWriter(sFile);
		}
		catch (System.SystemException e)
		{
			sMessage = e.Message;
			pOut = null;
		}
		return pOut;
	}
	public static StreamWriter OpenFile4Write(string sFile)
	{
		return OpenFile4Write(sFile, out _);
	}
	public static StreamReader OpenFile4Read(string sFile, out string sMessage)
	{
		StreamReader pIn = null;
		sMessage = "";
		try
		{
			pIn = new StreamReader(sFile);
		}
		catch (System.SystemException e)
		{
			sMessage = e.Message;
			pIn = null;
		}
		return pIn;
	}
	public static StreamReader OpenFile4Read(string sFile)
	{
		return OpenFile4Read(sFile, out _);
	}
	/// <summary>
	/// cbData counts the bytes of msg in the default ANSI encoding plus one for the terminating
	/// null, matching lpData being marshalled as an ANSI string; SendMessage blocks until the
	/// target window has handled the message.
	/// </summary>
	public static int send_msg_to_nota(int hWnd, int iMsg, int iWparam, int iId, string msg)
	{

		byte[] pStrByte = Encoding.Default.GetBytes(msg);
		Base.COPYDATASTRUCT pCD = new COPYDATASTRUCT();
		pCD.dwData = (IntPtr)iId;
		pCD.lpData = msg;
		pCD.cbData = pStrByte.Length + 1;
		return Base.SendMessage(hWnd, iMsg, iWparam, ref pCD);
	}
	/// <summary>
	/// Returns "" when the call fails, for example when there is no default printer or its name
	/// does not fit the 256-character buffer.
	/// </summary>
	public static string GetDefaultPrinter()
	{
		string sPrinter = "";
		StringBuilder dp = new StringBuilder(256);
		int size = dp.Capacity;
		if (GetDefaultPrinter(dp, ref size))
		{
			sPrinter = dp.ToString().Trim();
		}
		return sPrinter;
	}

	public static void SetBkColor(int hdc, uint cr)
	{
		Base.SetBkColor((IntPtr)hdc, (int)cr);
	}
	public static void SetTextColor(int hdc, uint cr)
	{
		Base.SetTextColor((IntPtr)hdc, (int)cr);
	}
	/// <summary>
	/// Passing a zero handle releases whatever window was locked earlier.
	/// </summary>
	public static bool LockWindowUpdate()
	{
		return Base.LockWindowUpdate((IntPtr)0);
	}

	/// <summary>
	/// Packs the color in COLORREF order with red in the low byte: RGB(255,128,0) gives 255 +
	/// 128*256 = 33023. Components are not clamped.
	/// </summary>
	public static uint RGB(int r, int g, int b)
	{
		return (uint)(r+g*256+b*256*256);
	}

	/// <summary>
	/// Any character that is not a hex digit counts as 0.
	/// </summary>
	private static int Hex(char c)
	{
		if (c >= '0' && c <= '9')
			return c - '0';
		else if (c >= 'a' && c <= 'f')
			return 10 + c - 'a';
		else if (c >= 'A' && c <= 'F')
			return 10 + c - 'A';
		else
			return 0;
	}
	public static uint RGB(string sHex)
	{
		//000000 RGB(0,0,0)
		//FF0000 RGB(255,0,0)
		//00FF00 RGB(0,255,0)
		//0000FF RGB(0,0,255)
		//FFFF00 RGB(255,255,0)
		//00FFFF RGB(0,255,255)
		//FF00FF RGB(255,0,255)
		//FFFFFF RGB(255,255,255)
		if (sHex.Length < 6)
		{
			sHex = sHex.PadLeft(6, '0');
		}
		// Only the last six characters are kept, so a longer value such as "#FF8000" still reads
		// as "FF8000" (red 255, green 128, blue 0).
		if (sHex.Length > 6)
		{
			sHex = sHex.Remove(0, sHex.Length - 6);
		}
		return Base.RGB(Hex(sHex[0]) * 16 + Hex(sHex[1]), Hex(sHex[2]) * 16 + Hex(sHex[3]), Hex(sHex[4]) * 16 + Hex(sHex[5]));
	}
	public static string Double2DB(double dVal)
	{
		return "\""+dVal.ToString()+ "\"";
	}
	/// <summary>
	/// Null becomes an empty literal; each single quote is doubled and the result is wrapped, so
	/// l'uno becomes 'l''uno'.
	/// </summary>
	public static string DBQuotaApiceSingolo(string s)
	{
		if (s == null)
		{
			s = "";
		}
		return "'" + s.Replace("'", "''") + "'";
	}
	/// <summary>
	/// Only doubles the quotes; unlike DBQuotaApiceSingolo it adds no surrounding quotes.
	/// </summary>
	public static string DBQuotaApiceDoppio(string s)
	{
		if (s == null)
		{
			s = "";
		}
		return s.Replace("\"", "\"\"");
	}
	public static string DBQuotaApici(string s)
	{
		if (s == null)
		{
			s = "";
		}
		return s.Replace("\"", "\"\"").Replace("'", "''");
	}


	public static string Double2String(double dVal)
	{
		return Base.Double2String(dVal, false);
	}

	// formatta un double in due int
	public static void ScomponiDouble(double d, out int iIntPart, out int iDecPart)
	{
		string[] flds = d.ToString().Split(new char[] { ',' });
		if (flds.Count() >= 1)
		{
			iIntPart = Base.Atoi(flds[0]);
			if (flds.Count() >= 2)
			{
				iDecPart = Atoi(flds[1]);
			}
			else
			{
				iDecPart = 0;
			}
		}
		else
		{
			iIntPart = iDecPart = 0;
		}
	}

	/// <summary>
	/// Removing '.' strips the thousands separators; with bPrintDecimal false an all-zero fraction
	/// is dropped, so 1234.00 goes "1.234,00", then "1234,00", then "1234".
	/// </summary>
	public static string Double2String(double dVal, bool bEmptyIsZero, int nDec = 2, bool bUseSepMig = true, bool bPrintDecimal = true)
	{
		if (dVal == 0 & bEmptyIsZero)
		{
			return "";
		}
		string s = dVal.ToString("N" + nDec.ToString());
		if (!bUseSepMig)
		{
			s = s.Replace(".", "");
		}
		if (!bPrintDecimal && nDec > 0)
		{
			int iPos = s.IndexOf(',');
			if (iPos != -1)
			{
				if (Base.Atoi(s.Substring(iPos + 1)) == 0)
				{
					s = s.Substring(0, iPos);
				}
			}
		}
		return s;
	}
	/// <summary>
	/// Escapes &amp;, &lt;, &gt;, ' and " as XML entities; after each replacement the index skips
	/// past the inserted entity so its own '&amp;' is not escaped again.
	/// </summary>
	public static string QuotedStr(string s)
	{
		for (int i = 0; i < s.Length; i++)
		{
			char c = s[i];
			switch (c)
			{
				case '&':
				case '>':
				case '<':
				case '\'':
				case '\"':
					break;

				default:
					continue;
			}
			string n = "";
			if (c == '&')
			{
				n = "&amp;";
			}
			else if (c == '\'')
			{
				n = "&apos;";
			}
			else if (c == '\"')
			{
				n = "&quot;";
			}
			else if (c == '<')
			{
				n = "&lt;";
			}
			else
			{
				n = "&gt;";	//'>'
			}
			s = s.Remove(i, 1);
			s = s.Insert(i, n);
			i += n.Length - 1;
		}
		return s;
	}

	/// <summary>
	/// Field order and the ANSI string marshalling must match the native layout SendMessage
	/// expects.
	/// </summary>
	public struct COPYDATASTRUCT
	{
		public IntPtr dwData;
		public int cbData;
		[MarshalAs(UnmanagedType.LPStr)]
		public string lpData;
	}

	/// <summary>
	/// A zero total shows a message box and returns 100 instead of dividing.
	/// </summary>
	public static double Percentuale(double dVal, double dTot)
	{
		if (dTot == 0)
		{
			MessageBox.Show("Percentuale: divisione per 0");
			return 100;
		}
		return dVal * 100 / dTot;
	}

	/// <summary>
	/// Both values are rounded to three decimals first, so 0.1234 and 0.1229 compare equal as
	/// 0.123.
	/// </summary>
	public static bool DoublesAreEquals(double d1, double d2)
	{
		return Math.Round(d1, 3) == Math.Round(d2, 3);
	}
}
