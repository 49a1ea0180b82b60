/*
 * Shows one system, guild or local inbox message with close, accept and reject controls, and
 * carries out those actions. Assigning message shows the close button only for deletable messages
 * and the approval buttons only for requests, then sets a relative timestamp and a background
 * style chosen by the message class. Delete removes local messages from the local store, starts a
 * server delete for player messages, and then always calls the base Delete. Accept and reject are
 * routed by message type: join requests go to HandleJoinRequest with a decision, and guild
 * invitations go to AcceptGuildInvitation or to Delete.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;

public class GUIInboxMessage : GUIPassiveMessage
{
    public ELNERO_UIButton closeButton;
    public ELNERO_UILabel timeLabel;
    public GameObject approvalButtonContainer;
    public ELNERO_UIButton acceptButton;
    public ELNERO_UIButton rejectButton;

    public override GameData.SystemInboxMessage message
    {
        get => base.message;
        set
        {
            // Each optional widget is skipped when it is not wired on the prefab, so the same
            // script serves variants without a close button or approval buttons.
            base.message = value;

            if (closeButton != null)
            {
                closeButton.gameObject.SetActive(iboxMessage.CanDelete());
            }

            if (approvalButtonContainer != null)
            {
                approvalButtonContainer.SetActive(iboxMessage.IsRequest());
            }

            SetTimestampLabel();
            SetBGColour();
        }
    }

    private void SetBGColour()
    {
        // Player messages get the "Guild Message" style and every other class gets "System
        // Message"; without a WidgetGroupStyleSwapper the look is left unchanged.
        WidgetGroupStyleSwapper controller = GetComponent<WidgetGroupStyleSwapper>();
        if (controller != null)
        {
            if (iboxMessage is GameData.PlayerInboxMessage)
            {
                controller.Apply("Guild Message");
            }
            else
            {
                controller.Apply("System Message");
            }
        }
    }

    private void SetTimestampLabel()
    {
        if (timeLabel != null)
        {
            int seconds;
            var timespan = string.Empty;

            // Local messages count from startTime and player messages from addTime; any other
            // class hides the label. A message added 90 seconds ago passes
            // TimeDurationToString(90, " ") into the localized "time.when" template.
            if ((iboxMessage is GameData.LocalInboxMessage))
            {
                TimeSpan ts = ServerTime.ServerNow - iboxMessage.startTime;
                seconds = (int)ts.TotalSeconds;
                timespan = TimeUtils.TimeDurationToString(seconds, " ");
                timespan = string.Format(Localization.Get("time.when"), timespan);

                timeLabel.text = timespan;
                timeLabel.gameObject.SetActive(true);
            }
            else if (iboxMessage is GameData.PlayerInboxMessage)
            {
                seconds = (int)(ServerTime.ServerNow - iboxMessage.addTime).TotalSeconds;
                timespan = TimeUtils.TimeDurationToString(seconds, " ");
                timespan = string.Format(Localization.Get("time.when"), timespan);

                timeLabel.text = timespan;
                timeLabel.gameObject.SetActive(true);
            }
            else
            {
                timeLabel.gameObject.SetActive(false);
            }
        }
    }

    public static GUIInboxMessage Create()
    {
        return PassiveMessageBase.Create<GUIInboxMessage>();
    }

    public override void Delete()
    {
        // A local message is removed at once from the local store. A player message's server
        // delete only starts here and finishes on later frames, while base.Delete runs right away
        // without waiting for that result.
        if (iboxMessage is GameData.LocalInboxMessage)
        {            
            PlayerDataManager.Instance.LocalMessages.RemoveMessage(iboxMessage as GameData.LocalInboxMessage);
        }
        else if (iboxMessage is GameData.PlayerInboxMessage)
        {
            StartCoroutine(DeleteMessage());
        }

        base.Delete();
    }

    private IEnumerator DeleteMessage()
    {
        // Polls once per frame until the request completes. Success needs both a response and its
        // success flag; the inbox is then refreshed from that response. On failure the error is
        // logged and the coroutine waits until the user acknowledges the dialog, and the request
        // is disposed when the using block ends.
        using (var request = new DeleteInboxMessageRequest(iboxMessage.id))
        {
            request.SendToServer();
            while (!request.IsComplete)
                yield return null;

            var success = request.response != null && request.response.success;

            if (success)
            {
                PlayerDataManager.Instance.UpdateInboxMessages(request.response);
            }
            else
            {
                Debug.LogError("Could not delete message: " + request.GetErrorMessage());

                var userActionResult = this.StartCoroutine<bool>
                                       (
                                            Singleton<ErrorSystemManager>
                                                .Instance
                                                .ShowAcknowledgementDialog(
                                                    LanguageManager.TryAndGetLocString("errdialog.inbox.fail.title"),
                                                    LanguageManager.TryAndGetLocString("errdialog.inbox.fail.msg"),
                                                    LanguageManager.TryAndGetLocString("errdialog.continue.button")
                                                )
                                       );

                yield return userActionResult.coroutine;
            }
        }
    }

    public void AcceptButtonClicked()
    {
        // A join request (G_JRQ) is accepted through HandleJoinRequest and an invitation (G_IRQ)
        // through AcceptGuildInvitation; any other type only logs an error.
        switch (iboxMessage.Type)
        {
            case GameData.InboxMessage.MessageType.G_JRQ:
                StartCoroutine(HandleJoinRequest(GameData.LeaderJoinDecision.ACCEPT));
                break;
            case GameData.InboxMessage.MessageType.G_IRQ:
                StartCoroutine(AcceptGuildInvitation());
                break;
            default:
                Debug.LogError($"Accept button not supported for inbox message type: {iboxMessage.Type}");
                break;
        }
    }

    public void RejectButtonClicked()
    {
        switch (iboxMessage.Type)
        {
            case GameData.InboxMessage.MessageType.G_JRQ:
                // Confirming the reject of a join request opens a second dialog,
                // AskToBlockJoinRequest, while Cancel has no handler. Confirming the reject of an
                // invitation only deletes the message, and no decision is sent for the invitation.
                Singleton<DialogManager>.Instance.ShowDialog(
                     "guild.message.joinRequest.confirmReject.title",
                     "guild.message.joinRequest.confirmReject.message",
                     "Cancel",
                     "button.orange",
                     null,
                     "guild.message.joinRequest.confirmReject.button",
                     "button.red",
                     AskToBlockJoinRequest,
                     null);
                break;
            case GameData.InboxMessage.MessageType.G_IRQ:
                Singleton<DialogManager>.Instance.ShowDialog(
                     "guild.message.joinRequest.confirmReject.title",
                     "guild.message.joinRequest.confirmReject.message",
                     "Cancel",
                     "button.orange",
                     null,
                     "guild.message.joinRequest.confirmReject.button",
                     "button.red",
                     RejectInvitation,
                     null);
                break;
            default:
                Debug.LogError($"Reject button not supported for inbox message type: {iboxMessage.Type}");
                break;
        }
    }

    private void AskToBlockJoinRequest(object sender, PopUpDialogBox.PopUpDialogEventArgs args)
    {
        // The second dialog's "No" still rejects the request without blocking, and its block
        // button rejects and blocks, so either choice sends a decision to the server.
        Singleton<DialogManager>.Instance.ShowDialog(
            "guild.message.joinRequest.block.title",
            "guild.message.joinRequest.block.message",
            "No",
            "button.orange",
            RejectJoinRequest,
            "guild.message.joinRequest.block.button",
            "button.red",
            BlockJoinRequest,
            null);
    }

    private void RejectInvitation(object sender, PopUpDialogBox.PopUpDialogEventArgs args)
    {
        Delete();
    }

    private void RejectJoinRequest(object sender, PopUpDialogBox.PopUpDialogEventArgs args)
    {
        StartCoroutine(HandleJoinRequest(GameData.LeaderJoinDecision.REJECT));
    }

    private void BlockJoinRequest(object sender, PopUpDialogBox.PopUpDialogEventArgs args)
    {
        StartCoroutine(HandleJoinRequest(GameData.LeaderJoinDecision.REJECT_AND_BLOCK));
    }

    /// <summary>
    /// Needs the player's guild, whose id goes with the message id and the decision. On success it
    /// fires an event with the sender id, posts a guild-join chat notice with the sender name only
    /// on ACCEPT, and refreshes the inbox from the response. On failure it shows the server's user
    /// message and, once that is acknowledged, removes the message from the inbox data.
    /// </summary>
    public IEnumerator HandleJoinRequest(GameData.LeaderJoinDecision decision)
    {
        GameData.GuildData guild = PlayerDataManager.Instance.Guild;
        if (guild == null)
        {
            Debug.LogError("Player not in guild?");
            yield break;
        }

        using (var request = new GuildProcessJoinRequest(guild.id, iboxMessage.id, decision))
        {
            request.SendToServer();
            while (!request.IsComplete)
                yield return null;

            var success = request.response != null && request.response.success;

            if (success)
            {
                // Send ACCEPTED/DECLINE notification
                var msg = iboxMessage as GameData.PlayerInboxMessage;
                if (msg != null)
                {
                    Dispatcher.FireEvent(this, new GuildJoinRequestHandledEventArgs(decision, msg.senderId));
                }
                else
                {
                    Debug.LogWarning("Failed to fire Join Request event. Could not cast to PlayerInboxMessage");
                }
                
                if(decision == GameData.LeaderJoinDecision.ACCEPT)
                {
                    Singleton<ChatController>.Instance.SendGuildNotification
                                              (
                                                  PlayerDataManager.Instance.Guild.room,
                                                  ChatMessage.NotificationType.GUILD_JOIN,
                                                  msg.senderName
                                              );
                }

                // update message lists here to reflect new changes
                PlayerDataManager.Instance.UpdateInboxMessages(request.response);
            }
            else
            {
                Debug.LogError("Failed to process request: " + request.GetErrorMessage());

                var userActionResult = this.StartCoroutine<bool>
                                           (
                                                Singleton<ErrorSystemManager>
                                                    .Instance
                                                    .ShowAcknowledgementDialog(
                                                        LanguageManager.TryAndGetLocString("guild.create.fail.title"),
                                                        request.GetUserErrorMessage(),
                                                        LanguageManager.TryAndGetLocString("OK")
                                                    )
                                           );
                yield return userActionResult.coroutine;

                PlayerDataManager.Instance.RemoveInboxMessage(iboxMessage as GameData.PlayerInboxMessage);
            }
        }
    }

    public IEnumerator AcceptGuildInvitation()
    {
        // Joins the guild named in the invitation, using its guild id and invite code. On success
        // a confirmation dialog appears and the message is deleted; on failure an error dialog
        // appears and the message stays in the inbox.
        GameData.PlayerInboxMessage msg = iboxMessage as GameData.PlayerInboxMessage;

        using (var request = new GuildRequestToJoinRequest(msg.guildId, msg.InviteCode))
        {
            request.SendToServer();
            while (!request.IsComplete)
            {
                yield return null;
            }

            var success = request.response != null && request.response.success;
            if (success)
            {                
                Singleton<DialogManager>.Instance.ShowDialog(
                    "guild.invite.accepted.title",
                    "guild.invite.accepted.msg",
                    "OK");

                // Remove message on success
                Delete();
            }
            else
            {
                Debug.LogError("Failed to process request: " + request.GetErrorMessage());

                var userActionResult = this.StartCoroutine<bool>
                                            (
                                                 Singleton<ErrorSystemManager>
                                                     .Instance
                                                     .ShowAcknowledgementDialog(
                                                         LanguageManager.TryAndGetLocString("guild.create.fail.title"),
                                                         request.GetUserErrorMessage(),
                                                         LanguageManager.TryAndGetLocString("OK")
                                                     )
                                            );
                yield return userActionResult.coroutine;
            }
        }
    }
}
