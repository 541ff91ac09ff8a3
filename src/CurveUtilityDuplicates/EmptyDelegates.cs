/*
 * Declares two parameterless delegates, one returning a bool and one returning nothing.
 */
namespace CurveUtilityDuplicates
{
	public delegate bool EmptyBool();
	
	public delegate void EmptyVoid();
}
