using UnityEngine;

public class GuildDetailsDialog : HUDPrefabItem
{
	/**
	* Object that will be instantiated as a child of guildViewParent the first time the view is needed.
	*/
    public GuildDetailsView guildDetailsViewPrefab;

    /// <summary>
    /// The parent containing the scroller and all cards
    /// </summary>
    public GameObject guildViewParent;

    public UISprite backPanel;
    public ELNERO_UILabel titleLabel;

    [HideInInspector]
    public string GuildId;
    [HideInInspector]
    public GuildDetailsView.MemberListMode mode;

    private GuildDetailsView _guildView;

    /// <summary>
    /// Created on first access from the prefab and parented under guildViewParent, so it is
    /// destroyed together with this dialog.
    /// </summary>
    private GuildDetailsView guildView
    {
        get
        {
            if (_guildView == null)
            {
                // Create the guild details view
                GuildDetailsView gls = (GuildDetailsView)GameObject.Instantiate(guildDetailsViewPrefab);

                //Attach the GuildDetailsView object to its parent.
                //Manage the parenting of this object since it is controlled outside of this gui's prefab.
                //This object will be automatically destroyed when the prefab is destroyed
                gls.transform.parent = guildViewParent.transform;
                // Clears the local position, rotation and scale taken on during instantiation so
                // the view sits at the parent's origin.
                gls.transform.LocalPRSReset();
                gls.Setup(this, guildViewParent.transform);
                gls.gameObject.SetActive(true);

                _guildView = gls;
            }
            return _guildView;
        }
    }

    //--------------------------------------
    // Events
    //--------------------------------------
    public override void Show()
    {
        // The back panel stays hidden while the show transition runs and is turned on again in
        // OnShowFinished.
        backPanel.gameObject.SetActive(false);

        base.Show();

        // The title follows the mode, so the same dialog serves details, boot, successor, message,
        // leader and donate lists.
        titleLabel.text = LanguageManager.TryAndGetString(mode, null);

        // Callers must set GuildId before showing; without it the title is updated but no view is
        // created or refreshed.
        if (string.IsNullOrEmpty(GuildId))
        {
            Debug.LogError("Guild ID not set");
            return;
        }

        guildView.Show(GuildId, mode);
    }

    public override void OnShowFinished()
    {
        base.OnShowFinished();

        backPanel.gameObject.SetActive(true);
    }
}
