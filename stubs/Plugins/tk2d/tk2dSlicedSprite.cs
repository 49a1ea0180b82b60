// 2D Toolkit stand-in: tk2dSlicedSprite, a nine-sliced sprite; keeps its values and draws nothing.
public class tk2dSlicedSprite : tk2dBaseSprite
{
	protected override int GetCurrentVertexCount()
	{
		return 16;
	}
}
