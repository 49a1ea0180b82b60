// GoKit stand-in: GoTweenCollectionConfig, the settings of a tween chain; the game uses the defaults (one pass, removed when done).
public class GoTweenCollectionConfig
{
}
