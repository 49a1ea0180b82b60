/*
 * Queues pop-up dialogs and shows the head of the queue over a shared backplane that fades in and
 * whose collider is enabled while dialogs are up. Each Show* call instantiates a hidden dialog
 * from a prefab, wraps it with its callbacks in a DialogState and adds it to the queue. A dialog's
 * Init runs only when its state is shown. A click goes through DialogState.ClickHandler, which
 * first removes the state (hiding, later destroying, the dialog and showing the new head) and then
 * calls the caller's callback. The WaitFor* coroutines wrap this to yield the pressed button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DialogManager : Singleton<DialogManager> {

  public UISprite     backPlane;
  private TweenAlpha  alphaTween;

  public PopUpDialogBox             dialogPrefab;
  public PortraitPopupDialogBox     portraitDialogPrefab;
  public CallToActionPopupDialogBox callToActionDialogPrefab;

  /// <summary>
  /// A queue that acts like a stack for managing the lifetimes of dialogs.
  /// </summary>
  DialogStateQueue activeStates = new DialogStateQueue();

  /// <summary>
  /// Cancels every queued dialog, running each cancel callback, and fades the backplane out.
  /// </summary>
  public void CancelCurrentState() {
    CancelAndHideActiveDialog();
  }

  /// <summary>
  /// Handles a dialog being clicked.
  /// </summary>
  void DialogClicked(object sender, PopUpDialogBox.PopUpDialogEventArgs e)
  {
      // The sender is the DialogState itself, since ClickHandler passes this; Remove hides that
      // dialog and shows the next head.
      DialogState state   = sender as DialogState;
      activeStates.Remove(state);
  }

  void SetupBackplaneAlphaTween() {
    // Built once on first show and reused: alpha 0 to 1 over 0.3 seconds with ease-out, played
    // forward on show and reversed when the queue empties.
    if (alphaTween == null) {
      alphaTween = TweenAlpha.Begin(backPlane.gameObject, 0f, 1f);
      alphaTween.from     = 0f;
      alphaTween.to       = 1f;
      alphaTween.duration = 0.3f;
      alphaTween.method   = UITweener.Method.EaseOut;
    }
  }
    DialogState SetupCallToActionDialogInternal()
    {
        return SetupDialogInternal(callToActionDialogPrefab);
    }
    DialogState SetupPortraitDialogInternal()
    {
        return SetupDialogInternal(portraitDialogPrefab);
    }
    DialogState SetupDialogInternal()
    {
        return SetupDialogInternal(dialogPrefab);
    }
    DialogState SetupDialogInternal(PopUpDialogBox prefab)
    {
        DialogState state = new DialogState();

        // The copy is parented under this manager with a reset local transform and kept inactive
        // until its state is shown.
        GameObject  dialogObject    = GameObject.Instantiate(prefab.gameObject) as GameObject;
        PopUpDialogBox dialog       = dialogObject.GetComponent<PopUpDialogBox>();

        state.dialog                = dialog;
        // ClickHandler runs this before any caller callback, so the queue is updated first.
        state.dialogManagerCallback = new PopUpDialogBox.ButtonClicked(DialogClicked);

        dialog.transform.parent     = this.transform;
        dialog.transform.LocalPRSReset();

        dialog.gameObject.SetActive(false);

        return state;
    }

    /// <summary>
    /// Returns the DialogState as an opaque object that the WaitFor* helpers cast back. One
    /// ClickHandler serves both button and cancel and routes by the pressed button. Init sits in a
    /// closure, so text and handlers are set only when the state is shown.
    /// </summary>
    public object ShowDialog(string title, string body, string buttonText, PopUpDialogBox.ButtonClicked buttonClicked = null, PopUpDialogBox.ButtonClicked cancelClicked = null, HUDPrefabItem.OnScalingFinished fadeFinished = null, bool doLocalization = true)
  {
      DialogState state = SetupDialogInternal();

      state.button1Clicked = buttonClicked;
      // Assigned only when given; otherwise the field stays null and a cancel calls nothing.
      if (cancelClicked != null) state.cancelClicked = cancelClicked;
      state.Init = () => state.dialog.Init(title, body, buttonText, state.ClickHandler, state.ClickHandler, fadeFinished, doLocalization);
      activeStates.Add(state);

      return state;
  }

  public object ShowDialog(string title, string body, string button1Text, PopUpDialogBox.ButtonClicked button1Clicked, string button2Text, PopUpDialogBox.ButtonClicked button2Clicked, PopUpDialogBox.ButtonClicked cancelClicked = null, HUDPrefabItem.OnScalingFinished fadeFinished = null, bool doLocalization = true) {
      DialogState state     = SetupDialogInternal();

      state.button1Clicked  = button1Clicked;
      state.button2Clicked  = button2Clicked;
      if (cancelClicked != null) state.cancelClicked = cancelClicked;
      // Button 1 gets the green style, button 2 the red one, and the close button is shown.
      state.Init            = () => state.dialog.Init(title, body, button1Text, state.ClickHandler, button2Text, state.ClickHandler, state.ClickHandler, fadeFinished, doLocalization, true, "button.green", "button.red");
      activeStates.Add(state);

      return state;
  }

    /// <summary>
    /// Like the overload above, but the caller picks both button styles and whether the close
    /// button shows.
    /// </summary>
    public object ShowDialog(string title, string body, string button1Text, string button1Style, PopUpDialogBox.ButtonClicked button1Clicked, string button2Text, string button2Style, PopUpDialogBox.ButtonClicked button2Clicked, PopUpDialogBox.ButtonClicked cancelClicked, HUDPrefabItem.OnScalingFinished fadeFinished = null, bool doLocalization = true, bool showCloseButton= true)
    {
        DialogState state = SetupDialogInternal();

        state.button1Clicked = button1Clicked;
        state.button2Clicked = button2Clicked;
        if (cancelClicked != null) state.cancelClicked = cancelClicked;
        state.Init = () => state.dialog.Init(title, body, button1Text,  state.ClickHandler, button2Text, state.ClickHandler, state.ClickHandler, fadeFinished, doLocalization
                                                                         , showCloseButton, button1Style, button2Style);
        activeStates.Add(state);

        return state;
    }

  /// <summary>
  /// Passes an amount and a resource currency to the dialog in place of button text; only the
  /// button 1 and cancel callbacks are stored.
  /// </summary>
  public object ShowDialog(string title, string body, int amount, PopUpDialogBox.ButtonClicked button1Clicked, GameData.ResourceCurrency resource, PopUpDialogBox.ButtonClicked cancelClicked, HUDPrefabItem.OnScalingFinished fadeFinished, bool doLocalization = true) {
      DialogState state = SetupDialogInternal();

      state.button1Clicked  = button1Clicked;
      if (cancelClicked != null) state.cancelClicked = cancelClicked;
      state.Init = () => state.dialog.Init(title, body, amount, state.ClickHandler, resource, state.ClickHandler, fadeFinished, doLocalization);
      activeStates.Add(state);

      return state;
  }
  

  public object ShowSpecialDialog(SpecialPopupDialogBox dialogPrefab) {
        DialogState state   = SetupDialogInternal(dialogPrefab);

        // No caller callbacks are stored, so a click only removes the dialog from the queue; title
        // and body are empty and localization is off.
        state.Init = () => state.dialog.Init(string.Empty, string.Empty, 0, state.ClickHandler, GameData.ResourceCurrency.UNDEFINED, state.ClickHandler, null, false);
        activeStates.Add(state);

        return state;
    }

  public object ShowSpecialDialog(SpecialPopupDialogBox dialogPrefab, string title, string body, string buttonText, PopUpDialogBox.ButtonClicked buttonClicked, PopUpDialogBox.ButtonClicked cancelClicked = null, HUDPrefabItem.OnScalingFinished fadeFinished = null, bool doLocalization = true) {
      DialogState state   = SetupDialogInternal(dialogPrefab);

      state.button1Clicked  = buttonClicked;
      if (cancelClicked != null) state.cancelClicked = cancelClicked;
      state.Init            = () => state.dialog.Init(title, body, buttonText, state.ClickHandler, state.ClickHandler, fadeFinished, doLocalization);
      activeStates.Add(state);

      return state;
  }

    public object ShowPortraitDialog(string title, string body, string buttonText, PopUpDialogBox.ButtonClicked buttonClicked, PopUpDialogBox.ButtonClicked cancelClicked, HUDPrefabItem.OnScalingFinished fadeFinished,  string portraitSprite, bool doLocalization = true)
    {
        DialogState state = SetupPortraitDialogInternal();

        state.button1Clicked = buttonClicked;
        if (cancelClicked != null) state.cancelClicked = cancelClicked;
        // state.dialog was instantiated from portraitDialogPrefab, so it is read as a
        // PortraitPopupDialogBox to reach the portrait Init overload.
        var dlg = (PortraitPopupDialogBox)state.dialog;
        state.Init = () => dlg.Init(title, body, buttonText, state.ClickHandler, state.ClickHandler, fadeFinished, portraitSprite, doLocalization);
        activeStates.Add(state);

        return state;
    }

    public object ShowCallToActionDialog(string title, string body, string buttonText, PopUpDialogBox.ButtonClicked buttonClicked, PopUpDialogBox.ButtonClicked cancelClicked, HUDPrefabItem.OnScalingFinished fadeFinished, string portraitSprite, string tip, bool doLocalization = true)
    {
        DialogState state = SetupCallToActionDialogInternal();
        state.button1Clicked = buttonClicked;
        if (cancelClicked != null) state.cancelClicked = cancelClicked;
        var dlg = (CallToActionPopupDialogBox)state.dialog;
        // Unlike the other Show* methods, this passes Button1Handler, which is null when no button
        // callback was given, and CancelHandler, which is always ClickHandler.
        state.Init = () => dlg.Init(title, body, buttonText, state.Button1Handler, state.CancelHandler, fadeFinished, portraitSprite, tip, doLocalization);
        activeStates.Add(state);
        return state;
    }
    /// <summary>
    /// Coroutine: one delegate for both button and cancel records the pressed button. It waits
    /// until a button is recorded, then for the fade-out unless the state was never shown, and
    /// yields the button as its last value, so Current ends as, for example, Button1 or Cancel.
    /// </summary>
    public IEnumerator WaitForCallToActionDialog(string title, string body, string buttonText, string portraitSprite, string tip, bool doLocalization= true)
    {
        PopUpDialogBox.Button   buttonClicked   = PopUpDialogBox.Button.Undefined;
        bool                    fadedOut        = false;

        PopUpDialogBox.ButtonClicked        clickedDelegate     = (sender, args) => { buttonClicked = args.buttonPressed; };
        HUDPrefabItem.OnScalingFinished     fadeFinishedDelegate    = () => { fadedOut = true; };

        // If the state is cancelled while still queued, initialized stays false and the fade wait
        // is skipped.
        DialogState state = ShowCallToActionDialog(title, body, buttonText, clickedDelegate, clickedDelegate, fadeFinishedDelegate, portraitSprite, tip, doLocalization) as DialogState;

        while (buttonClicked == PopUpDialogBox.Button.Undefined) yield return null;
        while (!fadedOut && state.initialized) yield return null;

        yield return buttonClicked;
    }
    /// <summary>
    /// Same pattern as WaitForCallToActionDialog, for the portrait dialog.
    /// </summary>
    public IEnumerator WaitForPortraitDialog(string title, string body, string buttonText, string portraitSprite, bool doLocalization = true)
    {
        PopUpDialogBox.Button   buttonClicked   = PopUpDialogBox.Button.Undefined;
        bool                    fadedOut        = false;

        PopUpDialogBox.ButtonClicked        clickedDelegate     = (sender, args) => { buttonClicked = args.buttonPressed; };
        HUDPrefabItem.OnScalingFinished     fadeFinishedDelegate    = () => { fadedOut = true; };

        DialogState state = ShowPortraitDialog(title, body, buttonText, clickedDelegate, clickedDelegate, fadeFinishedDelegate, portraitSprite, doLocalization) as DialogState;

        while (buttonClicked == PopUpDialogBox.Button.Undefined) yield return null;
        while (!fadedOut && state.initialized) yield return null;

        yield return buttonClicked;
    }

    /// <summary>
    /// Same pattern, for the plain one-button dialog.
    /// </summary>
    public IEnumerator WaitForDialog(string title, string body, string buttonText, bool doLocalization = true) {
      PopUpDialogBox.Button   buttonClicked   = PopUpDialogBox.Button.Undefined;
      bool                    fadedOut        = false;

      PopUpDialogBox.ButtonClicked        clickedDelegate     = (sender, args) => { buttonClicked = args.buttonPressed; };
      HUDPrefabItem.OnScalingFinished     fadeFinishedDelegate    = () => { fadedOut = true; };

      DialogState state = ShowDialog(title, body, buttonText, clickedDelegate, clickedDelegate, fadeFinishedDelegate, doLocalization) as DialogState;

      while (buttonClicked == PopUpDialogBox.Button.Undefined) yield return null;
      while (!fadedOut && state.initialized) yield return null;

      yield return buttonClicked;
  }

  /// <summary>
  /// Same pattern, for the two-button dialog; either button or cancel ends the first wait.
  /// </summary>
  public IEnumerator WaitForDialog(string title, string body, string button1Text, string button2Text, bool doLocalization = true) {
      PopUpDialogBox.Button   buttonClicked   = PopUpDialogBox.Button.Undefined;
      bool                    fadedOut        = false;

      PopUpDialogBox.ButtonClicked        clickedDelegate     = (sender, args) => { buttonClicked = args.buttonPressed; };
      HUDPrefabItem.OnScalingFinished     fadeFinishedDelegate    = () => { fadedOut = true; };

      DialogState state = ShowDialog(title, body, button1Text, clickedDelegate, button2Text, clickedDelegate, clickedDelegate, fadeFinishedDelegate, doLocalization) as DialogState;

      while (buttonClicked == PopUpDialogBox.Button.Undefined) yield return null;
      while (!fadedOut && state.initialized) yield return null;

      yield return buttonClicked;
  }

  /// <summary>
  /// Same pattern, for the amount-and-resource dialog.
  /// </summary>
  public IEnumerator WaitForDialog(string title, string body, int amount, GameData.ResourceCurrency resource, bool doLocalization = true) {
      PopUpDialogBox.Button   buttonClicked   = PopUpDialogBox.Button.Undefined;
      bool                    fadedOut        = false;

      PopUpDialogBox.ButtonClicked        clickedDelegate     = (sender, args) => { buttonClicked = args.buttonPressed; };
      HUDPrefabItem.OnScalingFinished     fadeFinishedDelegate    = () => { fadedOut = true; };

      DialogState state = ShowDialog(title, body, amount, clickedDelegate, resource, clickedDelegate, fadeFinishedDelegate, doLocalization) as DialogState;

      while (buttonClicked == PopUpDialogBox.Button.Undefined) yield return null;
      while (!fadedOut && state.initialized) yield return null;

      yield return buttonClicked;
  }

  /// <summary>
  /// Takes states from the tail: each one's cancel callback runs, then RemoveLast hides it and,
  /// while others remain, shows the new head. Afterwards the backplane stops taking input, and the
  /// fade is reversed if it was ever built.
  /// </summary>
  void CancelAndHideActiveDialog() {
      while (activeStates.Count > 0) {
          DialogState state = activeStates.Last;
          if (state != null) {
              state.Cancelled();
              activeStates.RemoveLast();
          }
      }

    if (activeStates.Count != 0) Debug.LogWarning("DialogManager.activeStates not empty!");

    backPlane.GetComponent<Collider>().enabled    = false;
    if (alphaTween != null) alphaTween.PlayReverse();
  }

  /// <summary>
  /// Pairs one dialog instance with the caller's callbacks and the manager's click callback;
  /// priority orders it in the queue and waitForUser defers its showing.
  /// </summary>
  private class DialogState {
      public PopUpDialogBox             dialog;
      public PopUpDialogBox.ButtonClicked    button1Clicked;
      public PopUpDialogBox.ButtonClicked    button2Clicked;
      public PopUpDialogBox.ButtonClicked    cancelClicked;
      public PopUpDialogBox.ButtonClicked    dialogManagerCallback;
      public int              priority;
      public bool             waitForUser;
      public Action           Init;
      public bool             initialized;

      /// <summary>
      /// Returns ClickHandler only when a button 1 callback exists, so the dialog gets null
      /// otherwise; Button2Handler does the same for button 2.
      /// </summary>
      public PopUpDialogBox.ButtonClicked Button1Handler {
          get { PopUpDialogBox.ButtonClicked result = null; if (button1Clicked != null) result = ClickHandler; return result; }
      }
      public PopUpDialogBox.ButtonClicked Button2Handler {
          get { PopUpDialogBox.ButtonClicked result = null; if (button2Clicked != null) result = ClickHandler; return result; }
      }
      public PopUpDialogBox.ButtonClicked CancelHandler {
          get { return ClickHandler; }
      }

      /// <summary>
      /// The manager callback runs first, so when the caller's callback runs this dialog is already
      /// hiding and the next head has been shown. Example: a Button2 press removes the state, then
      /// calls button2Clicked with the dialog as sender.
      /// </summary>
      public void ClickHandler(object sender, PopUpDialogBox.PopUpDialogEventArgs e) {
          dialogManagerCallback(this, e);
          switch (e.buttonPressed) {
              case PopUpDialogBox.Button.Button1:    if (button1Clicked != null) button1Clicked(dialog, e);      break;
              case PopUpDialogBox.Button.Button2:    if (button2Clicked != null) button2Clicked(dialog, e);      break;
              case PopUpDialogBox.Button.Cancel:     if (cancelClicked  != null) cancelClicked (dialog, e);      break;
          }
      }

      /// <summary>
      /// Used when the dialog is dropped without a click; raises the cancel callback with the
      /// Cancel event args and leaves the queue alone.
      /// </summary>
      public void Cancelled() {
          if (cancelClicked != null) cancelClicked(dialog, PopUpDialogBox.PopUpDialogEventArgs.Cancel);
      }

      /// <summary>
      /// With waitForUser, showing is handed to the realm HUD's CallWhenInactive; if there is no
      /// HUD or it returns false, the dialog shows now.
      /// </summary>
      public void Show() {
          if (waitForUser) {
              RealmViewHUDManager hud    = Singleton<GameManager>.Instance.GetComponentInChildren<RealmViewHUDManager>();
              if (hud == null || !hud.CallWhenInactive(ShowInternal)) {
                  ShowInternal();
              }
          } else {
              ShowInternal();
          }
      }

      /// <summary>
      /// The backplane tween must exist before PlayForward, hence the setup call. Init runs after
      /// dialog.Show, and initialized is set last; the WaitFor* coroutines read it.
      /// </summary>
      private void ShowInternal() {
          dialog.Show();

          var parent       = Singleton<DialogManager>.Instance;
          
          parent.SetupBackplaneAlphaTween();

          parent.backPlane.enabled                        = true;
          parent.backPlane.GetComponent<Collider>().enabled     = true;
          parent.alphaTween.PlayForward();

          if (Init != null)   Init();
          initialized = true;
      }
  }

  /// <summary>
  /// Ordered list of states whose head is the dialog on screen. Removing a state hides it and shows
  /// the new head, and a count cap cancels tail entries.
  /// </summary>
  private class DialogStateQueue : ICollection<DialogState> {
      private LinkedList<DialogState>   m_list      = new LinkedList<DialogState>();
      private int                 m_maxCount  = Int32.MaxValue;

    bool ICollection<DialogState>.IsReadOnly {
      get {
        return false;
      }
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return (System.Collections.IEnumerator)m_list.GetEnumerator();
    }

    /// <summary>
    /// Values below 1 throw; lowering the cap cancels and drops tail states at once.
    /// </summary>
    public int MaxCount {
          get {
              return m_maxCount;
          }
          set {
              if (value <= 0) throw new ArgumentOutOfRangeException();
              m_maxCount = value;
              CancelExtraDialogs();
          }
      }

      public DialogState First {
          get { var node = m_list.First; return node == null ? null : node.Value; }
      }

      public DialogState Last {
          get { var node = m_list.Last;  return node == null ? null : node.Value; }
      }

      public void RemoveLast() {
          var node = m_list.Last;
          if (node != null) {
              m_list.RemoveLast();
              if (node.Value != null) CleanUpState(node.Value);
          }
      }
      public void RemoveFirst() {
          var node = m_list.First;
          if (node != null) {
              m_list.RemoveFirst();
              if (node.Value != null) CleanUpState(node.Value);
          }
      }

      /// <summary>
      /// An empty queue shows the item at once. Otherwise the item goes after the last node from
      /// the tail whose priority is not lower than its own, never before the head, so the dialog on
      /// screen stays first. Example: priorities [0, 5, 1] plus a new 3 give [0, 5, 3, 1]; with
      /// equal priorities it goes to the end. The new item is not shown here.
      /// </summary>
      public void Add(DialogState item) {
          if (m_list.Count == 0) {
              m_list.AddFirst(item);
              item.Show();
          } else {
              var first = m_list.First;

              var i = m_list.Last;
              while (i != null && i != first && i.Value != null && i.Value.priority < item.priority) i = i.Previous;

              if (i == null) m_list.AddLast(item);
              else m_list.AddAfter(i, item);

              CancelExtraDialogs();
          }
      }

      /// <summary>
      /// Each state is cleaned up while still in the list, so CleanUpState takes its non-empty
      /// branch before the list is emptied.
      /// </summary>
      public void Clear() {
          foreach (DialogState state in m_list) CleanUpState(state);
          m_list.Clear();
      }

      public bool Contains(DialogState item) {
          return m_list.Contains(item);
      }

      public void CopyTo(DialogState[] array, int arrayIndex) {
          m_list.CopyTo(array, arrayIndex);
      }

      /// <summary>
      /// Cleanup runs only if the item was present, so removing the same state twice does nothing
      /// the second time.
      /// </summary>
      public bool Remove(DialogState item) {
          bool result = m_list.Remove(item);
          if (result) CleanUpState(item);
          return result;
      }

      public int Count {
          get { return m_list.Count; }
      }

      public IEnumerator<DialogState> GetEnumerator() {
          return m_list.GetEnumerator();
      }

      /// <summary>
      /// OnHidden is attached before Hide so the dialog is destroyed once hiding finishes. If the
      /// queue is now empty, the backplane stops taking input and fades out; otherwise the head is
      /// shown.
      /// </summary>
      private void CleanUpState(DialogState state) {
          state.dialog.HideFinished += OnHidden;
          state.dialog.Hide();

          if (m_list.Count == 0) {
              DialogManager parent = Singleton<DialogManager>.Instance;
              parent.backPlane.GetComponent<Collider>().enabled = false;
              parent.alphaTween.PlayReverse();
          } else {
              m_list.First.Value.Show();
          }
      }

      private void OnHidden(object sender, EventArgs args) {
          PopUpDialogBox dialog       = sender as PopUpDialogBox;
          if (dialog != null) {
              dialog.transform.parent   = null;
              dialog.HideFinished   -= OnHidden;
              UnityEngine.Object.Destroy(dialog.gameObject);
          }
      }

      /// <summary>
      /// Trims from the tail while over the cap. Each dropped state gets its cancel callback and
      /// cleanup while its node is still in the list, and the list's own RemoveLast then drops it,
      /// so cleanup does not run twice.
      /// </summary>
      private void CancelExtraDialogs() {
          while (m_list.Count > m_maxCount) {
              var node  = m_list.Last;
              if (node != null && node.Value != null) {
                  var dialog    = node.Value;
                  dialog.Cancelled();
                  CleanUpState(dialog);
              }
              m_list.RemoveLast();
          }
      }
  }
}
