/*
 * Button for one crest in the crest selector. A crest with a points cost is locked until the
 * player's guild has enough points, and a player with no guild is locked out of every crest that
 * has a cost. Picking an unlocked crest sets the editor's working icon and redraws the summary.
 */
using UnityEngine;
using GarleVel.Realm;


public class GuildEditCrestButton : ELNERO_MonoBehaviour {
	public UISprite				sprite;
	public ELNERO_UIButton			button;

	private GuildDialogEditView editor;

	private int pointsRequiredToUnlock;

	public void Setup(GuildDialogEditView editor, string spritename) {
		this.editor = editor;
		this.sprite.spriteName = spritename;
	}

	public void SetPointsRequired(int points) {
		this.pointsRequiredToUnlock = points;
		RefreshLockedState();
	}

	private void RefreshLockedState() {
		var g = PlayerDataManager.Instance.Guild;
		// Without a guild, any cost above 0 locks the crest. With a guild, the guild's points must
		// reach the cost.
		bool locked = pointsRequiredToUnlock > 0;
		if (g != null) {
			locked = g.GetPoints() < pointsRequiredToUnlock;
		}
		base.GetComponent<WidgetGroupStyleSwapper>().Apply(locked ? "locked" : "unlocked");
	}

	public void Clicked() {
		if (editor == null || editor.Guild == null) {
			return;
		}
		// The lock state is checked again on each click, because the guild's points may have
		// changed since Setup.
		RefreshLockedState();

		var g = PlayerDataManager.Instance.Guild;

		if (g != null && g.GetPoints() < pointsRequiredToUnlock ||
			g == null && pointsRequiredToUnlock > 0) {
			// The locked message shows the required points.
			Singleton<MessageDisplay>.Instance.AddMessage(string.Format(LanguageManager.TryAndGetLocString("guild.edit.crest.locked", null), GarleVel.Utils.Text.FormatInteger(pointsRequiredToUnlock)));
			return;
		}

		editor.Guild.icon = sprite.spriteName;
		editor.RefreshButtons();
	}
}
