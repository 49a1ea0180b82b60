/*
 * On click, shows the platform achievements UI, signing the local user in first when needed; the
 * sign-in result goes to ELNERO_GameCenterManager, and the UI opens only on success.
 */
using UnityEngine;

public class OpenAchievementScreen : ELNERO_MonoBehaviour 
{

    private void OnClick()
    {
        if (!Social.localUser.authenticated)
        {
            PlayerPrefs.SetInt("gc_disabled", 0);
            Social.localUser.Authenticate(SigninFinished);
        }
        else
        {
            Social.ShowAchievementsUI();
        }
    }

    private void SigninFinished(bool success)
    {
        Singleton<ELNERO_GameCenterManager>.Instance.playerAuthenticated(success);

        if (success)
        {
            Social.ShowAchievementsUI();
        }
    }
}
