/*
 * Event-argument payloads, each a subclass of EventArgs that carries public, writable fields
 * describing one game or UI event, such as battlegrounds messages, faction switches, replays,
 * inventory use and guild actions. Most classes fill their fields in the constructor and do no
 * checking, so null strings, lists and objects pass straight through. ViewReplayEventArgs has no
 * constructor, and its fields must be set one by one after creation. A few classes carry no data
 * at all.
 */
using System;

/// <summary>
/// Describes a battlegrounds message for one faction: a title, a body that may be formatted with
/// bodyFormatArgs, an optional call-to-action text and panel, a passive flag, and a time window in
/// which it applies.
/// </summary>
public class BattlegroundsMessageEventArgs : EventArgs
{
    public GameData.Faction faction;
	public string title, body, ctaText;
	public RealmViewHUDManager.Panels ctaPanel;
	public object[] bodyFormatArgs;
    public bool isPassive;

    // the defaults impose no time requirement that prevents the message from showing up
    public DateTime startTime = DateTime.MinValue;
    public DateTime endTime = DateTime.MaxValue;

	/// <summary>
	/// The message parameter is stored as body and args as bodyFormatArgs; the shorter constructors
	/// below all chain into this one.
	/// </summary>
	public BattlegroundsMessageEventArgs(GameData.Faction faction, string title, string message, string ctaText, RealmViewHUDManager.Panels ctaPanel, bool passiveMsg, DateTime startTime, DateTime endTime, object[] args)
	{
        this.faction = faction;
		this.title = title;
		this.body = message;
		this.ctaText = ctaText;
		this.ctaPanel = ctaPanel;
		this.bodyFormatArgs = args;
        this.isPassive = passiveMsg;
        this.startTime = startTime;
        this.endTime = endTime;
	}

    /// <summary>
    /// Chains with no call-to-action text, Panels.None, not passive and null format args.
    /// </summary>
    public BattlegroundsMessageEventArgs(GameData.Faction faction, string title, string message, DateTime startTime, DateTime endTime) : this(faction, title, message, null, RealmViewHUDManager.Panels.None, false, startTime, endTime, null) {}
    /// <summary>
    /// If a call passes only the five leading arguments, C# picks the overload above, not this one,
    /// so bodyFormatArgs ends up null rather than an empty array; one or more extra arguments
    /// select this overload.
    /// </summary>
    public BattlegroundsMessageEventArgs(GameData.Faction faction, string title, string message, DateTime startTime, DateTime endTime, params object[] args) : this(faction, title, message, null, RealmViewHUDManager.Panels.None, false, startTime, endTime, args) {}
    /// <summary>
    /// Same as the five-argument overload, except the caller sets the passive flag.
    /// </summary>
    public BattlegroundsMessageEventArgs(GameData.Faction faction, string title, string message, bool isPassive, DateTime startTime, DateTime endTime) : this(faction, title, message, null, RealmViewHUDManager.Panels.None, isPassive, startTime, endTime, null) {}
}

public class BGRewardClaimSuccessEventArgs : EventArgs
{
    public GameData.BattlegroundsTileInstance instance;

    public BGRewardClaimSuccessEventArgs(GameData.BattlegroundsTileInstance instance)
    {
        this.instance = instance;
    }
}

public class ChatMessagePostedEventArgs : EventArgs
{
	public string room;
	public ChatMessagePostedEventArgs(string room)
	{
		this.room = room;
	}
}

public class ChatMessageReportedEventArgs : EventArgs
{
	public string room, reason;
	public ChatMessageReportedEventArgs(string room, string reason)
	{
		this.room = room;
		this.reason = reason;
	}
}

public class BGDifficultyChangedEventArgs : EventArgs
{
	/// <summary>
	/// The value before and after the change; both are stored as given, even if they are equal.
	/// </summary>
	public GameData.BattlegroundsDifficulty prevDiff, newDiff;

    public BGDifficultyChangedEventArgs(GameData.BattlegroundsDifficulty oldVal, GameData.BattlegroundsDifficulty newVal)
    {
        this.prevDiff = oldVal;
		this.newDiff = newVal;
    }
}

public class BGBattleTriggeredEventArgs : EventArgs
{
	public GameData.BattlegroundsCombatData instance;

    public BGBattleTriggeredEventArgs(GameData.BattlegroundsCombatData combatInstance)
    {
		instance = combatInstance;
    }
}

public class BGVotePlacedEventArgs : EventArgs
{
	public int votes;

    public BGVotePlacedEventArgs(int votesPlaced)
    {
		votes = votesPlaced;
    }
}

public class BGSwitchFactionEventArgs : EventArgs
{
    public GameData.Faction oldFaction, newFaction;
    /// <summary>
    /// The cost and the count of earlier switches are stored as the caller passes them; nothing
    /// here computes them.
    /// </summary>
    public int cost, numPastSwitches;
    public bool confirmed;

    public BGSwitchFactionEventArgs(GameData.Faction oldFaction, GameData.Faction newFaction, int cost, int numPastSwitches, bool confirmed)
    {
        this.oldFaction = oldFaction;
        this.newFaction = newFaction;
        this.cost = cost;
        this.numPastSwitches = numPastSwitches;
        this.confirmed = confirmed;
    }
}

public class BGSelectFactionEventArgs : EventArgs
{
    /// <summary>
    /// Undefined is the first member, so it is the enum's default value of zero.
    /// </summary>
    public enum Choice { Undefined, Switch, PlayAs };

    public BGSelectFactionEventArgs.Choice choice;

    public BGSelectFactionEventArgs(Choice c)
    {
        choice = c;
    }
}

public class BGRankChangeEventArgs : EventArgs
{
    public int rank;

    public BGRankChangeEventArgs(int newRank)
    {
        rank = newRank;
    }
}

public class ViewReplayEventArgs : EventArgs
{
	/// <summary>
	/// A new instance starts with type Undefined, null ids, false flags and zero stars until the
	/// caller sets the fields.
	/// </summary>
	public enum ReplayType { Undefined, Offense, Defense };

	public ViewReplayEventArgs.ReplayType type;
	public string battleId, opposingRealmId;
	public bool pvpBattle, bgBattle;
	public int stars;
}

public class RewardClaimedEventArgs : EventArgs
{
    public GameData.PlayerRealmReward reward;

    public RewardClaimedEventArgs(GameData.PlayerRealmReward reward)
    {
        this.reward = reward;
    }
}

/// <summary>
/// Carries no data; handlers only learn that the inventory changed and must read the new state
/// themselves.
/// </summary>
public class InventoryUpdatedEventArgs :EventArgs
{
    public InventoryUpdatedEventArgs(){}
}

public class InventoryItemUsedEventArgs : EventArgs
{
    public GameData.RealmInventoryItem item;
    public int qty;

    public InventoryItemUsedEventArgs(GameData.RealmInventoryItem item, int qty)
    {
        this.item = item;
        this.qty = qty;
    }
}

/// <summary>
/// Signal-only, like InventoryUpdatedEventArgs and GuildLeftEventArgs.
/// </summary>
public class GuildCreatedEventArgs : EventArgs
{
    public GuildCreatedEventArgs()
    {
    }
}

public class GuildJoinRequestHandledEventArgs : EventArgs
{
    public GameData.LeaderJoinDecision decision;
    public string requesterPlayerId;

    public GuildJoinRequestHandledEventArgs(GameData.LeaderJoinDecision decision, string requesterPlayerId)
    {
        this.decision = decision;
        this.requesterPlayerId = requesterPlayerId;
    }
}

public class GuildLeftEventArgs : EventArgs
{
    public GuildLeftEventArgs(){}
}

public class GuildKickedEventArgs : EventArgs
{
    public GameData.GuildMemberData receiver;

    public GuildKickedEventArgs(GameData.GuildMemberData receiver)
    {
        this.receiver = receiver;
    }
}

public class GuildPrivateMessageSentEventArgs : EventArgs
{
    public GameData.GuildMemberData receiver;
    public string message;

    public GuildPrivateMessageSentEventArgs(GameData.GuildMemberData receiver, string message)
    {
        this.receiver = receiver;
        this.message = message;
    }
}

public class GuildUnitsDonatedEventArgs : EventArgs
{
    public GameData.GuildMemberData receiver;
    /// <summary>
    /// The list is stored by reference, so later changes the caller makes to it are visible to
    /// handlers.
    /// </summary>
    public System.Collections.Generic.List<GameData.UnitInstance> units;

    public GuildUnitsDonatedEventArgs(GameData.GuildMemberData receiver, System.Collections.Generic.List<GameData.UnitInstance> units)
    {
        this.receiver = receiver;
        this.units = units;
    }
}
