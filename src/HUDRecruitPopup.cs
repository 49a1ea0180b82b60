/*
 * Shows the unit currently being recruited in a building's queue, with its portrait and remaining
 * time. It listens to the queue's CurrentJobChanged to refresh or hide at once, and the base class
 * refreshes the bar on its update interval. The unit taken from the current job is what makes
 * HasItem true.
 */
using UnityEngine;
using GameData;

public class HUDRecruitPopup : HUDPortraitProgressPopupBase
{
    private GameData.UnitTemplate unit;
    public BuildQueue _queue;

    public BuildQueue queue
    {
        get 
        {
            return _queue;
        }
        set
        {
            // Assigning the same queue again returns early, so the handler is not added twice. A
            // new queue moves the subscription over and redraws.
            if (value == _queue)
            {
                return;
            }

            if (_queue != null)
            {
                _queue.CurrentJobChanged -= HandleCurrentJobChanged;
            }

            _queue = value;
            _queue.CurrentJobChanged += HandleCurrentJobChanged;
            SetupProgressBar();
        }
    }

    protected override bool HasItem
    {
        get
        {
            return unit != null;
        }
    }
		
	public override void Setup(Building tile)
	{
		base.Setup(tile);
		SetupProgressBar();
	}

    private void SetupProgressBar()
    {
        if (queue != null && queue.CurrentJob != null)
        {
            UpdateGraphicsProgressBar();
            IsShowing = true;
        }
    }

    private void HandleCurrentJobChanged(object sender, BuildQueue.BuildQueueEventArgs e)
    {
        if (queue.CurrentJob != null)
        {
            UpdateGraphicsProgressBar();
            IsShowing = true;
        }
        else
        {
            IsShowing = false; 
        }
    }
	
	protected override string GetSpriteName()
	{
        return GameData.IconMappings.UnitIcon(unit);
	}
	
	protected override void UpdateGraphicsProgressBar()
	{
        // The unit and times come from the current job before the base draws. With no job, unit is
        // cleared, so the base skips the portrait and UpdateStatus hides the popup.
        if (queue.CurrentJob != null)
        {
            unit = queue.CurrentJob.Template;
            remainingTime = queue.CurrentJob.ItemRemainingBuildTime;
            totalTime = queue.CurrentJob.ItemBuildTime;
        }
        else
        {
            unit = null; 
        }

		base.UpdateGraphicsProgressBar();
	}

	protected override void Cleanup()
	{
        // Unsubscribes and forgets the queue and its unit, so a pooled popup is not updated by its
        // old queue and takes its next queue's handler when it is set up again.
        if (queue != null)
        {
            queue.CurrentJobChanged -= HandleCurrentJobChanged;
            _queue = null;
            unit = null;
        }

		base.Cleanup();
	}
}
