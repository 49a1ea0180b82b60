/*
 * Queues battlegrounds passive inbox messages raised by the local message processor and shows them
 * one at a time through a single reused overview message object. The base class cycles, fades and
 * asks for each next message.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public class BattlegroundsPassiveMessageController : PassiveMessageControllerBase
{
    private BattlegroundsOverviewPassiveMessage messageUI;
    private Queue<GameData.LocalInboxMessage> messages = new Queue<GameData.LocalInboxMessage>();
    
    protected override void OnEnable()
    {
        base.OnEnable();
        fadeTime = Singleton<Tweakables>.Instance.Battlegrounds.overviewFadeTime;
        clickWaitTime = fadeTime;

        PlayerDataManager.Instance.LocalMessages.NewBattlegroundsPassiveMessage += OnPassiveMessageCreated;
    }

    protected override void OnDisable()
    {
        // Skipped when PlayerDataManager no longer exists, so disabling does not reach for a
        // missing manager.
        if(PlayerDataManager.Exists())
            PlayerDataManager.Instance.LocalMessages.NewBattlegroundsPassiveMessage -= OnPassiveMessageCreated;

        base.OnDisable();
        if (messageUI != null)
            messageUI.gameObject.SetActive(false);
    }

    public override void CloseActiveMesage()
    {
        base.CloseActiveMesage();
        if (messageUI != null)
            messageUI.gameObject.SetActive(false);
    }

    private void OnPassiveMessageCreated(object sender, LocalMessageProcessor.PassiveMessageEventArgs msg)
    {
        messages.Enqueue(msg.message);

        //we have no messages, lets kickoff our message display
        if (messages.Count == 1 && currentCycleHandle == null) // this is the first time we have happened
            TimerExpired(timer, EventArgs.Empty);
    }

    protected override void Setup()
    {
        //No base behavior, so don't call
    }

    protected override int MessageCount()
    {
        //if we have no messages, we need to clean up by making ourselves invisible
        if (messages.Count == 0 && messageUI != null)
            messageUI.GetComponent<UIWidget>().alpha = 0f;

        return messages.Count;
    }

    protected override GameObject GetMessageObject()
    {
        // Dequeue throws on an empty queue, so at least one message must be queued here.
        GameData.LocalInboxMessage msg = messages.Dequeue();

        // The message object is created once, parented under this controller, reset with
        // LocalPRSReset, and then reused for every later message.
        if (messageUI == null)
        {
            messageUI = BattlegroundsOverviewPassiveMessage.Create(this);
            messageUI.transform.parent = this.transform;
            messageUI.transform.LocalPRSReset();
        }

        messageUI.message = (GameData.SystemInboxMessage)msg;

        return messageUI.gameObject;
    }
}
