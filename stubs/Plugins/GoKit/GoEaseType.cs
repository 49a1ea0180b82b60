// GoKit stand-in: GoEaseType, the easing curves the game's tweens use.
public enum GoEaseType
{
	Linear,
	SineInOut,
	QuadOut,
	QuadInOut,
	CircInOut,
	BounceOut,
}
