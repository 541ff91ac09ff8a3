/*
 * Base for plain track-data classes (SectionInfo, TBKernel, SRing) so that an instance can be
 * tested like an engine object: `if(info)` is true when the reference is set.
 */
public class Nullable
{
	public static implicit operator bool(Nullable o)
	{
		return (object)o != null;
	}
}
