/*
 * Shows one guild row in the all-guilds list. SetGuild stores the guild, turns on the highlighted
 * background when it is the player's own guild, and fills the rank, name, member count, crest,
 * faction icon and points. ShowDetailsClicked then opens the guild details dialog for the stored
 * guild through the view's HUD manager.
 */
using System;using GameData;
using UnityEngine;
using GarleVel.Utils;

public class GUIGuildCard : ELNERO_MonoBehaviour
{
	public GuildDialogAllGuildsView view;
	public ELNERO_UILabel rankLabel;
	public ELNERO_UILabel nameLabel;
	public ELNERO_UILabel memberCountLabel;
	public UISprite crestIcon;
	public UISprite factionIcon;
	public ELNERO_UILabel pointsLabel;
	public UISprite currentPlayerBG;
	public UISprite defaultBG;
	private GameData.GuildData guild;
	
	/// <summary>
	/// Write-only: exactly one of the two backgrounds is active.
	/// </summary>
	public bool CurrentPlayer
	{
		set
		{
			currentPlayerBG.gameObject.SetActive(value);
			defaultBG.gameObject.SetActive(!value);
		}
	}

	public void Reset()
	{
		this.guild = null;
	}
	
	public void SetGuild(GuildData guild)
	{
		Reset();
		
		this.guild = guild;

		CurrentPlayer = PlayerDataManager.Instance.IsInGuild() && PlayerDataManager.Instance.Guild.id == guild.id;

		rankLabel.text = guild.rank.ToString();
		nameLabel.text = guild.name;
		// The count is formatted as current/max, such as "12/30", and placed into the localized
		// "guild.members" text.
		memberCountLabel.text = string.Format(Localization.Get("guild.members"), string.Format("{0}/{1}", guild.GetMemberCount(), guild.maxSize));
		crestIcon.spriteName = guild.icon;
		factionIcon.spriteName = GetFactionSprite(guild.faction);
		pointsLabel.text = Text.FormatInteger(guild.GetPoints());
	}

	/// <summary>
	/// Only the three listed factions have an icon; any other faction logs an error and gets an
	/// empty sprite name.
	/// </summary>
	public string GetFactionSprite(Faction f)
	{
		switch (f)
		{
		case Faction.HUMANS: 
			return "FindAMatch_Human";
		
		case Faction.DWARVES:
			return "FindAMatch_Dwarf";
		
		case Faction.TEGU: 
			return "FindAMatch_Tegu";
	
		default:
			Debug.LogError("no icon for faction " + f.ToString());
			return string.Empty;			
		}
	}
	
	public void ShowDetailsClicked()
	{
		RealmViewHUDManager manager = this.view.guildDialog.Manager;
		
		GuildDetailsDialog dialog = manager.GetPanel(RealmViewHUDManager.Panels.GuildDetailsDialog) as GuildDetailsDialog;
		if( dialog != null ) {
			dialog.mode = GuildDetailsView.MemberListMode.DEFAULT;
			// The mode and guild id are set before the Show transition is requested.
			dialog.GuildId = guild.id;
			manager.Transition(RealmViewHUDManager.Panels.GuildDetailsDialog, RealmViewHUDManager.PanelActions.Show);			
		} else {
			Debug.LogError("Couldn't set up and show Guild Details Dialog");
		}
	}
}
