/*
 * Drives one achievement row in the UI. Setup fills labels, stars, progress and claim state from
 * the template, the level and the player account. ClaimReward starts a coroutine that sends a
 * claim request, shows an in-progress dialog while it runs, and then either credits crystals and
 * XP locally and moves to the next level, or re-enables the button and waits for the user to
 * dismiss an error dialog. Clear resets every widget and is used on Awake and when no template is
 * given.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameData;


public class GUIAchievement : ELNERO_MonoBehaviour 
{

    public ELNERO_UILabel achievementName;
    public ELNERO_UILabel achievementDesc;
    public UISprite star1;
    public UISprite star2;
    public UISprite star3;
    public UITweener[] starTweeners;
    public ELNERO_UILabel xpLabel;
    public UISlider progressBar;
    public UISprite progressBarOverlay;
    public ELNERO_UILabel progressLabel;
    public ELNERO_UIButton claimButton;
    public ELNERO_UILabel claimCrystalAmount;
    public GameObject claimedLabel;

    /// <summary>
    /// Used both as an index into template.achievementLevels and as the level number passed to the
    /// account checks and the claim request.
    /// </summary>
    private int level;
    private GameData.AchievementTemplate _template;
    public GameData.AchievementTemplate template
    {
        get { return _template; }
        private set { _template = value; }
    }

    /// <summary>
    /// Clears the row on wake so no placeholder text or stars show before Setup is called.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        Clear();
    }

    public void Setup(GameData.AchievementTemplate template, int level)
    {
        this.template = template;
        this.level = level;
        if(template == null)
        {
            Clear();
            return;
        }

        GarleVel.Player.PlayerAccount account = PlayerDataManager.Instance.GetAccount();
        GameData.AchievementLevelInfo achievementLevel = template.achievementLevels[level];

        claimButton.isEnabled = false;

        achievementName.text = achievementLevel.title;
        achievementDesc.text = achievementLevel.description;
        xpLabel.text = achievementLevel.xpReward.ToString();
        claimCrystalAmount.text = achievementLevel.crystalReward.ToString();


        // Each star shows whether the account has claimed level 1, 2 or 3, independent of the
        // level this row displays.
        if (account.ClaimedAchievement(template, 1))
        {
            star1.gameObject.SetActive(true);
        }
        else
        {
            star1.gameObject.SetActive(false);
        }
        if (account.ClaimedAchievement(template, 2))
        {
            star2.gameObject.SetActive(true);
        }
        else
        {
            star2.gameObject.SetActive(false);
        }
        if (account.ClaimedAchievement(template, 3))
        {
            star3.gameObject.SetActive(true);
        }
        else
        {
            star3.gameObject.SetActive(false);
        }

        int statValue = 0;
        if(account.stats.ContainsKey(template.statKey))
        {
            statValue = account.stats.GetInt(template.statKey);
        }

        // The claim button is enabled only when the account has reached the displayed level;
        // otherwise the label shows progress, e.g. 5/20.
        if(account.HasAchievement(template, this.level))
        {
            progressLabel.text = Localization.Get("achievehud.complete");
            claimButton.isEnabled = true;
        }
        else
        {
            progressLabel.text = statValue + "/" + achievementLevel.requiredValue;
            claimButton.isEnabled = false;
        }

        // Once level 3 is claimed, the claim button is hidden and the claimed label shown.
        if(account.ClaimedAchievement(template, 3))
        {
            claimButton.gameObject.SetActive(false);
            claimedLabel.SetActive(true);
        }
        else
        {
            claimButton.gameObject.SetActive(true);
            claimedLabel.SetActive(false);
        }

        // Fill is the stat divided by the requirement: a stat of 5 against a requiredValue of 20
        // gives 0.25.
        progressBar.value = (((float)statValue)/((float)achievementLevel.requiredValue))*1.0f;

        if (statValue == 0)
        {
            progressBarOverlay.gameObject.SetActive(false);
        }
        else
        {
            progressBarOverlay.gameObject.SetActive(true);
        }
    }

    public void ClaimReward()
    {
        // Disabling first keeps a second click from sending another request while this one is
        // pending.
        claimButton.isEnabled = false;
        StartCoroutine(DoClaimReward());
    }
    private IEnumerator DoClaimReward()
    {
        ErrorSystemManager.Instance.ShowInProgressDialog( Localization.Get("errdialog.achieve.inprogress.title"), 
                                                          Localization.Get("errdialog.achieve.inprogress.msg"));

        // The level, and the crystal reward for that level, go into the request.
        using( ClaimAchievementAwardRequest claimedAchievement = new ClaimAchievementAwardRequest(template.id, level, template.achievementLevels[level].crystalReward) )
        {
            claimedAchievement.SendToServer();
            // Polls once per frame until the request completes.
            while( !claimedAchievement.IsComplete )
                yield return null;

            ErrorSystemManager.Instance.HideInProgressDialog();
        
            // A missing response counts as failure. The forceAchievementClaimError tweakable also
            // forces the failure branch even when the server succeeded.
            bool success = claimedAchievement.response != null && claimedAchievement.response.success;
            if(success && !Singleton<Tweakables>.Instance.Errors.forceAchievementClaimError)
            {
                //update crystal balance
                PlayerDataManager.Instance.GetAccount().UpdateCrystalBalance(PlayerDataManager.Instance.GetAccount().GetCrystalBalance() + template.achievementLevels[level].crystalReward);

                //update XP
                PlayerDataManager.Instance.GetActiveRealm().EarnXP(template.achievementLevels[level].xpReward, XPSource.Achievement);

                Dispatcher.FireEvent<AchievementClaimedEventArg>(this, new AchievementClaimedEventArg(template, level));

                // The crystal balance and XP above are updated locally from the template values,
                // not from the response.
                SetClaimedAndDisplayNext();
            }
            else
            {
                // Re-enabled so the user can retry after the error.
                claimButton.isEnabled = true;

                Debug.LogError("Cloud not claim reward: " + claimedAchievement.GetErrorMessage() );
                Coroutine<bool> userActionResult = this.StartCoroutine<bool>( ErrorSystemManager.Instance.ShowAcknowledgementDialog( LanguageManager.TryAndGetLocString("errdialog.achieve.error.title"), LanguageManager.TryAndGetLocString("errdialog.achieve.error.msg"), LanguageManager.TryAndGetLocString("errdialog.achieve.error.button"),true) );
                // Waits until the acknowledgement dialog is dismissed before the coroutine ends.
                yield return userActionResult.coroutine;
            }
        }
    }

    /// <summary>
    /// Marks the level claimed on the local account, plays that level's star, then shows the next
    /// level. Level is capped at 3, so claiming level 3 redraws level 3, where Setup hides the
    /// claim button.
    /// </summary>
    private void SetClaimedAndDisplayNext()
    {
        PlayerDataManager.Instance.GetAccount().SetClaimedAchievement(template, level);
        ShowStarAnimation(level);
        level++;
        if( level > 3 )
            level = 3;
        Setup(template, level);
    }

    private void ShowStarAnimation(int level)
    {
        // Star tweeners are zero-based, so level 2 plays starTweeners[1].
        int starIndex = level-1;

        UITweener tween = starTweeners[starIndex];
        tween.ResetToBeginning();
        
        SoundManager.PlaySoundAndForget("RV_Resource_Collection_Crystal");

        if( !tween.gameObject.activeInHierarchy ) 
            tween.gameObject.SetActive( true );
        
        tween.PlayForward();
    }

    private void Clear()
    {
        claimButton.isEnabled = false;

        achievementName.text = string.Empty;
        achievementDesc.text = string.Empty;
        xpLabel.text = string.Empty;
        claimCrystalAmount.text = string.Empty;
        star1.gameObject.SetActive(false);
        star2.gameObject.SetActive(false);
        star3.gameObject.SetActive(false);
        progressLabel.text = string.Empty;
        claimButton.gameObject.SetActive(true);
        claimedLabel.SetActive(false);
        progressBar.value = 0f;
        progressBarOverlay.gameObject.SetActive(false);
    }
}
