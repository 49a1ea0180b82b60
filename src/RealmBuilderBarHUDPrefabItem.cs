/*
 * Drives the realm builder bar panel. Show switches on its filter, exit, vinyette and center-map
 * objects. ExitRealmBuilderView runs ConfirmExit, which asks for a yes/no answer only when
 * GUIRealmBuilderBar reports unsaved changes. It then calls Cleanup, hides the builder panel
 * through RealmViewHUDManager, and switches off those objects and the bar's labels. When the hide
 * ends, OnFinishHiding shows the main realm view, raises the pending popups again and marks the
 * realm dirty.
 */
using UnityEngine;
using System.Collections;
using GarleVel.Realm;
using System;

public class RealmBuilderBarHUDPrefabItem : HUDPrefabItem {

	#region Public Members
	public GameObject filterGo;
	public GameObject exitGo;
	public GameObject vinyetteGo;
	public GameObject centerMapNodeGo;
	#endregion

	private RealmViewHUDManager _hudManager;

	/// <summary>
	/// Searches once under the GameManager's object, including inactive children, and caches the
	/// result. If nothing is found, it returns null and searches again on the next access.
	/// </summary>
	private RealmViewHUDManager hudManager
	{
		get
		{
			if(_hudManager == null)
				_hudManager = Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>(true);
			return _hudManager;
		}
	}

	public override void Show()
	{
		base.Show();
		if(filterGo != null)
			filterGo.SetActive(true);
		if(exitGo != null)
			exitGo.SetActive(true);
		if(vinyetteGo != null)
			vinyetteGo.SetActive(true);

		if (centerMapNodeGo != null)
		{
			centerMapNodeGo.SetActive(true);
		}

		// transitionTween is inherited, and its object is activated along with the panel's own
		// object.
		if(transitionTween != null)
			transitionTween.gameObject.SetActive(true);
		this.gameObject.SetActive(true);
	}

	public void ExitRealmBuilderView()
	{
        // ConfirmExit yields true or false for the exit, but the value is not read here.
        this.StartCoroutine<bool>(ConfirmExit());
	}

    IEnumerator ConfirmExit()
    {
        // Only unsaved changes need confirmation. Otherwise the else branch leaves the view
        // straight away.
        if (Singleton<GUIRealmBuilderBar>.Exists() && Singleton<GUIRealmBuilderBar>.Instance.isDirty)
        {
            string titleText = Localization.Get("realmbuilder.title");
            string bodyText = Localization.Get("realmbuilder.exitNotSaved");
            Coroutine<PopUpDialogBox.Button> areYouSure = this.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(titleText, bodyText, Localization.Get("popup.yes"), Localization.Get("popup.no")));
            // Waits until the player picks a button; Value then holds the chosen one.
            yield return areYouSure.coroutine;

            // Button1 is the yes button, passed first to WaitForDialog. A no answer falls through
            // to the final yield of false, and the builder stays open.
            if (areYouSure.Value == PopUpDialogBox.Button.Button1)
            {
                if (hudManager != null)
                {
                    // When Cleanup returns false, an error dialog is shown and awaited before
                    // false is yielded.
                    if (!Singleton<GUIRealmBuilderBar>.Instance.Cleanup())
                    {
                        var okDialog = this.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(Localization.Get("realmbuilder.title"), Localization.Get("realmbuilder.error"), Localization.Get("OK")));
                        yield return okDialog.coroutine;
                        yield return false;
                    }

                    // Hides the builder panel at once. OnFinishHiding then brings back the main
                    // realm view.
                    hudManager.TransitionImmediately(RealmViewHUDManager.Panels.RealmBuilderView, RealmViewHUDManager.PanelActions.Hide, OnFinishHiding);
                    if (filterGo != null)
                        filterGo.SetActive(false);
                    if (exitGo != null)
                        exitGo.SetActive(false);
                    if (vinyetteGo != null)
                        vinyetteGo.SetActive(false);

                    if (centerMapNodeGo != null)
                    {
                        centerMapNodeGo.SetActive(false);
                    }

                    if (Singleton<GUIRealmBuilderBar>.Instance.titleLabel != null)
                        Singleton<GUIRealmBuilderBar>.Instance.titleLabel.gameObject.SetActive(false);
                    if (Singleton<GUIRealmBuilderBar>.Instance.promptLabel != null)
                        Singleton<GUIRealmBuilderBar>.Instance.promptLabel.gameObject.SetActive(false);
                }

                yield return true;
            }
        }
        else
        {
            // These are the same exit steps as the confirmed path, run without asking.
            if (hudManager != null)
            {
                if (!Singleton<GUIRealmBuilderBar>.Instance.Cleanup())
                {
                    var okDialog = this.StartCoroutine<PopUpDialogBox.Button>(Singleton<DialogManager>.Instance.WaitForDialog(Localization.Get("realmbuilder.title"), Localization.Get("realmbuilder.error"), Localization.Get("OK")));
                    yield return okDialog.coroutine;
                    yield return false;
                }

                hudManager.TransitionImmediately(RealmViewHUDManager.Panels.RealmBuilderView, RealmViewHUDManager.PanelActions.Hide, OnFinishHiding);
                if (filterGo != null)
                    filterGo.SetActive(false);
                if (exitGo != null)
                    exitGo.SetActive(false);
                if (vinyetteGo != null)
                    vinyetteGo.SetActive(false);

                if (centerMapNodeGo != null)
                {
                    centerMapNodeGo.SetActive(false);
                }

                if (Singleton<GUIRealmBuilderBar>.Instance.titleLabel != null)
                    Singleton<GUIRealmBuilderBar>.Instance.titleLabel.gameObject.SetActive(false);
                if (Singleton<GUIRealmBuilderBar>.Instance.promptLabel != null)
                    Singleton<GUIRealmBuilderBar>.Instance.promptLabel.gameObject.SetActive(false);
            }

            yield return true;
        }

        // Reached when the player answers no.
        yield return false;
	}

	/// <summary>
	/// Runs as the callback of the builder panel's hide transition, so it follows every successful
	/// exit from either branch of ConfirmExit.
	/// </summary>
	public void OnFinishHiding(object sender, EventArgs args)
	{
        if (hudManager != null) 
		    hudManager.Transition(RealmViewHUDManager.Panels.MainRealmView, RealmViewHUDManager.PanelActions.Show);

		if(Singleton<BaseBuildingManager>.Instance.callToAction != null)
			Singleton<BaseBuildingManager>.Instance.callToAction.ShowAllAppropriatePopups(true);

        if (DailyBonusManager.Exists()) DailyBonusManager.Instance.ShowSummonGatePopup();

		// mark dirty so realm stats are recalculated
		PlayerDataManager.Instance.GetActiveRealm().MarkDirty(this, RealmChangedEventArgs.Priority.High);
	}
}
