/*
 * Turns combat-entity callbacks and various UI callbacks into replaceable delegate slots, so other
 * code can react to them by assigning a handler. Each public handler checks its private
 * event-backed slot and calls it only when something is assigned. The combat handlers pack their
 * arguments into a new CombatEventArgs and leave the unused fields at their defaults. The public
 * properties read and overwrite the whole slot, so assigning one replaces whatever was there, and
 * assigning null clears it. Battle end arrives through a Dispatcher subscription made in the
 * constructor rather than through a direct call.
 */
using System;
using UnityEngine;
using GarleVel.Battle;

public class FUXEventListener : ICombatEntityListener
{
	/// <summary>
	/// Shared payload for every combat slot; each handler fills only what it has. For example,
	/// OnHit sets entity, amount and entity2, while OnDeath sets only entity and leaves amount at 0
	/// and order and entity2 at null.
	/// </summary>
	public class CombatEventArgs : EventArgs
	{
		public ICombatEntity entity;
		public int amount;
		public Order order;
		public ICombatEntity entity2;
	}

	public delegate void CombatEventDelegate(object sender, CombatEventArgs args);
	/// <summary>
	/// Signature for the slots that carry no combat payload; some callers pass null as args.
	/// </summary>
	public delegate void TriggeredDelegate(object sender, EventArgs args);

	// TriggeredDelegates
	private event TriggeredDelegate onPlayerDeployDelegate;
	private event TriggeredDelegate onSpellDeployDelegate;
	private event TriggeredDelegate onItemTargetedDelegate;
	/// <summary>
	/// The backing fields are private events, so outside code combines handlers through these
	/// properties. With `x.OnPlayerDeployDelegate += h` the property is read, combined with h and
	/// written back, while a plain `=` drops earlier handlers.
	/// </summary>
	public TriggeredDelegate OnPlayerDeployDelegate { get { return this.onPlayerDeployDelegate; } set { this.onPlayerDeployDelegate = value; } }
	public TriggeredDelegate OnSpellDeployDelegate { get { return this.onSpellDeployDelegate; } set { this.onSpellDeployDelegate = value; } }
	public TriggeredDelegate OnItemTargetedDelegate { get { return this.onItemTargetedDelegate; } set { this.onItemTargetedDelegate = value; } }

	// SpecialDelegates
	private event CombatEventDelegate onHitDelegate;
	private event CombatEventDelegate onHealDelegate;
	private event CombatEventDelegate onDeathDelegate;
	private event CombatEventDelegate onOrderReceivedDelegate;
	private event CombatEventDelegate onPlanningCompleteDelegate;
	private event CombatEventDelegate onTargetDestroyedDelegate;
	private event CombatEventDelegate onBattleEndedDelegate;
	/// <summary>
	/// Same get-and-replace access as the triggered slots; these slots receive a CombatEventArgs
	/// built by the matching handler below.
	/// </summary>
	public CombatEventDelegate OnHitDelegate { get { return this.onHitDelegate; } set { this.onHitDelegate = value; } }
	public CombatEventDelegate OnHealDelegate { get { return this.onHealDelegate; } set { this.onHealDelegate = value; } }
	public CombatEventDelegate OnDeathDelegate { get { return this.onDeathDelegate; } set { this.onDeathDelegate = value; } }
	public CombatEventDelegate OnOrderReceivedDelegate { get { return this.onOrderReceivedDelegate; } set { this.onOrderReceivedDelegate = value; } }
	public CombatEventDelegate OnPlanningCompleteDelegate { get { return this.onPlanningCompleteDelegate; } set { this.onPlanningCompleteDelegate = value; } }
	public CombatEventDelegate OnTargetDestroyedDelegate { get { return this.onTargetDestroyedDelegate; } set { this.onTargetDestroyedDelegate = value; } }
	public CombatEventDelegate OnBattleEndedDelegate { get { return this.onBattleEndedDelegate; } set { this.onBattleEndedDelegate = value; } }

	// GameContextDelegate
	private event TriggeredDelegate onChangedStateDelegate;
	public TriggeredDelegate OnChangedStateDelegate { get { return this.onChangedStateDelegate; } set { this.onChangedStateDelegate = value; } }

	// GuiManagerDelegate
	private event GUIManager.BuildingSelectedDelegate onBuildingSelectedDelegate;
	public GUIManager.BuildingSelectedDelegate OnBuildingSelectedDelegate { get { return this.onBuildingSelectedDelegate; } set { this.onBuildingSelectedDelegate = value; } }

	// BuildingSelectedDialog
	private event BuildingSelectedDialog.TweenDelegate onTweenInFinishedDelegate;
	public BuildingSelectedDialog.TweenDelegate OnTweenInFinishedDelegate { get { return this.onTweenInFinishedDelegate; } set { this.onTweenInFinishedDelegate = value; } }

	// GUIDashboardButton
	private event GUIDashboardButton.OnClickDelegate onClickDelegate;
	private event GUIDashboardButton.OnClickDelegate onClickDelegate2;
	private event GUIDashboardButton.OnClickDelegate onClickDelegate3;
	private event GUIDashboardButton.OnClickDelegate onClickDelegate4;
	public GUIDashboardButton.OnClickDelegate OnClickDelegate { get { return this.onClickDelegate; } set { this.onClickDelegate = value; } }
	public GUIDashboardButton.OnClickDelegate OnClickDelegate2 { get { return this.onClickDelegate2; } set { this.onClickDelegate2 = value; } }
	public GUIDashboardButton.OnClickDelegate OnClickDelegate3 { get { return this.onClickDelegate3; } set { this.onClickDelegate3 = value; } }
	public GUIDashboardButton.OnClickDelegate OnClickDelegate4 { get { return this.onClickDelegate4; } set { this.onClickDelegate4 = value; } }

	// HUDPrefabItem
	private event HUDPrefabItem.ShowFinishedEventHandler showFinishedDelegate;
	public HUDPrefabItem.ShowFinishedEventHandler ShowFinishedDelegate { get { return this.showFinishedDelegate; } set { this.showFinishedDelegate = value; } }

	public FUXEventListener()
	{
		// The subscription is taken here and released by Unsubscribe when the owner is destroyed;
		// the dispatcher holds this listener until then, so the finalizer cannot release it.
		Dispatcher.Subscribe<BattleEndedEventArgs>(OnBattleEnded);
	}

	/// <summary>
	/// The owner calls this to remove the OnBattleEnded subscription made in the constructor; until
	/// then the dispatcher keeps calling into this listener.
	/// </summary>
	public void Unsubscribe()
	{
		Dispatcher.Unsubscribe<BattleEndedEventArgs>(OnBattleEnded);
	}
	~FUXEventListener()
	{
		Dispatcher.Unsubscribe<BattleEndedEventArgs>(OnBattleEnded);
	}
	
	/// <summary>
	/// Every forwarding handler uses this pattern: if the slot is empty the call is a no-op, which
	/// avoids invoking a null delegate.
	/// </summary>
	public void OnPlayerDeploy(object sender, EventArgs args)
	{
		if(this.onPlayerDeployDelegate != null){
			onPlayerDeployDelegate(sender, args);
		}
	}
	public void OnSpellDeploy(object sender, EventArgs args)
	{
		if(this.onSpellDeployDelegate != null){
			this.onSpellDeployDelegate(sender, args);
		}
	}
	public void OnItemTargeted(object sender, EventArgs args)
	{
		if(this.onItemTargetedDelegate != null){
			this.onItemTargetedDelegate(sender, args);
		}
	}
	
	/// <summary>
	/// Reached only through the dispatcher subscription. The BattleEndedEventArgs is not passed on,
	/// so subscribers get this listener as sender and an empty CombatEventArgs.
	/// </summary>
	private void OnBattleEnded(object sender, BattleEndedEventArgs bargs)
	{ 
		if(this.onBattleEndedDelegate!= null){
			CombatEventArgs args = new CombatEventArgs();
			this.onBattleEndedDelegate(this, args);
		}
	}
	/// <summary>
	/// The new state is not forwarded; subscribers receive this listener and null args, so they
	/// have to read the state from elsewhere.
	/// </summary>
	public void OnChangedState(GameData.GameStates state)
	{
		if(this.onChangedStateDelegate != null){
			this.onChangedStateDelegate(this, null);
		}
    }
	
    /// <summary>
    /// Forwards the selected building alone, with no sender.
    /// </summary>
    public void OnBuildingSelected(Building item)
	{
		if(this.onBuildingSelectedDelegate != null){
			this.onBuildingSelectedDelegate(item);
		}
    }
	/// <summary>
	/// Forwards to the tween-in slot with the original sender and args.
	/// </summary>
	public void OnDashboardButtonTweenFinished(object sender, EventArgs args)
	{
		if(this.onTweenInFinishedDelegate != null){
			this.onTweenInFinishedDelegate(sender, args);
		}
	}
	/// <summary>
	/// The first two click replacers pass the caller's sender and args through unchanged.
	/// </summary>
	public void OnClickReplacer(object sender, EventArgs args)
	{
		if(this.onClickDelegate != null){
			this.onClickDelegate(sender, args);
		}
	}
	public void OnClickReplacer2(object sender, EventArgs args)
	{
		if(this.onClickDelegate2 != null){
			this.onClickDelegate2(sender, args);
		}
	}
	/// <summary>
	/// The parameterless replacers send this listener as sender with null args.
	/// </summary>
	public void OnClickReplacer3()
	{
		if(this.onClickDelegate3 != null){
			this.onClickDelegate3(this, null);
		}
	}
	public void OnClickReplacer4()
	{
		if(this.onClickDelegate4 != null){
			this.onClickDelegate4(this, null);
		}
	}
	public void OnShowFinished(object sender, EventArgs args)
	{
		if(this.showFinishedDelegate != null){
			this.showFinishedDelegate(sender, args);
		}
	}
	
    /// <summary>
    /// The damage goes into amount and the aggressor into entity2; order stays null.
    /// </summary>
    public void OnHit(ICombatEntity entity, int damage, ICombatEntity aggressor)
	{
		if(this.onHitDelegate != null){
			CombatEventArgs args = new CombatEventArgs();
			args.entity = entity;
			args.amount = damage;
			args.entity2 = aggressor;
			this.onHitDelegate(this, args);
		}
    }
    /// <summary>
    /// The heal amount goes into amount; entity2 and order stay null.
    /// </summary>
    public void OnHeal(ICombatEntity entity, int healAmout)
	{
		if(this.onHealDelegate != null){
			CombatEventArgs args = new CombatEventArgs();
			args.entity = entity;
			args.amount = healAmout;
			this.onHealDelegate(this, args);
		}
    }
    public void OnDeath(ICombatEntity entity)
	{
		if(this.onDeathDelegate != null){
			CombatEventArgs args = new CombatEventArgs();
			args.entity = entity;
			this.onDeathDelegate(this, args);
		}
    }
    /// <summary>
    /// Only entity and order are set; amount stays 0.
    /// </summary>
    public void OnOrderReceived(ICombatEntity entity, Order order)
	{
		if(this.onOrderReceivedDelegate != null){
			CombatEventArgs args = new CombatEventArgs();
			args.entity = entity;
			args.order = order;
			this.onOrderReceivedDelegate(this, args);
		}
    }
    /// <summary>
    /// The planned actions list is not copied into the args, so subscribers see only the entity and
    /// the order.
    /// </summary>
    public void OnPlanningComplete(ICombatEntity entity, Order order, ELNERO_List<BattleAction> actions)
	{
		if(this.onPlanningCompleteDelegate != null){
			CombatEventArgs args = new CombatEventArgs();
			args.entity = entity;
			args.order = order;
			this.onPlanningCompleteDelegate(this, args);
		}
    }
    /// <summary>
    /// The attacker goes into entity and the destroyed target into entity2.
    /// </summary>
    public void OnTargetDestroyed(ICombatEntity fromEntity, ICombatEntity destroyedEntity)
	{
		if(this.onTargetDestroyedDelegate != null){
			CombatEventArgs args = new CombatEventArgs();
			args.entity = fromEntity;
			args.entity2 = destroyedEntity;
			this.onTargetDestroyedDelegate(this, args);
		}
    }
	
	
	/// <summary>
	/// The remaining interface callbacks have no slot and do nothing.
	/// </summary>
	public void OnDeployed(ICombatEntity entity){}
	public void OnAttackStarted(ICombatEntity entity, ICombatEntity target){}
	public void ChangeCharge(ICombatEntity entity, int charge){}
	public void OnTemporaryEffectApplied(ICombatEntity entity, TemporaryEffect effect){}
	public void OnTemporaryEffectReverted(ICombatEntity entity, TemporaryEffect effect){}
}
