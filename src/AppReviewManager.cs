/*
 * Keeps the latest battle result from the event dispatcher. On PromptForReview it runs a coroutine
 * that checks configuration switches, optionally requires enough stars from that battle, waits a
 * set delay, and asks the Android plugin for a review if the stronghold level is high enough. The
 * session flag is set only after that plugin call, so any earlier exit leaves later calls free to
 * retry.
 */
using UnityEngine;
using System.Collections;


public class AppReviewManager : Singleton<AppReviewManager>
{
	static BattleEndedEventArgs battleEndArgs = null;
	static bool triedThisSession = false;

	protected override void SingletonAwake()
	{
		DontDestroyOnLoad(this);
	}

	public override void InitSingleton()
	{
		base.InitSingleton();

		Dispatcher.Subscribe<BattleEndedEventArgs>(BattleEndHandler);
	}

	void BattleEndHandler(object sender, BattleEndedEventArgs args)
	{
		battleEndArgs = args;
	}

	public void PromptForReview()
	{
		if (triedThisSession == true) {
			Debug.Log("Shown review prompt this session");
			return;
		}

		StartCoroutine(ShowDialog());
	}

	IEnumerator ShowDialog()
	{
		if (Tweakables.Instance.Social.reviewShowPrompt == false) {
			Debug.Log ("Review prompt disabled");
			yield break;
		}

		if (BaseBuildingManager.Instance == null) {
			Debug.Log("No BasebuildingManager");
			yield break;
		}

		// Equal values are resolved by flipping the realm-view flag so that the battle flag
		// decides: both true turns realm-view off and keeps the battle check, and both false turns
		// realm-view on and skips it.
		if (Tweakables.Instance.Social.reviewShowPromptOnFirstRealmView == Tweakables.Instance.Social.reviewShowPromptAfterSuccessfulBattle) {
			Debug.LogWarning("ShowPromptOnFisrtRealmView and ShowPromptAfterSuccessfulBattle can't both be " + Tweakables.Instance.Social.reviewShowPromptOnFirstRealmView);

			if (Tweakables.Instance.Social.reviewShowPromptOnFirstRealmView == false) {
				Tweakables.Instance.Social.reviewShowPromptOnFirstRealmView = true;
			} else {
				Tweakables.Instance.Social.reviewShowPromptOnFirstRealmView = false;
			}

			Debug.LogWarning("Set reviewShowPromptOnFirstRealmView to " + Tweakables.Instance.Social.reviewShowPromptOnFirstRealmView);
		}

		if (Tweakables.Instance.Social.reviewShowPromptAfterSuccessfulBattle == true) {
			if (battleEndArgs == null) {
				yield break;
			}

			if (battleEndArgs.starsWon < Tweakables.Instance.Social.reviewShowPromptBattleMinStars) {
				yield break;
			}

			// Consumes the stored result so that one battle can satisfy only one attempt.
			battleEndArgs = null;
		} 

		yield return new WaitForSeconds(Tweakables.Instance.Social.reviewShowPromptDelay);

		int level = Tweakables.Instance.Social.reviewMinStrongholdLevel;

		if (BaseBuildingManager.Exists() && BaseBuildingManager.Instance.GetStrongholdLevel() >= level) {
			float hours = Tweakables.Instance.Social.reviewHoursBetweenPrompts;
			int numSessions = Tweakables.Instance.Social.reviewNumberOfSessions;

			string title = LanguageManager.TryAndGetLocString("social.review.title", "Rate our game!");
			string message = LanguageManager.TryAndGetLocString("social.review.message", "We're awesome!");

			// Hours are truncated to whole numbers, so 1.5 becomes 1.
			Prime31.EtceteraAndroid.askForReview(numSessions, (int)hours, (int)hours, title, message, false);

			triedThisSession = true;
		}
	}
}
