/// <summary>
/// Holds a name and a number alongside a Word interop chart, all empty until assigned.
/// </summary>
public class DescChart
{
	public string m_sNome;
	public int m_iDocxNum;
	public Microsoft.Office.Interop.Word.Chart m_wChart;

	public DescChart()
	{
		m_sNome = "";
		m_iDocxNum = 0;
		m_wChart = null;
	}
}
