/// <summary>
/// Record for one numbered data item: title, whether it is a count or a percentage, decimal places,
/// and one value per period with a validity flag; a non-positive number given to the constructor
/// leaves m_iNumero at 0.
/// </summary>
public class Dato
{
	public int m_iNumero;
	public string m_sTitolo;
	public enum categoria
	{
		percentuale,
		numero,
	}
	public categoria m_cCategoria = categoria.numero;
	public int m_iDecimali;
	public double[] m_dValori;
	public bool[] m_bValid;


	public Dato(int iNumero=-1)
	{
		if (iNumero > 0)
		{
			m_iNumero = iNumero;
		}
	}
}
