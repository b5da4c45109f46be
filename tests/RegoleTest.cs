/*
 * Tests pin down, call by call, what the number, date and quoting helpers in Base return, and how
 * Params loads an ini-style file into its data, index, reclassification, registry, Dscr and Tcon
 * collections. Most tests share one Params built by carica, which load_from_ini fills from a
 * temporary file, so the expectations on dato, indice and rcl entries all trace back to that one
 * text.
 */
using System;
using System.IO;
using Xunit;

/// <summary>
/// The rules that the operations rest on, as their comments state them.
/// </summary>
public class RegoleTest
{
	/// <summary>
	/// Writes the text to a fresh temporary file and returns its path, so each test reads or writes
	/// a file of its own.
	/// </summary>
	static string file_temp(string sTesto)
	{
		string sFile = Path.GetTempFileName();
		File.WriteAllText(sFile, sTesto);
		return sFile;
	}

	// a Params as load_from_ini makes it: two periods, then data lines
	static Params carica()
	{
		Params p = new Params();
		// Data lines for dato take five tab-separated fields and indice lines six, so dato2 and
		// indice3, each one field short, are meant to be rejected; "_" marks a missing value.
		Assert.True(p.load_from_ini(file_temp(
			"[parametri]\n; commento\n# commento\nOperation=Compila_DOCX\nskipcopymodelfile=m.docx\noutfile=o.docx\nolevisibile=0\nprogresshwnd=5\t7\n" +
			"elenco_periodi=01/01/2025 - 31/12/2025\t2024\n" +
			"dato1=Ricavi\t1\t2\t1.5\t_\ndato2=Errato\t1\t2\t1\ndato3=Quota\t2\t-1\t1\t2\n" +
			"indice1=ROE\t2\t1\t_\tB12,5\t10\nindice2=Rotazione\t1\t0\t3\t1\t2\nindice3=Errato\t1\t0\t1\t2\n" +
			"rcl:ricavi:2=Vendite\t0\t0\t1\t5\t6\nrcl:costi:1=Costi\t0\t0\t1\t1\t2\nrcl:ricavi:1=Ricavi\t0\t0\t0\t0\t0\nrcl:ricavi=Senza numero\t0\t0\t1\t1\t2\nrcl:oneri:1=Oneri\t\t\t1\t3\t4\n")));
		return p;
	}

	[Fact]
	public void Base_numbers_assume_comma_decimals_and_dot_thousands()
	{
		Assert.Equal(1.5, Base.Atodf(" 1.5 "));
		Assert.Equal(0, Base.Atodf("1x"));
		Assert.Equal(0, Base.Atoi("12a"));
		Assert.Equal(-7, Base.Atoi(" -7 "));
		// The default is two decimals and digits are cut, not rounded: 3.456 gives "3,45" and 3.9
		// with zero decimals gives "3".
		Assert.Equal("3,45", Base.FormatDouble(3.456));
		Assert.Equal("3", Base.FormatDouble(3.9, 0));
		Assert.Equal("3,0", Base.FormatDouble(3, 1));
		Assert.Equal("1.234,50", Base.Double2String(1234.5));
		Assert.Equal("", Base.Double2String(0, true));
		Assert.Equal("1234", Base.Double2String(1234, false, 2, false, false));
		Assert.Equal("12,50", Base.Double2String(12.5, false, 2, true, false));
		// Eleven zero-padded integer digits, a dot, then two decimals, fourteen characters in all.
		Assert.Equal("00000000123.40", Base.Importo11_2(123.4));
		Assert.Equal("\"1,5\"", Base.Double2DB(1.5));
		// The fraction comes back as hundredths, so 1.05 splits into 1 and 5.
		Base.ScomponiDouble(1.05, out int iInt, out int iDec);
		Assert.Equal(new[] { 1, 5 }, new[] { iInt, iDec });
		// Computed without overflow: 2147483647 times 2 is 4294967294, divided by 4 gives
		// 1073741823.5, cut to 1073741823.
		Assert.Equal(1073741823, Base.MulDiv(int.MaxValue, 2, 4));
		Assert.Throws<DivideByZeroException>(() => Base.MulDiv(1, 2, 0));
		// Unlike MulDiv, a zero divisor yields 0 instead of throwing.
		Assert.Equal(0, Base.SafeMulDiv(1, 2, 0));
		// Equality is not a plain gap test: a gap of 0.0003 counts as equal here, while the
		// smaller gap of 0.0002 on the next line does not.
		Assert.True(Base.DoublesAreEquals(1.0004, 1.0001));
		Assert.False(Base.DoublesAreEquals(1.0004, 1.0006));
		Assert.Equal(25, Base.Percentuale(1, 4));
	}

	[Fact]
	public void Base_dates_colours_and_quoting()
	{
		// Reorders an integer from year-month-day digit order into day-month-year.
		Assert.Equal(15032024, Base.Data_ggmmaaaa(20240315));
		Assert.Equal(20240315, Base.Data_aaaammgg("15032024"));
		// A seven-digit string with a one-digit day is still read correctly.
		Assert.Equal(20240301, Base.Data_aaaammgg("1032024"));
		// The first argument lands in the low byte and the last in the high byte.
		Assert.Equal(0x0000FFu, Base.RGB(255, 0, 0));
		Assert.Equal(0x00FF00u, Base.RGB("#00FF00"));
		Assert.Equal(0xFF0000u, Base.RGB("FF"));
		// All five XML special characters are replaced by entities.
		Assert.Equal("a&lt;b &amp;&amp; &apos;c&apos; &quot;d&quot;&gt;", Base.QuotedStr("a<b && 'c' \"d\">"));
		Assert.Equal("'l''a'", Base.DBQuotaApiceSingolo("l'a"));
		// Null is treated as an empty string and still wrapped in quotes.
		Assert.Equal("''", Base.DBQuotaApiceSingolo(null));
		Assert.Equal("a\"\"b'", Base.DBQuotaApiceDoppio("a\"b'"));
		// Both kinds of quote are doubled, with no wrapping quotes added.
		Assert.Equal("a\"\"b''", Base.DBQuotaApici("a\"b'"));
	}

	[Fact]
	public void load_from_ini_reads_keys_periods_and_drops_data_lines_with_a_wrong_field_count()
	{
		Params p = carica();
		Assert.Equal("compila_docx", p.m_sOperation);
		Assert.Equal("m.docx", p.m_sModelFile);
		// The skipcopymodelfile key sets the model file and also leaves copying from it off.
		Assert.False(p.m_bCopyFromModel);
		Assert.Equal("o.docx", p.m_sOutFile);
		Assert.False(p.m_bOleVisible);
		// Expected true although the file sets no key with that name.
		Assert.True(p.m_bOleQuits);
		// The two tab-separated numbers of progresshwnd fill two separate fields, in that order.
		Assert.Equal(new[] { 5, 7 }, new[] { p.m_hProgressCmd, p.m_hProgressWnd });
		Assert.Equal(2, p.numero_periodi);
		// A period given only as "2024", with no dash, yields empty start and end strings.
		Assert.Equal(new[] { "01/01/2025", "" }, p.m_sPeriodiI);
		Assert.Equal(new[] { "31/12/2025", "" }, p.m_sPeriodiF);
		Assert.Null(p.m_pDati.find_by_num(2));
		Assert.Null(p.m_pIndici.find_by_num(3));
	}

	[Fact]
	public void Dati_and_Indici_push_find_and_write()
	{
		Params p = carica();
		Dato d = p.m_pDati.find_by_num("dato1");
		// The "_" in the second value column gives 0 and a false validity flag.
		Assert.Equal(new[] { 1.5, 0 }, d.m_dValori);
		Assert.Equal(new[] { true, false }, d.m_bValid);
		Assert.Equal(Dato.categoria.numero, d.m_cCategoria);
		Assert.Equal(Dato.categoria.percentuale, p.m_pDati.find_by_num(3).m_cCategoria);
		// The -1 in dato3's decimals field comes back as 0.
		Assert.Equal(0, p.m_pDati.find_by_num(3).m_iDecimali);
		// The "dato" prefix is matched case-sensitively.
		Assert.Null(p.m_pDati.find_by_num("Dato1"));
		// Number 0 is refused; pushing number 1 again returns true but keeps the first title, as
		// the next check shows.
		Assert.False(p.m_pDati.Push("0", "x\t1\t0\t1\t2"));
		Assert.True(p.m_pDati.Push("1", "Altro\t1\t0\t9\t9"));
		Assert.Equal("Ricavi", p.m_pDati.find_by_num(1).m_sTitolo);

		Indice i = p.m_pIndici.find_by_num("indice1");
		Assert.Equal(Indice.categoria.percentuale, i.m_cCategoria);
		Assert.False(i.m_bValoreConfronto);
		// The "B" before 12,5 is stripped, and that column's threshold flag comes out false.
		Assert.Equal(new[] { false, true }, i.m_bStatoSoglia);
		Assert.Equal(new[] { 12.5, 10 }, i.m_dValori);
		Assert.True(p.m_pIndici.find_by_num(2).m_bValoreConfronto);
		Assert.Equal(3, p.m_pIndici.find_by_num(2).m_dValoreConfronto);

		// references in any of their forms, each number once, written sorted after what the file holds
		Dati pDati = new Dati();
		// "x" has no number and is written as Dato0; each number is written once even when given
		// in two forms.
		foreach (string s in new[] { "#dato7#", "dato3", "7", "x" })
			pDati.push_reference(s);
		Indici pIndici = new Indici();
		foreach (string s in new[] { "#indice4#", "indice2", "4" })
			pIndici.push_reference(s);
		string sFile = file_temp("prima" + Environment.NewLine);
		Assert.True(pDati.write_2_file(sFile));
		Assert.True(pIndici.write_2_file(sFile));
		// Lines are appended after the file's own content, sorted by number, with "Dato"
		// capitalised and "indice" not.
		Assert.Equal(new[] { "prima", "Dato0=1", "Dato3=1", "Dato7=1", "indice2=1", "indice4=1" }, File.ReadAllLines(sFile));
	}

	[Fact]
	public void VociRiclass_push_find_and_write()
	{
		Params p = carica();
		// sorted by name, then number; "rcl:ricavi" without a number was not loaded
		int iPos = 0;
		// ricavi:1 is found before ricavi:2 although loaded after it, since the entries are
		// sorted.
		Assert.Equal("Ricavi", p.m_pRiclass.find_next_voce("ricavi", ref iPos).m_sTitolo);
		Assert.True(p.m_pRiclass.find_by_num("ricavi:1").m_b_titolo);
		Assert.Equal("Vendite", p.m_pRiclass.find_next_voce("ricavi", ref iPos).m_sTitolo);
		Assert.Null(p.m_pRiclass.find_next_voce("ricavi", ref iPos));
		Assert.Equal(new[] { 5.0, 6 }, p.m_pRiclass.find_by_num("rcl:ricavi:2").m_dValori);
		Assert.Null(p.m_pRiclass.find_by_num("ricavi"));
		// empty unused fields keep the values in their columns
		Assert.Equal(new[] { 3.0, 4 }, p.m_pRiclass.find_by_num("oneri:1").m_dValori);

		VociRiclass pVoci = new VociRiclass();
		// A name without a number is accepted here, unlike in the loaded file.
		Assert.True(pVoci.push_reference("rcl:utile"));
		Assert.False(pVoci.push_reference("rcl:UTILE:3"));
		Assert.True(pVoci.push_reference("rcl:costi:1"));
		Assert.True(pVoci.push_reference("costi:2"));
		// An empty name before the number is refused.
		Assert.False(pVoci.push_reference(":costi:1"));
		// The same name and number a second time is refused.
		Assert.False(pVoci.push_reference("costi:2"));
		// a name with capitals is found again, not added twice
		Assert.True(pVoci.Push("Costi:5", "C\t0\t0\t1"));
		Assert.True(pVoci.Push("Costi:5", "C\t0\t0\t1"));
		string sFile = file_temp("");
		Assert.True(pVoci.write_2_file(sFile));
		// The capitals given in Push are kept on output, and the refused "UTILE:3" never appears.
		Assert.Equal(new[] { "rcl:costi:1=1", "rcl:costi:2=1", "rcl:Costi:5=1", "rcl:utile=1" }, File.ReadAllLines(sFile));
	}

	[Fact]
	public void Anagrafici_keep_named_fields_and_find_them_by_name()
	{
		Anagrafici a = new Anagrafici();
		// Fields are split on tabs and on the first colon; names are matched ignoring case and an
		// "ang:" prefix, and the first of two equal names wins.
		a.Push("Ditta: Rossi  \tsenza due punti\t:vuoto\tditta:Bianchi\tsede:Milano");
		// The leading space is kept while the trailing spaces are dropped.
		Assert.Equal(" Rossi", a.value_by_name("ang:DITTA"));
		Assert.Equal("Milano", a.value_by_name("sede"));
		Assert.Null(a.value_by_name("vuoto"));
		Assert.Null(a.value_by_name("senza due punti"));
	}

	[Fact]
	public void Dscr_and_Tcon_load_sizes_and_line_styles_once()
	{
		string sEsempio = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example");
		Dscr d = new Dscr();
		// With no data file set, load returns false.
		Assert.False(d.load());
		d.m_s_data_file = Path.Combine(sEsempio, "dscr.csv");
		Assert.True(d.load());
		Assert.True(d.m_b_used);
		Assert.Equal("Dettaglio dei conti", d.m_s_titolo_dscr);
		Assert.Equal(new[] { 9, 4 }, new[] { d.m_i_rows, d.m_i_cols });
		Assert.Equal(new[] { 0, 1 }, new[] { d.m_pPeriodi[0].m_iPos, d.m_pPeriodi[1].m_iPos });
		Assert.Equal(new[] { "Codice", "Conto", "Dare", "Avere" }, d.m_pPeriodi[0].m_header);
		Dscr.Linea l = d.m_pPeriodi[1].m_pLines[1];
		Assert.Equal(new[] { false, false, true }, new[] { l.m_b_bold, l.m_b_green, l.m_b_yellow });
		Assert.True(d.m_pPeriodi[0].m_pLines[1].m_b_bold);
		Assert.Equal(new[] { "02", "Banca", "200,00", "10,00" }, l.m_text);
		// A second load leaves two periods, not four.
		Assert.True(d.load());
		Assert.Equal(2, d.m_pPeriodi.Count);

		Tcon t = new Tcon();
		// Lines with an unknown type, and here the riga0 line as well, are left out; the titolo
		// line supplies the three column headers.
		t.m_s_data_file = file_temp("titolo;l;Conto;Saldo;Note\nriga0;l;Cassa\nriga-separatore;Passivo\nriga-separatore\nsconosciuta;l;a;b\nriga-totale;r;Totale;300\n");
		Assert.True(t.load());
		Assert.Equal(new[] { 4, 3 }, new[] { t.m_iRows, t.m_iCols });
		Assert.Equal(new[] { Tcon.Linea.tipo.titolo, Tcon.Linea.tipo.separatore, Tcon.Linea.tipo.totale }, new[] { t.m_pLines[0].m_c_tipo, t.m_pLines[1].m_c_tipo, t.m_pLines[3].m_c_tipo });
		// A separator given no text gets an empty string.
		Assert.Equal(new[] { "Passivo", "" }, new[] { t.m_pLines[1].m_s_testo, t.m_pLines[2].m_s_testo });
		// No ".tmp" file is left beside the data file after loading.
		Assert.False(File.Exists(t.m_s_data_file + ".tmp"));
	}

	[Fact]
	public void get_object_datas_ParseReference_and_is_riclassificato_completo()
	{
		Params p = carica();
		string sTitolo = null, sFormato = null, sPerc = null;
		double dDiv = 0;
		int iDec = 0;
		double[] dValori = null;
		Assert.True(p.get_object_datas("#dato1#", ref sTitolo, ref sFormato, ref dDiv, ref iDec, ref sPerc, ref dValori));
		Assert.Equal(new object[] { "Ricavi", "#,##0.00", 1.0, 2, "", 1.5 }, new object[] { sTitolo, sFormato, dDiv, iDec, sPerc, dValori[0] });

		sTitolo = null;
		// The text after "@" replaces the stored title, and a percentage index uses a divisor of
		// 100.
		Assert.True(p.get_object_datas("#indice1@Redditivita#", ref sTitolo, ref sFormato, ref dDiv, ref iDec, ref sPerc, ref dValori));
		Assert.Equal(new object[] { "Redditivita", "#,##0.0%", 100.0, 1, "%" }, new object[] { sTitolo, sFormato, dDiv, iDec, sPerc });

		sTitolo = null;
		Assert.True(p.get_object_datas("#indice2#", ref sTitolo, ref sFormato, ref dDiv, ref iDec, ref sPerc, ref dValori));
		Assert.Equal(new object[] { "Rotazione", "#,##0", 1.0, 2, "" }, new object[] { sTitolo, sFormato, dDiv, iDec, sPerc });

		sTitolo = null;
		Assert.True(p.get_object_datas("#rcl:ricavi:2#", ref sTitolo, ref sFormato, ref dDiv, ref iDec, ref sPerc, ref dValori));
		Assert.Equal(new object[] { "Vendite", "#,##0", 6.0 }, new object[] { sTitolo, sFormato, dValori[1] });

		// On an unknown tag the method returns false and sets the values array to null.
		Assert.False(p.get_object_datas("#dato9#", ref sTitolo, ref sFormato, ref dDiv, ref iDec, ref sPerc, ref dValori));
		Assert.Null(dValori);

		// Only known indice tags are replaced by their titles; dato tags and unknown indices are
		// left as written.
		Assert.Equal("Il ROE e #dato1# #indice9#", p.ParseReference("Il #indice1# e #dato1# #indice9#"));

		// A whole-group tag is matched ignoring case and surrounding spaces and returns the name
		// in lower case; a numbered tag, an unknown group or a non-rcl tag gives null.
		Assert.Equal("ricavi", p.is_riclassificato_completo(" #RCL:Ricavi# "));
		Assert.Null(p.is_riclassificato_completo("#rcl:ricavi:1#"));
		Assert.Null(p.is_riclassificato_completo("#rcl:utile#"));
		Assert.Null(p.is_riclassificato_completo("#dato1#"));
	}

	[Fact]
	public void push_object_generic_registers_each_kind_of_tag()
	{
		Params p = new Params();
		// Every kind of tag returns false here, yet each is still registered in its collection.
		foreach (string s in new[] { "#dato2@Titolo#", "#indice1@Titolo#", "#rcl:costi:1@Titolo#", "#dscr_data#", "#tcon_data#", "#ang:sede#" })
			Assert.False(p.push_object_generic(s));
		Assert.NotNull(p.m_pDati.find_by_num(2));
		Assert.Null(p.m_pDati.find_by_num(0));
		Assert.NotNull(p.m_pIndici.find_by_num(1));
		Assert.True(p.m_pDscr.m_b_used && p.m_pTcon.m_b_used);
		string sFile = file_temp("");
		p.m_pRiclass.write_2_file(sFile);
		// Only the rcl tag reaches the reclassification list; the registry tag does not.
		Assert.Equal(new[] { "rcl:costi:1=1" }, File.ReadAllLines(sFile));
	}
}
