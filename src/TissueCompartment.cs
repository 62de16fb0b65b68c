/// <summary>
/// Holds a half-time and a and b coefficients; Nitrogen and Helium name the indexes 0 and 1.
/// </summary>
public class TissueCompartment
{
    public const int Nitrogen = 0;
    public const int Helium = 1;

	public float halfTime;
	public float a;
	public float b;

	public TissueCompartment (float halfTime, float a, float b)
	{
		this.halfTime = halfTime;
		this.a = a;
		this.b = b;
	}
}
