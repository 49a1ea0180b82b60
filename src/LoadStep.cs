/*
 * Base class for every initialization step. GameInitializer adds each step as a disabled
 * component, polls IsReadyToStart, calls Begin and then watches Status. Begin enables the
 * component, starts a performance log and runs the subclass coroutine. That coroutine must leave
 * Status at COMPLETE or FAILED, since the initializer waits on any other value.
 */
using System.Collections;
using UnityEngine;

public abstract class LoadStep : ELNERO_MonoBehaviour
{
    private StepStatus status = StepStatus.NOT_STARTED;
    public StepStatus Status
    {
        get { return status; }
        // Setting COMPLETE or FAILED stops the log started in Begin, so StepTimeSeconds covers the
        // span from Begin to that point. Begin sets IN_PROGRESS before stepLog is assigned, and
        // that value does not touch the log.
        protected set
        {
            status = value;

            switch (status)
            {
                case StepStatus.IN_PROGRESS:
                    debug("{0}: starting", StepName());
                    break;
                case StepStatus.COMPLETE:
                    debug("{0}: completed", StepName());
                    LoadPerformanceLogger.StopTask(stepLog);
                    break;
                case StepStatus.FAILED:
                    debug("{0}: FAILED", StepName());
                    LoadPerformanceLogger.StopTask(stepLog);
                    break;
            }
        }
    }

    protected GameInitializer initializer = null;
    public GameInitializer Owner { get { return initializer; } set { initializer = value; } }

    private TaskPerformanceLog stepLog;

    /// <summary>
    /// Returns 0 for a step that was never begun.
    /// </summary>
    public double StepTimeSeconds() {
        if (stepLog != null) {
            return stepLog.seconds;
        }
        return 0.0;
    }

    public void Begin()
    {
        Status = StepStatus.IN_PROGRESS;
        enabled = true;
        stepLog = LoadPerformanceLogger.StartTask("LoadStep - " + StepName());

        #region Note
        // This is a bullshit fix for Coroutines stopping if the starting object is disabled.
        // We might need to re-architect this solution to allow initialization to happen without the GameInitializer
        // MonoBehaviour being active.
        #endregion
        StartCoroutine(runInitialization());
    }

    public virtual string StepName()
    {
        return GetType().Name;
    }

    protected abstract IEnumerator runInitialization();
    /// <summary>
    /// Polled by GameInitializer.Update each frame while this is the active step and still
    /// NOT_STARTED.
    /// </summary>
    public abstract bool IsReadyToStart();
}
