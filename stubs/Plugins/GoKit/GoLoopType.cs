// GoKit stand-in: GoLoopType, how a tween with several iterations repeats.
public enum GoLoopType
{
	RestartFromBeginning,
	PingPong,
}
