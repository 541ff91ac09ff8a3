// Stand-in for the Intel Perceptual Computing SDK (PXCUPipeline, PXCMGesture): declarations only,
// as the game only keeps fields of these types. No camera is attached.
public class PXCUPipeline
{
}

public class PXCMGesture
{
	public struct GeoNode
	{
		public enum Label
		{
		}
	}

	public struct Gesture
	{
		public enum Label
		{
		}
	}
}
