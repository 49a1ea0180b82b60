/*
 * Shows passive messages one at a time. A WatchdogTimer fires TimerExpired, which calls the
 * subclass Setup and, when MessageCount is above zero and no cycle is running, starts CycleMessage
 * on the object from GetMessageObject. Each cycle fades the object in, holds it, fades it out and
 * hides it, using timings loaded from Tweakables in OnEnable. CloseActiveMesage ends the current
 * cycle and asks for the next message at once.
 */
using System;
using System.Collections;
using UnityEngine;

public abstract class PassiveMessageControllerBase : ELNERO_MonoBehaviour
{
	protected float fadeTime = 0.2f;
	protected float holdTime = 8.0f;
	protected float pauseTime = 2.0f;
    protected float clickWaitTime = 2.0f;
    protected int messageMargin = 224;
	
	protected WatchdogTimer timer;
	protected IEnumerator currentCycleHandle;

	protected abstract void Setup ( );
    protected abstract GameObject GetMessageObject();
    protected abstract int MessageCount();

    protected virtual void OnEnable()
    {
	fadeTime = Singleton<Tweakables>.Instance.UI.passiveMessageFadeTime;
	holdTime = Singleton<Tweakables>.Instance.UI.passiveMessageHoldTime;
	pauseTime = Singleton<Tweakables>.Instance.UI.passiveMessagePauseTime;
    clickWaitTime = Singleton<Tweakables>.Instance.UI.passiveMessageClickWaitTime;
    messageMargin = Singleton<Tweakables>.Instance.UI.passiveMessageMargin;

	// The timer interval covers a full cycle plus the pause: with the defaults 0.2, 8 and 2
	// seconds it is (0.4 + 8 + 2) × 1000 = 10400 ms.
	timer = gameObject.AddMissingComponent<WatchdogTimer>();
	
	// Insert a pause between messages
	timer.millisecondsUntilExpiry = Mathf.CeilToInt( ( fadeTime * 2 + holdTime + pauseTime ) * 1000 );	
	timer.Expired += TimerExpired;
    }

    protected virtual void OnDisable()
    {
        timer.Expired -= TimerExpired;
        StopAllCoroutines();
        currentCycleHandle = null;
    }

	public virtual void CloseActiveMesage()
	{
        if ( currentCycleHandle != null )
        {
            StopCoroutine( currentCycleHandle );
            currentCycleHandle = null;
        }
        
	    // Runs the expiry handler directly, so the next message can start at once and the timer
	    // restarts.
	    TimerExpired( this, null );
	}
	
    protected void TimerExpired(object sender, EventArgs args)
	{
        Setup();

        if ( MessageCount() > 0 && currentCycleHandle == null )
        {
            GameObject item = GetMessageObject();
            currentCycleHandle = CycleMessage( item );
            StartCoroutine( currentCycleHandle );
        }

        timer.ResetTimer();
    }

    protected IEnumerator CycleMessage(GameObject goToCycle)
    {
        if (goToCycle == null)
        {
            Debug.LogWarning("No gameobject to cycle");
            yield break;
        }

        yield return null;       // Wait a frame for the width data to load

        BoxCollider collider = goToCycle.GetComponent<BoxCollider>();

        if ( collider != null )
        {
            // The collider stays off so the message can't be clicked before the click wait has
            // passed.
            collider.enabled = false;
        }

        goToCycle.SetActive(true);
        UIWidget itemWidget = goToCycle.GetComponent<UIWidget>();
        itemWidget.alpha = 0.0f;

        // Widens the message to the panel width minus messageMargin, e.g. 1024 - 224 = 800.
        itemWidget.width = Mathf.FloorToInt(itemWidget.GetComponentInParent<UIPanel>().width - messageMargin);

        TweenAlpha tweener = GetComponent<TweenAlpha>();

        if ( tweener == null )
        {
            tweener = TweenAlpha.Begin( goToCycle, fadeTime, 1.0f );
        }
        else
        {
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }

        while ( tweener.value < 1.0f )
        {
            yield return null;
        }
        
        // Clicks open clickWaitTime after the fade-in starts. With 2.0 and 0.2, the first wait
        // after full opacity is 1.8 s, and the second wait of 8 - 1.8 = 6.2 s makes the hold after
        // fade-in equal holdTime.
        float actualClickWaitTime = clickWaitTime - fadeTime;

        yield return new WaitForSeconds(actualClickWaitTime);
        
        if ( collider != null )
        {
            collider.enabled = true;
        }

        yield return new WaitForSeconds(holdTime - actualClickWaitTime);

        tweener.PlayReverse();

        while ( tweener.value > 0.0f )
        {
            yield return null;
        }

        goToCycle.SetActive(false);

        currentCycleHandle = null;
    }
}
