// GoKit stand-in: GoShakeType, what a shake tween moves.
[System.Flags]
public enum GoShakeType
{
	Position = 1,
}
