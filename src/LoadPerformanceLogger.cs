/*
 * Times load work as named groups of tasks. Each static call first checks that the logger
 * singleton exists, then forwards to an instance method that does nothing unless enableLogging is
 * set. BeginNewGroup opens currentGroup with a running stopwatch, and StartTask creates a task log
 * that starts timing at once and joins the open group if there is one. StopTask stops a task and
 * stamps it with the group time, and EndCurrentGroup stops the group and appends it to results.
 * Only one group is open at a time, so tasks started with no open group are timed but belong to no
 * group.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Example usage:
///     LoadPerformanceLogger.BeginNewGroup("Stepgroup");
///     TaskPerformanceLog startupLog = LoadPerformanceLogger.StartTask("Timer #1 (startup)");
///     //Do the task to be logged here....
///     LoadPerformanceLogger.StopTask(startupLog);
///     LoadPerformanceLogger.EndCurrentGroup();
///     
///     Finished groups are stored in the results list of the Load Performance Logger singleton.
/// </summary>
public class LoadPerformanceLogger : Singleton<LoadPerformanceLogger>
{
    [HideInInspector]
    public bool enableLogging = false;

    public bool enableConsoleOutput = false;

    private TaskPerformanceLogGroup currentGroup;

    /// <summary>
    /// Finished groups, in the order they ended; nothing in this class removes entries.
    /// </summary>
    public ELNERO_List<TaskPerformanceLogGroup> results;

    /// <summary>
    /// Live elapsed seconds of the open group, or -1 when none is open; task logs read it when they
    /// stop.
    /// </summary>
    public float CurrentGroupTime
    {
        get
        {
            if (currentGroup != null)
            {
                return currentGroup.seconds;
            }
            return -1;
        }
    }

    protected override void SingletonAwake()
    {
        base.SingletonAwake();

        enableLogging = false;
        if (enableLogging)
        {
            Debug.LogWarning("Load performance logs can only be viewed from within the debug menu. Either enable the debug menu or disable the load performance logger.");
        }
    }

    /// <summary>
    /// Returns null when no logger exists or logging is off, and StopTask accepts null, so callers
    /// can hand the result straight back without checking it.
    /// </summary>
    public static TaskPerformanceLog StartTask(string taskName)
    {
        if (!Exists())
        {
            return null;
        }


        return Instance.CreateAndStartTask(taskName);
    }

    private TaskPerformanceLog CreateAndStartTask(string taskName)
    {
        if (!enableLogging)
        {
            return null;
        }

        TaskPerformanceLog newLog = new TaskPerformanceLog(taskName);

        // A task started with no open group is still timed, but it is recorded only in the
        // returned log.
        if (currentGroup != null)
        {
            currentGroup.Add(newLog);
        }

        return newLog;
    }

    public static void StopTask(TaskPerformanceLog log)
    {
        if (!Exists())
        {
            return;
        }

        Instance.StopTaskTimer(log);
    }

    private void StopTaskTimer(TaskPerformanceLog log)
    {
        if (!enableLogging || log == null)
        {
            return;
        }

        log.StopTimer();


        if (enableConsoleOutput)
        {
            if (currentGroup != null)
            {
                Debug.Log($"{log.name}: {log.ms} ms, group time: {currentGroup.seconds}s");
            }
            else
            {
                Debug.Log($"{log.name}: {log.ms} ms, <no group>");
            }
        }
    }

    public static void BeginNewGroup(string sectionName)
    {
        if (!Exists())
        {
            return;
        }

        Instance.CreateAndBeginNewGroup(sectionName);
    }

    private void CreateAndBeginNewGroup(string sectionName)
    {
        if (!enableLogging)
        {
            return;
        }

        if (enableConsoleOutput)
        {
            Debug.Log($"Begin performance log group '{sectionName}'");
        }

        // Only one group may be open, so the previous one is ended, and thereby saved to results,
        // before the new one starts, with an error logged.
        if (currentGroup != null)
        {
            Debug.LogError($"Stopping {currentGroup.name} to start {sectionName}");
            EndCurrentGroup();
        }

        currentGroup = new TaskPerformanceLogGroup(sectionName);
    }

    public static void EndCurrentGroup()
    {
        if (!Exists())
        {
            return;
        }

        Instance.EndGroup();
    }

    private void EndGroup()
    {
        if (!enableLogging)
        {
            return;
        }

        // Ending when no group is open, or ending twice, does nothing.
        if (currentGroup == null)
        {
            return;
        }

        currentGroup.StopTimer();

        results.Add(currentGroup);

        if (enableConsoleOutput)
        {
            Debug.Log($"Group '{currentGroup.name}': {currentGroup.seconds} seconds");
        }

        // Cleared so later tasks no longer join this group and CurrentGroupTime drops back to -1.
        currentGroup = null;
    }
}


public class TaskPerformanceLogGroup
{
    public string name;
    public ELNERO_List<TaskPerformanceLog> results;
    private Stopwatch stopwatch;

    /// <summary>
    /// Whole milliseconds divided by 1000, so 1534 ms gives 1.534; the stopwatch runs from
    /// construction, so this value is live until StopTimer.
    /// </summary>
    public float seconds => stopwatch.ElapsedMilliseconds / 1000.0f;

    public TaskPerformanceLogGroup(string name)
    {
        this.name = name;
        results = new ELNERO_List<TaskPerformanceLog>();
        stopwatch = Stopwatch.StartNew();
    }

    public void StopTimer()
    {
        stopwatch.Stop();
    }

    public void Add(TaskPerformanceLog log)
    {
        results.Add(log);
    }
}


public class TaskPerformanceLog
{
    public string name;
    public float groupTimeWhenStopped;

    private Stopwatch stopwatch;

    public long ms => stopwatch.ElapsedMilliseconds;

    /// <summary>
    /// Elapsed.Seconds is only the seconds component of the TimeSpan, 0 to 59, so 75 s elapsed
    /// reads 15; ms gives the full count.
    /// </summary>
    public int seconds => stopwatch.Elapsed.Seconds;

    public TaskPerformanceLog(string name)
    {
        this.name = name;
        stopwatch = Stopwatch.StartNew();
    }

    public void StopTimer()
    {
        // Records where in the group's timeline the task ended, or -1 if no group was open; this
        // needs the logger singleton, which the StopTask path checks first.
        groupTimeWhenStopped = LoadPerformanceLogger.Instance.CurrentGroupTime;
        stopwatch.Stop();
    }

    public bool IsTimerRunning()
    {
        return stopwatch.IsRunning;
    }
}
