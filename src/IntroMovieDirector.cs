using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// A composition component that runs a movie by scheduling and playing back a series of
/// individual actions on the timeline. An action consists of a start time, a duration or end time
/// together with a type and associated behaviours/optons.
/// There are four implemented action types currently, each with a specialised behaviour response.
/// * Triggering fade in/out of black or white screens
/// * Switching on animation sequences for a particular background segment
/// * Animating and displaying subtitles at the bottom of the screen, these may be localized
/// * Final switch to Home scene
/// </summary>
public class IntroMovieDirector : ELNERO_MonoBehaviour {
  public ELNERO_UILabel subtitleLabel;

  public UISprite blackForeground;
  public UISprite whiteForeground;

  private bool fadeInProgress   = false;

  private Stopwatch movieTimer;

  //--------------------------------------------------------------------------//
  public List<SegmentAnimationController> segments
    = new List<SegmentAnimationController>();
  /// <summary>
  /// Keyed by GameObject name, so two segments with the same name leave only the last one
  /// reachable; a missing name throws KeyNotFoundException when its action starts or ends.
  /// </summary>
  private Dictionary<string, SegmentAnimationController> segmentIndex
    = new Dictionary<string, SegmentAnimationController>();

  //--------------------------------------------------------------------------//
  private List<ITimelineAction> actions = new List<ITimelineAction>();

  //--------------------------------------------------------------------------//

  public enum MovieActionState {
    New,
    Active,
    Complete
  }

  public enum FadeType {
    IN,
    OUT
  }

  public enum FadeColour {
    Black,
    White
  }

  //--------------------------------------------------------------------------//

  private interface ITimelineAction {
    float StartTime();
    float EndTime();
    MovieActionState Status();
    void SetStatus(MovieActionState complete);
  }

  private class StartTimeComparer : IComparer<ITimelineAction> {
    public static readonly StartTimeComparer Comparer = new StartTimeComparer();

    public int Compare(ITimelineAction o1, ITimelineAction o2) {
      return o1.StartTime().CompareTo(o2.StartTime());
    }
  }

  private class BaseMovieAction : ITimelineAction {
    protected float startTime;
    protected float endTime;

    protected MovieActionState status;

    public BaseMovieAction(float start, float end) {
      startTime = start;
      endTime   = end;
      status    = MovieActionState.New;
    }

    public float StartTime() { return startTime; }
    public float EndTime() { return endTime; }
    public MovieActionState Status() { return status; }
    public void SetStatus(MovieActionState status) { this.status = status; }
  }

  private class FadeAction : BaseMovieAction {

    public FadeType type;
    public FadeColour colour;

    public FadeAction(float start, float end,
                    FadeType type, FadeColour colour) : base(start, end) {
      this.type   = type;
      this.colour = colour;
    }

    public override string ToString() {
      return string.Format("Fade-{0}/{1}", type, colour);
    }
  }

  private class SegmentAnimatorAction : BaseMovieAction {

    public string segmentName;

    public SegmentAnimatorAction(float start, float end, string segmentName) : base(start, end) {
      this.segmentName = segmentName;
    }

    public override string ToString() {
      return string.Format("SegmentAnimator-{0}", segmentName);
    }
  }

  private class SubtitleAction : BaseMovieAction {
            
    public string text;
    public string key;
    public bool localized; 

    public SubtitleAction(float start, float end, string text, bool localized = false, string localKey = null) : base(start, end) {
      this.text = text;
      this.localized = localized;
      this.key  = localKey;
    }

    public override string ToString() {
      return string.Format("Subtitle-{0}", key);
    }
  }

  private class SceneSwitchAction : BaseMovieAction {
    public SceneSwitchAction(float start, float end) : base(start, end) { }

    public override string ToString() {
      return string.Format("SceneSwitch");
    }
  }

  //------------------------------------------------------------------------//
  //
  // Component Initializers
  //
  //------------------------------------------------------------------------//
  
  protected override void Awake() {
    base.Awake();

    debugLoggingEnabled = false;

    foreach (var s in this.segments) {
      // Init runs before indexing so each segment's layers are ready before any action can
      // activate it.
      s.Init();
      this.segmentIndex[s.name] = s;
    }

    debug("{0} movie segments detected and indexed", segments.Count);

    this.scheduleMovieActions();
  }

  /// <summary>
  /// It just starts the clock and then triggers the main coroutine to
  /// run the timeline.
  /// </summary>
  public void StartMovie() {
    // StopMovie reads this timer, so calling it before StartMovie dereferences null.
    movieTimer = Stopwatch.StartNew();

    debug("Start running movie actions");
    StartCoroutine("RunMovieActions");

    // start movie FUX event
    Dispatcher.FireEvent<FUXStepCompleteEventArgs>(this,
              new FUXStepCompleteEventArgs(FUXStepCompleteEventArgs.Step.StartMovie,
                  0, false, false, null, null, null));
  }

  public void StopMovie() {
    movieTimer.Stop();
    MasterAudio.StopAllPlaylists();
    SoundManager.FadeOutMusic();

    StopCoroutine("RunMovieActions");

    // finish movie FUX event
    Dispatcher.FireEvent<FUXStepCompleteEventArgs>(this,
              new FUXStepCompleteEventArgs(FUXStepCompleteEventArgs.Step.FinishMovie,
                movieTimer.ElapsedMilliseconds/1000, false, true, null, null, null));
  }

  /// <summary>
  /// Configure and sort the list of actions for the movie.
  /// </summary>
  void scheduleMovieActions() {
    // Scene One

    actions.Add(new FadeAction(0.0f,   1f,    FadeType.IN,    FadeColour.Black));
    // Time values are seconds from the start of RunMovieActions; segments overlap the next fade-in
    // so a scene is already showing as the black clears.
    actions.Add(new SegmentAnimatorAction(0.5f,   12, "Segment_01"));
    actions.Add(new SubtitleAction(1f,  4f,  "Ancient gods once protected this world.", true, "intromovie.subtitle.01"));
    actions.Add(new SubtitleAction(4.5f,11f, "Immortals known as Summoners nurtured the mortal races, sharing the harvest of the realm.", true, "intromovie.subtitle.02"));
    actions.Add(new FadeAction(12.5f,13.5f,   FadeType.OUT,   FadeColour.Black));

    // Scene 1 to 2 segue transition
    actions.Add(new FadeAction(13.6f, 14f,    FadeType.IN,    FadeColour.Black));

    // Scene Two
    actions.Add(new SegmentAnimatorAction(13.6f, 27.5f, "Segment_02"));
    actions.Add(new SubtitleAction(13.6f,  16f,  "A great war broke out.", true, "intromovie.subtitle.03"));
    actions.Add(new SubtitleAction(17f, 20f, "Summoners and mortals stood united against the uprising.", true, "intromovie.subtitle.04"));
    actions.Add(new SubtitleAction(21f, 26f, "But just as the forces of good were to be victorious darkness played its final hand.", true, "intromovie.subtitle.05"));
    actions.Add(new FadeAction(26.5f,27.5f,   FadeType.OUT,   FadeColour.Black));

    // Scene 2 to 3 segue transition
    actions.Add(new FadeAction(27.6f, 28.5f,  FadeType.IN,    FadeColour.Black));

    // Scene Three
    actions.Add(new SegmentAnimatorAction(28.35f, 39, "Segment_03"));
    actions.Add(new SubtitleAction(27.9f, 33f,  "Facing defeat, the dark army pierced the core of the planet.", true, "intromovie.subtitle.06"));
    actions.Add(new SubtitleAction(36f, 39f, "One half was to be saved by the warmth of the sun.", true, "intromovie.subtitle.07"));
    // Starts at 38 s, overlapping the subtitle that runs to 39 s, so the text fades out with the
    // picture.
    actions.Add(new FadeAction(38f,39f,       FadeType.OUT,   FadeColour.Black));

    // Scene 3 to 4 segue transition
    actions.Add(new FadeAction(39.0f, 40.0f,  FadeType.IN,    FadeColour.Black));

    // Scene Four
    actions.Add(new SegmentAnimatorAction(39.5f, 47, "Segment_04"));
    actions.Add(new SubtitleAction(40f,  43f,  "The other fell into perpetual darkness.", true, "intromovie.subtitle.08"));
    actions.Add(new SubtitleAction(44f,  47f, "A prison of endless torment.", true, "intromovie.subtitle.09"));
    actions.Add(new FadeAction(46f,47f,       FadeType.OUT,   FadeColour.Black));

    // Scene 4 to 5 segue transition
    actions.Add(new FadeAction(47.1f, 48f,    FadeType.IN,    FadeColour.Black));

    // Scene Five
    actions.Add(new SegmentAnimatorAction(47.5f,   62,   "Segment_05"));
    actions.Add(new SubtitleAction(48, 52f,  "The once powerful Summoners became lost souls.", true, "intromovie.subtitle.10"));
    actions.Add(new SubtitleAction(53, 62f,  "Without the Summoner's guidance, the mortals quarrelled and fearful of each others intentions forged great armies.", true, "intromovie.subtitle.11"));
    actions.Add(new FadeAction(61f,62f,   FadeType.OUT,   FadeColour.Black));

    // Scene 5 to 6 segue transition
    actions.Add(new FadeAction(62.1f, 63f,    FadeType.IN,    FadeColour.Black));

    // Scene Six
    actions.Add(new SegmentAnimatorAction(62.5f,   72,   "Segment_06"));
    actions.Add(new SubtitleAction(63,66f,  "The Dwarves were to remain in the kingdom of Icemoor.", true, "intromovie.subtitle.12"));
    actions.Add(new SubtitleAction(67,71f,  "They sought to retain order and balance throughout the realm.", true, "intromovie.subtitle.13"));
    actions.Add(new FadeAction(71f,72f,   FadeType.OUT,   FadeColour.Black));

    // Scene 6 to 7 segue transition
    actions.Add(new FadeAction(72.1f, 73f,    FadeType.IN,    FadeColour.Black));

    // Scene Seven
    actions.Add(new SegmentAnimatorAction(72.5f,   83, "Segment_07"));
    actions.Add(new SubtitleAction(74f,77f,  "The reclusive Tegu took refuge in the swamplands of Mura'Gar.", true, "intromovie.subtitle.14"));
    actions.Add(new SubtitleAction(78f,  83f, "In fear of attack the Tegu vowed to defend their homeland with their lives.", true, "intromovie.subtitle.15"));
    actions.Add(new FadeAction(82f,83f,       FadeType.OUT,   FadeColour.Black));

    // Scene 7 to 8 segue transition
    actions.Add(new FadeAction(83.1f, 84f,    FadeType.IN,    FadeColour.Black));

    // Scene Eight
    actions.Add(new SegmentAnimatorAction(83.5f,   101,   "Segment_08"));
    actions.Add(new SubtitleAction(84f, 87f,  "But it was the Humans who expanded their empire.", true, "intromovie.subtitle.16"));
    actions.Add(new SubtitleAction(88f, 92f,  "Seizing control of the land beyond Ironvale.", true, "intromovie.subtitle.17"));
    actions.Add(new SubtitleAction(93f, 99f,  "The lust for power and continued aggression would bring the realm to the brink of war...", true, "intromovie.subtitle.18"));

    actions.Add(new FadeAction(100f,101f,     FadeType.OUT,   FadeColour.Black));

    // Scene 8 to 9 segue transition
    actions.Add(new FadeAction(101.1f, 102f,  FadeType.IN,    FadeColour.Black));

    // Scene Nine
    actions.Add(new SegmentAnimatorAction(101.5f,  114, "Segment_09"));
    actions.Add(new FadeAction(113f,114f,     FadeType.OUT,   FadeColour.Black));

    // Final scene
    actions.Add(new SceneSwitchAction(114f,116f));

    // List.Sort is not stable, so actions with equal start times (such as the three at 13.6 s) can
    // swap places; nothing shown depends on their order.
    actions.Sort(StartTimeComparer.Comparer);

    debug("Actions scheduled: {0}", actions.Count);
  }

  /// <summary>
  /// Go through the timeline of scheduled actions triggering actions at the specified time and
  /// abandoning old actions.
  /// </summary>
  private IEnumerator RunMovieActions() {
    var timelineStart = Time.time;

    // start it playing...
    debug("Start Soundtrack");
    SoundManager.PlayMusic("Music/Music_Intro");

    ELNERO_List<int> deleteList = new ELNERO_List<int>();

    // The loop ends only when every action has completed; an action that never reaches Complete
    // keeps the coroutine alive for good.
    while (actions.Count > 0) {
      // Uses Time.time while the FUX events use the Stopwatch, so the two clocks drift apart if
      // time scale or pauses differ.
      var elapsed = Time.time - timelineStart;

      // Examine all actions and complete those which have expired.
      // Trigger new actions.
      for (var i = 0; i < actions.Count; i++) {
        ITimelineAction action = actions[i];

        // Completion is checked before triggering, so an action never goes New to Complete in one
        // frame; one whose end has already passed is triggered now and removed no earlier than the
        // next frame.
        if ((action.EndTime() <= elapsed) &&
            (action.Status() == MovieActionState.Active) ) {
          action.SetStatus(MovieActionState.Complete);
          EndAction(action);
          deleteList.Add(i);
        } else if ((action.StartTime() <= elapsed) &&
                   (action.Status() == MovieActionState.New) ) {
          action.SetStatus(MovieActionState.Active);
          TriggerAction(action);
        }
      }

      // Remove all completed actions...
      if (deleteList.Count > 0) {
        // Indices are collected in ascending order, so removing from the end backwards keeps the
        // earlier indices valid.
        for (var i=deleteList.Count-1;i>=0;i--) {
          debug("Remove:" + actions[deleteList[i]].ToString());
          actions.RemoveAt(deleteList[i]);
        }
        deleteList.Clear();
      }

      yield return null;
    }
  }

  /// <summary>
  /// This is the coroutine in charge of performed the actual fade in/out of either a black or white
  /// overlay of the movie.
  /// </summary>
  private IEnumerator FadeTransition(FadeType type, FadeColour color, float duration) {
    // A single shared flag: if a second fade starts before the first tween finishes, the first
    // callback clears it and both coroutines stop waiting.
    fadeInProgress = true;

    UISprite fadeBackground = (color == FadeColour.Black
                  ? this.blackForeground : this.whiteForeground);
    float fromAlpha = 0.0f;
    float toAlpha = 0.0f;

    if (type == FadeType.IN) {
      fromAlpha   = 1.0f;
      toAlpha     = 0.0f;

      fadeBackground.alpha  = fromAlpha;
      fadeBackground.gameObject.SetActive(true);
    } else {
      fromAlpha   = 0.0f;
      toAlpha     = 1.0f;

      fadeBackground.alpha  = fromAlpha;
      fadeBackground.gameObject.SetActive(true);
    }

    // TweenAlpha.Begin reuses and restarts any tween already on the object, so the explicit from
    // value is needed to pin the start alpha.
    TweenAlpha tween = TweenAlpha.Begin(fadeBackground.gameObject, duration, toAlpha);
    tween.from = fromAlpha;
    tween.AddOnFinished(new EventDelegate(OnFadeTweenComplete));

    // Waits on the NGUI finished callback rather than on elapsed time, so the overlay is hidden
    // only after it is fully transparent.
    while (fadeInProgress) {
      yield return null;
    }

    // A fade-out leaves the overlay opaque and active, covering the gap until the next fade-in
    // hides it.
    if (type == FadeType.IN) {
      fadeBackground.gameObject.SetActive(false);
    }
  }

  private void OnFadeTweenComplete() {
    fadeInProgress = false;
  }

  /// <summary>
  /// Trigger the action appropriately depending on the type of movie action is passed in.
  /// </summary>
  private void TriggerAction(ITimelineAction t) {
    if (t is FadeAction) {
      TriggerFadeAction(t as FadeAction);
    } else if (t is SegmentAnimatorAction) {
      TriggerSegmentAction(t as SegmentAnimatorAction);
    } else if (t is SubtitleAction) {
      TriggerSubtitleAction(t as SubtitleAction);
    } else if (t is SceneSwitchAction) {
      TriggerSceneSwitchAction(t as SceneSwitchAction);
    }
  }

  /// <summary>
  /// Terminate an action of a specific type.
  /// </summary>
  private void EndAction(ITimelineAction t) {
    if (t is FadeAction) {
      EndFadeAction(t as FadeAction);
    } else if (t is SegmentAnimatorAction) {
      EndSegmentAction(t as SegmentAnimatorAction);
    } else if (t is SubtitleAction) {
      EndSubtitleAction(t as SubtitleAction);
    }
  }

  /// <summary>
  /// Build and run the coroutine to perform the fade transition at the appropriate time.
  /// </summary>
  private void TriggerFadeAction(FadeAction t) {
    // Duration in seconds; for example 12.5 to 13.5 gives a 1 s fade.
    var d = t.EndTime() - t.StartTime();
    debug("{3} - Start Fade: {0}, {1}, {2}", t.type, t.colour, d, Time.time);
    StartCoroutine(FadeTransition(t.type, t.colour, d));
  }

  /// <summary>
  /// Show the subtitle text, localized when required, in the subtitle label.
  /// </summary>
  private void TriggerSubtitleAction(SubtitleAction t) {
    if (t.localized) {
      // With localized set, the English text is ignored and only the key is looked up.
      this.subtitleLabel.text = Localization.Get(t.key);
    } else {
      this.subtitleLabel.text = t.text;
    }
  }

  /// <summary>
  /// The SegmentAction specifies which segment is to be shown at the given time and effectively
  /// turns on and runs the associated media animation sequences.
  /// </summary>
  private void TriggerSegmentAction(SegmentAnimatorAction t) {
    debug("{1} - Start {0}", t.segmentName, Time.time);

    var segment = this.segmentIndex[t.segmentName];
    segment.Activate();
  }

  private void TriggerSceneSwitchAction(SceneSwitchAction t) {

    // finish movie FUX event
    Dispatcher.FireEvent<FUXStepCompleteEventArgs>(this,
              new FUXStepCompleteEventArgs(FUXStepCompleteEventArgs.Step.FinishMovie,
                 movieTimer.ElapsedMilliseconds/1000, false, false, null, null, null));

    debug("{1} - Start {0}", t.ToString(), Time.time);
    SceneManager.Instance.TransitionToHomeRealm();
  }

  private void EndFadeAction(FadeAction t) {
  }

  private void EndSubtitleAction(SubtitleAction t) {
    this.subtitleLabel.text = string.Empty;
  }

  private void EndSegmentAction(SegmentAnimatorAction t) {
    debug("{1} - End {0}", t.segmentName, Time.time);

    var segment = this.segmentIndex[t.segmentName];
    segment.Terminate();
  }
}
