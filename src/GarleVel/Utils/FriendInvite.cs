/*
 * Sends friend invitations by Facebook app request or Android SMS. Each call builds a short-lived
 * FriendInvite whose coroutine runs on the sender MonoBehaviour. After an attempt it fires an
 * InviteSentEventArgs through Dispatcher, carrying the channel, a recipient count and the screen
 * name. The message and title fall back to localized defaults when they are not supplied.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Prime31;
using System;

namespace GarleVel.Utils
{
	public class FriendInvite
	{
		private ELNERO_MonoBehaviour sender;
		private string title;
		private string message;
		private ScreenNames screenName;
		
		/// <summary>
		/// The constructor is private, so instances only come from InviteFriends, which builds one
		/// and sends it straight away.
		/// </summary>
		private FriendInvite(ELNERO_MonoBehaviour sender, string message = null, string title = null, ScreenNames screen = ScreenNames.Undefined)
		{
			this.sender = sender;
			this.screenName = screen;
			
			// use specified message if not empty or local default value
			if (!string.IsNullOrEmpty(message))
			{
				this.message = message;
			}
			else
			{
				this.message = Localization.Get("inviteFriends.message");
			}

			// same for title
			if (!string.IsNullOrEmpty(title))
			{
				this.title = title;
			}
			else
			{
				this.title = Localization.Get("inviteFriends.title");
			}
		}
		
		public static void InviteFriends(ELNERO_MonoBehaviour sender, InviteSentEventArgs.InviteType type, string message = null, string title = null, ScreenNames screen = ScreenNames.Undefined)
		{
			FriendInvite invite = new FriendInvite(sender, message, title, screen);
			invite.SendInvitation(type);
		}
		
		private void SendInvitation(InviteSentEventArgs.InviteType type)
		{
			// Only Facebook and SMS are handled. Any other InviteType, such as Undefined, only
			// logs an error and sends nothing.
			switch(type)
			{
			case InviteSentEventArgs.InviteType.Facebook:
				InviteFacebookFriends();
				break;
			case InviteSentEventArgs.InviteType.SMS:
				InviteSMSFriends();
				break;
			default:
				UnityEngine.Debug.LogError("Cannot send friend invite of type " + type);
				break;
			}
		}

		private void InviteSMSFriends()
		{
			// The coroutine is hosted by sender, so it stops if that component's GameObject is
			// disabled or destroyed.
			sender.StartCoroutine(DoSMS());
		}

		private IEnumerator DoSMS()
		{
			// When no SMS composer is available, the coroutine exits after logging, and no
			// InviteSentEventArgs is fired.
			if(!EtceteraAndroid.isSMSComposerAvailable())
			{
				UnityEngine.Debug.LogError("SMS not available");
		    	yield break;
			}
			
			// The composer is opened only after the current frame has finished rendering.
			yield return new UnityEngine.WaitForEndOfFrame();

			EtceteraAndroid.showSMSComposer(message + "\nhttp://invite.example/game");

			// manually fire event since Android won't tell us success or failure
			Dispatcher.FireEvent(sender, new InviteSentEventArgs(InviteSentEventArgs.InviteType.SMS, 1, this.screenName));
			// The event fired just above always reports a target count of 1, whatever the user
			// does in the composer.
			yield return true;
		}
		
		private void HandleSmsComposerFinishedEvent(string result)
		{
		}
		
		private void InviteFacebookFriends()
		{
			sender.StartCoroutine(invitefacebook());
		}
		
		private IEnumerator invitefacebook()
		{
			// Restricts the Facebook friend selector to people who are not yet users of the app.
			List<object> selectorFilters = new List<object>();
			selectorFilters.Add("app_non_users");
			
			// If not logged in, a Facebook connect is started and the coroutine then polls once
			// per frame until FacebookManager leaves the IN_PROGRESS status.
			if(!FB.IsLoggedIn)
			{
				Singleton<FacebookManager>.Instance.ConnectToFacebook(null);
				
				while(Singleton<FacebookManager>.Instance.Status == FacebookManager.LoginStatus.IN_PROGRESS)
				{
					yield return null;
				}
			}
			
			// The login is checked again because the connect attempt can end without a session; in
			// that case the invite is dropped silently.
			if(!FB.IsLoggedIn)
			{
				yield break;
			}

			FB.AppRequest(
				message,
				null,
				(selectorFilters.Count > 0) ? selectorFilters : null,
				null,
				null,
				string.Empty,
				title,
				HandleAppRequestCallback
			);
		}
		
		/// <summary>
		/// Nothing is fired when the result is null or its text is empty, so no InviteSentEventArgs
		/// is sent for those callbacks.
		/// </summary>
		private void HandleAppRequestCallback(FBResult result) 
		{
			if(result != null && !string.IsNullOrEmpty(result.Text)) 
			{
				UnityEngine.Debug.Log ("FB invite successful: " + result.Text);
				// Stays -1 when the response is not a JSON object or fails to parse, and the event
				// is still fired with that -1 count.
				int recipientCount = -1;
				try
				{
					var retVal  = Json.Deserialize(result.Text) as Dictionary<string, object>;
					if (retVal != null)
					{
						// The recipient count is the size of the list DataAccessHelper returns for
						// the "to" key of the response.
						IList<string> recipients = DataAccessHelper.GetStringList("to", retVal);
						recipientCount = recipients.Count;
					}
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError("Unable to parse invite success data");
					UnityEngine.Debug.LogException(e);
				}
				
				Dispatcher.FireEvent(this.sender, new InviteSentEventArgs(InviteSentEventArgs.InviteType.Facebook, recipientCount, this.screenName));
			}
		}
	}
}
