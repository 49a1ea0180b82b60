// 2D Toolkit stand-in: tk2dSpriteAnimationFrame, one frame of a clip: the sprite it shows and the event it may trigger.
[System.Serializable]
public class tk2dSpriteAnimationFrame
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;

	public bool triggerEvent;
	public string eventInfo = "";
	public int eventInt;
	public float eventFloat;

	public void CopyTriggerFrom(tk2dSpriteAnimationFrame source)
	{
		triggerEvent = source.triggerEvent;
		eventInfo = source.eventInfo;
		eventInt = source.eventInt;
		eventFloat = source.eventFloat;
	}
}
