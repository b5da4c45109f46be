/// <summary>
/// Holds a name and a number alongside a Word interop form field, all empty until assigned.
/// </summary>
public class DescField
{
	public string m_sNome;
	public int m_iDocxNum;
	public Microsoft.Office.Interop.Word.FormField m_wField;

	public DescField()
	{
		m_sNome = "";
		m_iDocxNum = 0;
		m_wField = null;
	}
}
