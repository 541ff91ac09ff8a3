/*
 * A pair of whole numbers, e.g. a screen resolution.
 */
public class IntVector2
{
	public int x;
	public int y;

	public IntVector2()
	{
	}
}
