/*
 * A coroutine sends a guild invite request to the server and waits for it to finish. It then shows
 * a result dialog and, for some outcomes, records the realm in a static list. The clicked button
 * is disabled at the start and turned back on only for the generic failure path.
 */
using System.Collections;
using System.Collections.Generic;

using MiniJSON;
using Prime31;

namespace GarleVel.Utils
{
	public class GuildInvite
	{
		/// <summary>
		/// This list is static, so it is shared by every invite in the session. It gains the realm
		/// on success or on error 908, and one realm can be added more than once.
		/// </summary>
		public static List<string> invitedRealms = new List<string>();

		public static IEnumerator DoSendInvite (string guildId, string playerId, string realmId, ELNERO_UIButton buttonClicked)
		{
			// Disabling the button first keeps it from starting a second request while this one is
			// pending.
			buttonClicked.isEnabled = false;
			
			using (var request = new GuildInviteRequest(guildId, playerId, realmId))
			{
				request.SendToServer();
				// Polls once per frame until the request completes. The using block disposes the
				// request when the coroutine leaves it.
				while (!request.IsComplete)
				{
					yield return null;
				}
				
				bool success = request.response != null && request.response.success;
				
				if (success)
				{
					Singleton<DialogManager>.Instance.ShowDialog(
						"chat.context.invite",
						"guild.inviteSent",
						"OK");
					
					invitedRealms.Add(realmId);
				}
				else if (request.error != null && request.error.errorCode == 908)
				{
					UnityEngine.Debug.Log("Could not invite to guild: " + request.GetErrorMessage());
					
					Singleton<DialogManager>.Instance.ShowDialog(
						"chat.context.invite",
						"guild.invite.wrongfaction",
						"OK");
					// Error 908 shows the guild.invite.wrongfaction dialog and, like a success,
					// records the realm while leaving the button disabled.
					invitedRealms.Add(realmId);
				}
				else if (request.error != null && request.error.errorCode == 905)
				{
					UnityEngine.Debug.Log("Could not invite to guild: " + request.GetErrorMessage());
					
					// Error 905 shows the guild.invite.noGuildHall dialog without recording the
					// realm, and the button stays disabled.
					Singleton<DialogManager>.Instance.ShowDialog(
						"chat.context.invite",
						"guild.invite.noGuildHall",
						"OK");
				}
				else
				{
					UnityEngine.Debug.Log("Could not invite to guild: " + request.GetErrorMessage());
					
					// Only this generic failure branch re-enables the button, which lets the
					// player try again.
					buttonClicked.isEnabled = true;
					Singleton<DialogManager>.Instance.ShowDialog(
						"chat.context.invite",
						"guild.options.sendMessage.fail.body",
						"OK");
				}
			}
		}
	}
}
