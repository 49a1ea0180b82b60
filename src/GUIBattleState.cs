/*
 * Runs the battle screen's phases and countdown. Init moves from NotInitialized to Prestart, hides
 * the HUD panels and starts WaitForBattleStart. That coroutine plays any intro dialogs, shows the
 * HUD and polls until the prestart delay runs out, then calls StartCombat. EndCombat ends or
 * aborts according to the current phase. While paused, Update pushes endTime forward so the
 * countdown holds. Start must have cached hud before Init is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(BattleViewHUDManager))]
public class GUIBattleState : Singleton<GUIBattleState>
{
	public enum ControlsVisible
	{
		Warband = 0,
		Spells = 1,
		Mercs = 2,
		/// <summary>
		/// This is an alias: Nothing equals Warband, so comparisons and switches cannot tell the
		/// two apart.
		/// </summary>
		Nothing = Warband
	}

	public enum BattleState
	{
		NotInitialized = 0,
		Prestart,
		Started,
		Ended
	}

	public float RoundLength = 180.0f;
	public float CombatStartDelay = 20.0f;

	private ControlsVisible visible = ControlsVisible.Warband;
	private bool paused = false;
	/// <summary>
	/// While Prestart lasts, endTime covers the start delay plus one round. StartCombat resets it
	/// to one round from that moment.
	/// </summary>
	private float endTime = 0.0f;
	private BattleViewHUDManager hud;
	private BattleState state = BattleState.NotInitialized;

	void Start()
	{
		this.hud = this.GetComponent<BattleViewHUDManager>();
	}
	
	public void Init()
	{
		this.state = BattleState.Prestart;
		// With a delay of 20, a round of 180 and Init at t=100, endTime is 300.
		this.endTime = Time.time + this.CombatStartDelay + this.RoundLength;
		this.hud.Transition(BattleViewHUDManager.Panels.AttackInfo, BattleViewHUDManager.PanelActions.Hide);
		this.hud.Transition(BattleViewHUDManager.Panels.RealmInfo, BattleViewHUDManager.PanelActions.Hide);
		this.hud.Transition(BattleViewHUDManager.Panels.PlayerInfo, BattleViewHUDManager.PanelActions.Hide);
		this.hud.Transition(BattleViewHUDManager.Panels.RetreatButton, BattleViewHUDManager.PanelActions.Hide);
		this.hud.Transition(BattleViewHUDManager.Panels.RetreatDialogue, BattleViewHUDManager.PanelActions.Hide);
		this.hud.Transition(BattleViewHUDManager.Panels.CombatBars, BattleViewHUDManager.PanelActions.Hide);
		this.hud.Transition(BattleViewHUDManager.Panels.CompletionInfoA, BattleViewHUDManager.PanelActions.Hide);
		this.hud.Transition(BattleViewHUDManager.Panels.CompletionInfoB, BattleViewHUDManager.PanelActions.Hide);
		this.hud.Transition(BattleViewHUDManager.Panels.BattleSummaryScreen, BattleViewHUDManager.PanelActions.Hide);
		this.hud.Transition(BattleViewHUDManager.Panels.MatchAlgorithmFeedback, BattleViewHUDManager.PanelActions.Hide);

		// In match-algorithm testing, battlegrounds battles and matched real PVP battles show the
		// feedback panel with the timer frozen. StartCombat clears both.
		if ( Singleton<Tweakables>.Instance.Gameplay.matchAlgoTesting )
		{
			if( Singleton<BattleManager>.Instance.IsBattlegroundsBattle ||
				( Singleton<BattleManager>.Instance.IsRealPVPBattle &&
				  Singleton<BattleManager>.Instance.BattleTrigger == BattleTrigger.Match
				)
			)
			{
				this.paused = true;
				this.hud.Transition( BattleViewHUDManager.Panels.MatchAlgorithmFeedback, BattleViewHUDManager.PanelActions.Show ); 
			}
		}
		
		GUIWarbandBattlebar.Instance.Init();
		GUISpellBattlebar.Instance.Init();
		// Warband is the bar shown first, and its first entry is selected.
		this.visible = ControlsVisible.Warband;
		GUIWarbandBattlebar.Instance.Realign();
		GUIWarbandBattlebar.Instance.SelectFirst();

		StartCoroutine(WaitForBattleStart());
	}

	public void StartCombat()
	{
		this.endTime = Time.time + this.RoundLength;
		this.state = BattleState.Started;

		if ( Singleton<Tweakables>.Instance.Gameplay.matchAlgoTesting )
		{
			if( Singleton<BattleManager>.Instance.IsBattlegroundsBattle ||
				( Singleton<BattleManager>.Instance.IsRealPVPBattle &&
				  Singleton<BattleManager>.Instance.BattleTrigger == BattleTrigger.Match
				)
			)
			{
				this.paused = false;
				this.hud.Transition( BattleViewHUDManager.Panels.MatchAlgorithmFeedback, BattleViewHUDManager.PanelActions.Hide ); 
			}
		}

		// start the battle sim:
		BattleManager.Instance.StartCombat();
	}

	public void EndCombat()
	{
		// A Started battle ends normally. A Prestart battle is aborted and the scene goes back to
		// the realm view. In every case the phase becomes Ended.
		if (BattleManager.Instance)
		{
			if (this.state == BattleState.Started)
			{
				BattleManager.Instance.EndCombat(false);
			}
			else if (this.state == BattleState.Prestart)
			{
				BattleManager.Instance.AbortCombat();
				if (SceneManager.Instance != null)
					SceneManager.Instance.TransitionToScene(GameScene.RealmView);
			}
		}
		this.visible = ControlsVisible.Warband;
		this.state = BattleState.Ended;
	}

	void Update()
	{
		// endTime is above 0 only after Init. Adding each frame's time keeps endTime minus now
		// constant, which freezes the countdown.
		if (this.endTime > 0 && paused)
		{
			this.endTime += Time.deltaTime;
		}
	}

	public float TimeLeft()
	{
		switch (this.state)
		{
			case (BattleState.Started):
				return Mathf.Max(this.endTime - Time.time, 0.0f);
			case (BattleState.Prestart):
				// The time left before combat, limited to 0 through CombatStartDelay. With endTime
				// 300 at t=105, this gives 300-105-180 = 15.
				return Mathf.Clamp(this.endTime - Time.time - this.RoundLength, 0.0f, this.CombatStartDelay);
			case (BattleState.Ended):
				// Ended and NotInitialized both report a full round.
				return this.RoundLength;
			default:
				return this.RoundLength;
		}
	}

	public void Pause(bool pause = true)
	{
		this.paused = pause;
	}

	public ControlsVisible VisibleControls()
	{
		return visible;
	}

	public void WarbandVisibleCallback()
	{
		this.visible = ControlsVisible.Warband;
		GUISpellBattlebar.Instance.Deselect();
	}

	public void SpellVisibleCallback()
	{
		this.visible = ControlsVisible.Spells;
		GUIWarbandBattlebar.Instance.Deselect();
	}

	public void MercVisibleCallback()
	{
		this.visible = ControlsVisible.Mercs;
	}

	public bool IsStarted()
	{
		return this.state == BattleState.Started;
	}

	public BattleState GetState()
	{
		return this.state;
	}

	public IEnumerator WaitForBattleStart()
	{
		BattleManager bm = Singleton<BattleManager>.Instance;

		// Quest battles play their start dialog chain first, and other PVP battles outside FUX may
		// show the speed-bonus intro. In both cases the countdown is frozen while the dialog is
		// open.
		if (bm.CurrentQuestInfo != null)
		{
			this.paused = true;
			yield return bm.StartCoroutine(bm.RunDialogChain(bm.CurrentQuestInfo.BattleStartDialog));
			this.paused = false;
		}
		else if (bm.IsPVPBattle && !Singleton<FUXManager>.Exists())
		{
			bool hasSeenSpeedBonusIntro = PlayerPrefs.GetInt("speedBonusIntro.shown",0) != 0;
			Tweakables.PVPTimeBonus.BonusLevel[] levels = Singleton<Tweakables>.Instance.PVPSpeedBonus.levels;

			// The intro shows only once, tracked by a PlayerPrefs flag, and only if the first
			// bonus level gives a positive bonus. A fraction of 0.25 shows as 25 percent.
			if (!hasSeenSpeedBonusIntro && levels != null && levels.Length > 0 && levels[0].fraction > 0f)
			{
				Tweakables.PVPTimeBonus.BonusLevel q = levels[0];

				int percentBonus = Mathf.RoundToInt(q.fraction * 100f);
				int t = Mathf.RoundToInt(q.time);
				string colorCode = Singleton<LabelTextStyles>.Instance.GetColorStyle("color.heading.yellow").GetNGUIColorMarkup();

				this.paused = true;
				yield return bm.StartCoroutine( Singleton<DialogManager>.Instance.WaitForCallToActionDialog( Localization.Get("popup.speedBonusIntro.title"),
				                               String.Format( Localization.Get("popup.speedBonusIntro.format"), colorCode,"[-]" ,percentBonus, t )
				                               , string.Empty, "recruiter", Localization.Get("popup.speedBonusIntro.tip")) );
				this.paused = false;

				PlayerPrefs.SetInt("speedBonusIntro.shown",1);
			}
		}


		this.hud.Transition(BattleViewHUDManager.Panels.RealmInfo, BattleViewHUDManager.PanelActions.Show);
		this.hud.Transition(BattleViewHUDManager.Panels.PlayerInfo, BattleViewHUDManager.PanelActions.Show);
		this.hud.Transition(BattleViewHUDManager.Panels.CombatBars, BattleViewHUDManager.PanelActions.Show);
		// Without FUX the retreat button always appears. Under FUX it appears only when the battle
		// timer is enabled.
		if (!Singleton<FUXManager>.Exists() || Singleton<FUXManager>.Instance.FUX_ShowBattleTimer)
		{
            this.hud.Transition(BattleViewHUDManager.Panels.RetreatButton, BattleViewHUDManager.PanelActions.Show);
		}

		// Checks once per frame. StartCombat sets the phase to Started, which ends the loop.
		// EndCombat during Prestart also ends it.
		while (this.state == BattleState.Prestart)
		{
			if (this.TimeLeft() > 0)
			{
				yield return 0;
			}
			else
			{
				this.StartCombat();
			}
		}
	}
}
