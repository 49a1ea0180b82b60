using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using GarleVel.Utils;
using GarleVel.Player;
using GarleVel.Realm;

public class MailHelper
{
	///<summary>
	/// Creates an attachement containing all of the playerprefs
	/// Player Realm data
	/// plus the stuff in details.
	/// used account and 'active' realm (actively lets the user edit their faction/stronghold type for buns)
	///</summary>
	public static string CreatePlayerDumpAttachement (AttributeMap details, PlayerAccount account, Realm playerRealm)
	{
		// Account and realm data go under the keys "_a" and "_cr". They are RC4-encrypted only
		// when GameConfig allows it, otherwise they are stored as plain JSON.
		IDictionary<string, object> file = new Dictionary<string, object>();

		// The caller's map is changed in place when one is passed.
		if (details == null) details = new AttributeMap ();
		details ["clientVersion"] = CurrentBundleVersion.version;
		details ["contentVersion"] = NetworkManager.Instance.VersionInfo.ContentVersion;
		details ["serverVersion"] = NetworkManager.Instance.VersionInfo.ServerVersion;
		details ["gameDataVersion"] = NetworkManager.Instance.VersionInfo.GameDataContentVersion;
		details ["UUID"] = SystemInfo.deviceUniqueIdentifier;
		details ["timestamp"] = DateTime.UtcNow;

		AttributeMap device = new AttributeMap ();
		device ["type"] = SystemInfo.deviceType;
		device ["name"] = SystemInfo.deviceName;
		device ["model"] = SystemInfo.deviceModel;
		device ["memory"] = SystemInfo.systemMemorySize;
		device ["os"] = SystemInfo.operatingSystem;
		device ["network"] = Application.internetReachability.ToString ();

		// The device map is stored in its encoded form, not as a nested AttributeMap.
		details ["device"] = device.Encode ();

		if (account != null)
		{
			details["playerId"] = account.id;

			details["facebook"] = account.HasIdentity (GamePlatform.Facebook);
			details["gamecenter"] = account.HasIdentity (GamePlatform.GameCenter);

			details["gameName"] = account.name;
			details["playerSince"] = account.creationDate.ToString();

			string accountInfo = string.Empty;
			if(GameConfig.CanEncryptIssueEmailData())
			{
				accountInfo = RC4Helper.encrypt("ISSUE_DATA_KEY_PLACEHOLDER", MiniJSON.Json.Serialize (account.Encode ()));
			}
			else
			{
				accountInfo = MiniJSON.Json.Serialize (account.Encode ());
			}
			//account info
			file["_a"] = accountInfo;
		}

		if (playerRealm != null && playerRealm.data != null)
		{
			details["realm"] = playerRealm.id;
			
			details["trophies"] = playerRealm.data.score;

			string realmInfo = string.Empty;
			if(GameConfig.CanEncryptIssueEmailData())
			{
				realmInfo = RC4Helper.encrypt("ISSUE_DATA_KEY_PLACEHOLDER", MiniJSON.Json.Serialize (playerRealm.data.Encode ()));
			}
			else
			{
				realmInfo = MiniJSON.Json.Serialize (playerRealm.data.Encode ());
			}
			file["_cr"] = realmInfo;
		}
		file["details"] = details.Encode ();

		IDictionary<string, object> prefsDict = new Dictionary<string, object> ();
		// Only keys listed in PlayerPrefsKeys.AllKeys are included, each read as a string.
		foreach (string key in GameData.PlayerPrefsKeys.AllKeys)
		{
			if(PlayerPrefs.HasKey(key))
			{
				prefsDict[key] = PlayerPrefs.GetString(key);
			}
		}
		file ["prefs"] = prefsDict;
        string content = MiniJSON.Json.Serialize(file);
        return content;
    }

    /// <summary>
    /// Prompts for issue email. Abstracted out to not use an EmailManager so none of the Bug Report and Give Feedback code has
    /// to change.
    /// </summary>
    public static IEnumerator PromptForIssueEmail(string subject, Realm activeRealm, AttributeMap context, 
        Action onFinished = null)
    {
        // Waiting one frame keeps the JSON building out of the caller's current frame.
        yield return null; // yield to not kill performance of Update loop

        PlayerAccount acct = null;
        if(PlayerDataManager.Exists())
        {
            acct = PlayerDataManager.Instance.GetAccount();
            // The caller's realm takes priority; the active realm is only used as a fallback.
            if(activeRealm == null)
            {
                activeRealm = PlayerDataManager.Instance.GetActiveRealm();
            }
        }

        bool useEmailComposer = false;
        
        subject = string.Format("{0}{1}{2}", subject, 
                                acct == null? string.Empty : " - Player: ", 
                                acct == null? string.Empty : acct.name);
        string attachment = CreatePlayerDumpAttachement(context, acct, activeRealm);
        
        if (useEmailComposer)
        {
        }
        else
        {
            // Build out the default text field
            StringBuilder sb = new StringBuilder();
            sb.Append("<p>").Append("Please write your message here...").Append("</p>");
            sb.Append("<p>").Append("--------------------------------------------------").Append("</p>");

            // Pass along to the Do Not Delete as well... we should be able to catch this in one more way. :)
            sb.Append("Do Not Delete This").Append("<br/>");
            // The attachment JSON goes straight into the body, so it goes out to the mail client
            // inside the mailto URL.
            sb.Append(attachment).Append("<br/>");

            sb.Append("<p>").Append("--------------------------------------------------").Append("</p>");
            string body = sb.ToString();

            // EscapeUriString does not escape '&' or '?', so a subject or body containing them can
            // split the query string.
            string emailUrl = string.Format("mailto:{0}?subject={1}&body={2}", "support@studio.example", 
                Uri.EscapeUriString(subject), Uri.EscapeUriString(body));
                
            Application.OpenURL(emailUrl);

            // Called right after the mail client is opened, not after the mail is sent.
            if (onFinished != null)
            {
                onFinished();
            }
        }
    }

    private static void HandlemailComposerFinishedEvent(string result)
    {
    }

    /// <summary>
    /// Local class/struct to show how we want to do this
    /// </summary>
    private class HandlemailComposerFinishedAction
    {
        private readonly Action action;

        public HandlemailComposerFinishedAction(Action act)
        {
            this.action = act;
        }

        public void OnComposerFinished(string result)
        {
            action();
        }
    }
}
