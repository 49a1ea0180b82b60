// 2D Toolkit stand-in: tk2dSprite, the plain sprite; keeps its definition, colour and scale and draws nothing.
public class tk2dSprite : tk2dBaseSprite
{
	// Nothing is drawn, so no texture is reloaded; the sprite re-reads its collection's current data.
	public void ReloadTextures()
	{
		Collection = Collection;
	}
}
