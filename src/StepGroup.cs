using System.Collections.Generic;

/// <summary>
/// Used to wrap groups of steps for use in the menu scene load
/// </summary>
internal class StepGroup
{
    private bool isPerformanceLogging;
    private bool isPaused;
    private bool pausedRequested;
    private LoadPhase phase;

    public List<LoadStep> activeSteps = new List<LoadStep>();
    public List<LoadStep> completedSteps = new List<LoadStep>();
    private bool doPerformanceLogging = true;

    /// <summary>
    /// Performance logging is on by default for a group.
    /// </summary>
    public StepGroup(LoadPhase phase) => this.phase = phase;

    public StepGroup(LoadPhase phase, bool createLogGroup)
        : this(phase)
    {
        this.phase = phase;
        doPerformanceLogging = createLogGroup;
    }

    public string name => phase.ToString();

    /// <summary>
    /// Calculate the progress by measuring the number of completed steps we have vs the total number of steps we've encountered
    /// </summary>
    /// <returns></returns>
    public float GetProgress()
    {
        //it is possible for a group to have no steps, and if that's the case we should mark it complete
        if (activeSteps.Count == 0)
        {
            // A group with no active steps reports 1.0, even when none were ever added.
            return 1.0f;
        }

        // The ratio counts steps seen so far, so adding steps later can lower it. Example: 2
        // completed and 2 active gives 0.5.
        return (float)completedSteps.Count / (float)(activeSteps.Count + completedSteps.Count);
    }

    public void MarkAsComplete(LoadStep step)
    {
        // Only a step that is still active and already COMPLETE moves, so repeat or early calls do
        // nothing.
        if (activeSteps.Contains(step) && step.Status == StepStatus.COMPLETE)
        {
            activeSteps.Remove(step);
            completedSteps.Add(step);
            step.enabled = false;
        }

        // Stop logging if done
        if (doPerformanceLogging && IsComplete())
        {
            LoadPerformanceLogger.EndCurrentGroup();
            isPerformanceLogging = false;
        }

        // Apply a pending pause request
        if (pausedRequested && isPaused == false)
        {
            pausedRequested = false;
            isPaused = true;
        }
    }

    public void Add(LoadStep step)
    {
        activeSteps.Add(step);
    }

    public bool IsComplete()
    {
        return activeSteps.Count == 0;
    }

    public bool IsPaused()
    {
        // A finished group with a pending pause reports paused, so the next group does not start
        // until ResumeLoading.
        if (IsComplete() && pausedRequested == true)
        {
            isPaused = true;
        }

        return isPaused;
    }

    public void PauseLoading()
    {
        pausedRequested = true;
    }

    public void ResumeLoading()
    {
        isPaused = false;
        pausedRequested = false;
    }

    /// <summary>
    /// Retrieve the next step to load from this group.
    /// This step's will start their loading sequence, but may not have completed it
    /// </summary>
    /// <returns></returns>
    public LoadStep GetActiveStep()
    {
        // handle requests to begin performance logging
        if (doPerformanceLogging)
        {
            if (!isPerformanceLogging)
            {
                // Timing for the group starts the first time a step is requested, not when the
                // group is built.
                LoadPerformanceLogger.BeginNewGroup(name);
                isPerformanceLogging = true;
            }
        }

        if (!IsComplete() && !isPaused)
        {
            // Steps run one at a time in the order they were added.
            return activeSteps[0];
        }

        return null;
    }
}
