/// <summary>
/// Names game scenes; Undefined is zero, the default for unset values.
/// </summary>
public enum GameScene
{
	Undefined = 0,

	CleanUp,
	SplashScreen,
	RealmView,
	BattleView,
	IntroMovieView,
	CreateFactionView,
	ReplayView,
	OtherPlayerRealmView,
	PreSplashScreen,
}

public enum LoadPhase
{
	None = 0,
	Preload,
	GameInit,
	PostGameInit,
}
