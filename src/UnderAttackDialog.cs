/*
 * Shows a notice that the player's realm is under attack, with a faction portrait and a countdown
 * of the battle's remaining seconds. Init sets the portrait and the starting time and disables the
 * button. Update then counts down once per second and enables the button once the time runs out.
 * Clicking the button, or resuming the app after a pause, restarts the game.
 */
using System;
using GarleVel.Utils;
using UnityEngine;

public class UnderAttackDialog : ELNERO_MonoBehaviour
{

	public ELNERO_UILabel titleLabel;
	public ELNERO_UILabel bodyLabel;
	public ELNERO_UILabel remainingTimeLabel;
	public ELNERO_UILabel remainingTime;
	public UISprite portrait;
	public ELNERO_UIButton button;
	public ELNERO_UILabel buttonLabel;

	private int battleRemainingTime;
	private DateTime lastUpdate;
	private bool isPaused;

	private void Start()
	{
		titleLabel.text = LanguageManager.TryAndGetLocString("errdialog.underAttack.title", "We're under attack!");
		bodyLabel.text = LanguageManager.TryAndGetLocString("errdialog.underAttack.msg", null);
		buttonLabel.text = LanguageManager.TryAndGetLocString("errdialog.underAttack.button", null);
		remainingTimeLabel.text = LanguageManager.TryAndGetLocString("errdialog.underAttack.remainingTime", null);
	}

	public void Init(GameData.Faction faction, int remainingSeconds)
	{
		switch (faction)
		{
			// Factions other than these three leave the portrait sprite unchanged.
			case GameData.Faction.DWARVES:
			{
				portrait.spriteName = GameData.IconMappings.GetIcon("char_dwarf_chief");
				break;
			}
			case GameData.Faction.HUMANS:
			{
				portrait.spriteName = GameData.IconMappings.GetIcon("char_human_general");
				break;
			}
			case GameData.Faction.TEGU:
			{
				portrait.spriteName = GameData.IconMappings.GetIcon("char_tegu_elder");
				break;
			}
		}

		button.isEnabled = false;
		battleRemainingTime = remainingSeconds;
		remainingTime.text = TimeUtils.TimeDurationToString(battleRemainingTime);
	}

	public bool IsVisible()
	{
		return gameObject.activeInHierarchy;
	}

	private void Update()
	{
		DateTime now = DateTime.UtcNow;
		// lastUpdate starts at the default DateTime, so the first frame already counts one second
		// down.
		if ((now - lastUpdate).TotalMilliseconds > 1000)
		{
			battleRemainingTime--;
			remainingTime.text = TimeUtils.TimeDurationToString(Mathf.CeilToInt(battleRemainingTime), " ", "errdialog.underAttack.instant");

			// The button unlocks only after the count drops below zero. For example, Init with 2
			// shows 1, then 0, then Ready! on the third tick.
			if (battleRemainingTime < 0)
			{
				button.isEnabled = true;
				remainingTime.text = LanguageManager.TryAndGetLocString("errdialog.underAttack.ready", "Ready!");
			}

			lastUpdate = now;
		}
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		// Restarts only on the resume that follows a pause, not on the pause itself.
		if (isPaused && !pauseStatus)
		{
			OnClick();
		}

		isPaused = pauseStatus;
	}

	public void OnClick()
	{
		SceneManager.Instance.RestartGame();
	}
}
