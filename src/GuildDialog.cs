/*
 * Hosts three guild panels behind a row of tabs: the player's own guild, the create/edit form and
 * the list of all guilds. Show lays out the tabs from the player's guild membership first, then
 * opens the player's guild if they have one and the guild list otherwise. Each Show* method
 * disables its own tab and activates only its own panel, so exactly one panel is visible at a
 * time.
 */
using UnityEngine;

public class GuildDialog : HUDPrefabItem 
	{

	public GuildDetailsView 		guildDetailsViewPrefab;

	public UITable					tabTable;

	public ELNERO_UIButton				myGuildTab;
	public ELNERO_UILabel				myGuildTabLabel;
	public GameObject				myGuildViewParent;
	private GuildDetailsView		_myGuildView;
	/// <summary>
	/// Built on first read and reused after that: the prefab copy is parented under
	/// myGuildViewParent with its local transform reset, so turning that parent on or off shows or
	/// hides it.
	/// </summary>
	private GuildDetailsView		myGuildView
	{
		get
		{
			if (_myGuildView == null)
			{
				GuildDetailsView guildView = (GuildDetailsView)GameObject.Instantiate(guildDetailsViewPrefab);
				guildView.transform.parent = myGuildViewParent.transform;
				guildView.transform.LocalPRSReset();
				guildView.Setup(this, myGuildViewParent.transform);
				guildView.gameObject.SetActive(true);
				_myGuildView = guildView;
			}
			return _myGuildView;
		}
	}

	public ELNERO_UIButton				editGuildTab;
	public ELNERO_UILabel				editGuildTabLabel;
	public GuildDialogEditView		editGuildView;

	public ELNERO_UIButton				allGuildsTab;
	public ELNERO_UILabel				allGuildsTabLabel;
	public GuildDialogAllGuildsView	allGuildsView;

	public ELNERO_UIButton				settingsButton;

	// Show
	// Override to set up view when dialog is displayed
	public override void Show()
		{
		base.Show();

		RefreshTabs();

		if (PlayerDataManager.Instance.IsInGuild())
			ShowMyGuild();
		else
			ShowAllGuilds();
		}

	public void RefreshTabs()
		{
		// Outside a guild the edit tab serves as the create tab. Inside one it is relabelled and
		// shown only when CanEditGuild allows it.
		if (PlayerDataManager.Instance.IsInGuild())
			{
			settingsButton.gameObject.SetActive(Tweakables.Instance.UI.enableGuildOptionsButton);
			myGuildTab.gameObject.SetActive(true);

			editGuildTabLabel.text = LanguageManager.TryAndGetLocString("guild.editGuild", "Edit Guild");
			editGuildTab.gameObject.SetActive(PlayerDataManager.Instance.CanEditGuild());
			}
		else
			{
			settingsButton.gameObject.SetActive(false);
			myGuildTab.gameObject.SetActive(false);

			editGuildTabLabel.text = LanguageManager.TryAndGetLocString("guild.createGuild", "Create Guild");
			editGuildTab.gameObject.SetActive(true);
			}

		// Reposition after toggling tabs so that hidden tabs leave no gap in the row.
		tabTable.Reposition();
		}

	public void ShowMyGuild()
		{
		// The tab of the panel being shown is disabled to mark it as the current one.
		myGuildTab.isEnabled = false;
		editGuildTab.isEnabled = true;
		allGuildsTab.isEnabled = true;

		myGuildViewParent.gameObject.SetActive(true);
		editGuildView.gameObject.SetActive(false);
		allGuildsView.gameObject.SetActive(false);

		// Reads Guild.id directly, so this path needs the player to be in a guild, as Show checks.
		myGuildView.Show(PlayerDataManager.Instance.Guild.id, GuildDetailsView.MemberListMode.DEFAULT);
		}

	public void ShowEditGuild()
		{
		myGuildTab.isEnabled = true;
		editGuildTab.isEnabled = false;
		allGuildsTab.isEnabled = true;

		myGuildViewParent.gameObject.SetActive(false);
		editGuildView.gameObject.SetActive(true);
		allGuildsView.gameObject.SetActive(false);

		editGuildView.Show();
		}

	public void ShowAllGuilds()
		{
		myGuildTab.isEnabled = true;
		editGuildTab.isEnabled = true;
		allGuildsTab.isEnabled = false;

		myGuildViewParent.gameObject.SetActive(false);
		editGuildView.gameObject.SetActive(false);
		allGuildsView.gameObject.SetActive(true);

		allGuildsView.Show();
		}

	public void SettingsButtonClicked()
		{
		ContextMenuDisplay.Instance.Hide();
		Manager.Transition(RealmViewHUDManager.Panels.GuildOptionsDialog, RealmViewHUDManager.PanelActions.Show);
		}

	} // end class
