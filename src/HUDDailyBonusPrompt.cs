/*
 * Wraps the faction prefab display in a localized in-progress dialog, shown before base.Show
 * starts and hidden again once the show has finished.
 */
using UnityEngine;

public class HUDDailyBonusPrompt : HUDFactionAssetBundleItem {

    public override void Show() {
        string title = Localization.Get("errdialog.dailyprompt.inprogress.title");
        string message = Localization.Get("errdialog.dailyprompt.inprogress.msg");

        Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(title, message, false);

        base.Show();
    }

    public override void OnShowFinished() {
        Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
        base.OnShowFinished();
    }
}
