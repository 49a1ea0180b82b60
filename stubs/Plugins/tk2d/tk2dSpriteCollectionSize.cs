// 2D Toolkit stand-in: tk2dSpriteCollectionSize, the ortho size and target height a collection was built for.
public class tk2dSpriteCollectionSize
{
	public float orthoSize = 1f;
	public float TargetHeight = 640f;

	// One world unit is pixelsPerMeter pixels: a view one unit high (ortho size 0.5) fills that many pixels.
	public static tk2dSpriteCollectionSize PixelsPerMeter(float pixelsPerMeter)
	{
		tk2dSpriteCollectionSize size = new tk2dSpriteCollectionSize();
		size.orthoSize = 0.5f;
		size.TargetHeight = pixelsPerMeter;
		return size;
	}
}
