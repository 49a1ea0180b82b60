// 2D Toolkit stand-in: tk2dSlicedSprite, a nine-sliced sprite; keeps its values and draws nothing.
public class tk2dSlicedSprite : tk2dBaseSprite
{
	public override void Build()
	{
	}

	protected override void UpdateMaterial()
	{
	}

	protected override void UpdateColors()
	{
	}

	protected override void UpdateVertices()
	{
	}

	protected override void UpdateGeometry()
	{
	}

	protected override int GetCurrentVertexCount()
	{
		return 16;
	}
}
