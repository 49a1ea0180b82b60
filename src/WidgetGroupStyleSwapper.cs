/*
 * Switches named sets of visual styles on UI objects. Apply finds a style group by name, and each
 * WidgetStyle in it applies colour, label style, button style and sprite name changes to its
 * target and, if asked, to all its descendants. A setting left empty or switched off is skipped,
 * so a style overrides only what it names.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class WidgetGroupStyleSwapper : ELNERO_MonoBehaviour
{
	public List<WidgetStyleGroup> widgetStyleGroups;

	public void Apply(String styleName) {
		for (int i = 0; i < widgetStyleGroups.Count; ++i) {
			// The name match ignores case, and only the first matching group is applied.
			if (styleName.Equals(widgetStyleGroups[i].name, System.StringComparison.InvariantCultureIgnoreCase)) {
				widgetStyleGroups [i].ApplyStyles();
				return;
			}
		}
		
		Debug.LogError("style " + styleName + " not found");
	}

	[Serializable]
	public class WidgetStyleGroup {
		public string	name;
		public List<WidgetStyle> styles;
		
		public void ApplyStyles() {
			for (int i = 0; i < styles.Count; ++i) {
				styles[i].ApplyStyle();
			}
		}
	}
	
	[Serializable]
	public class WidgetStyle
	{
		public GameObject target;
		public bool useCustomColor;
		public Color customColor = Color.white;
		public bool affectChildren;
		
		public string textColorStyle;
		public string buttonColorStyle;
		
		public string spriteName;

		public void ApplyStyle() {
			Apply(target);
			if (affectChildren) {
				// The true flag includes inactive descendants, and the list also holds the
				// target's own transform, so the target is styled a second time.
				var children = target.GetComponentsInChildren<Transform>(true);
				foreach (var child in children) {
					var go = child.gameObject;
					Apply(go);
				}
			}
		}

		private void Apply(GameObject go) {
			if (go == null) {
				return;
			}

			// Each object is switched on while styled, then switched off again only if it started
			// inactive.
			var initialState = go.activeSelf;
			NGUITools.SetActive(go, true);

			SetCustomColor(go);
			SetTextColor(go);
			SetSprite(go);
			SetButtonColorStyle(go);
			SetImageButtonSprite(go);

			if (!initialState) {
				NGUITools.SetActive(go, initialState);
			}
		}

		private void SetCustomColor(GameObject go) {
			if (!useCustomColor) {
				return;
			}
			
			// Only components on this object are changed; children are reached through
			// affectChildren.
			var widgets = go.GetComponents<UIWidget>();
			foreach (var widget in widgets) {
				widget.color = customColor;
			}
		}

		private void SetTextColor(GameObject go) {
			if ( string.IsNullOrEmpty(textColorStyle) ) {
				return;
			}

			var labels = go.GetComponents<ELNERO_UILabel>();
			foreach (var label in labels) {
				label.SetStyleColor(textColorStyle);
			}

		}

		private void SetSprite(GameObject go) {
			if ( string.IsNullOrEmpty(spriteName) ) {
				return;
			}

			var sprites = go.GetComponents<UISprite>();
			foreach (var sprite in sprites) {
				sprite.spriteName = spriteName;
			}
		}

		private void SetButtonColorStyle(GameObject go) {
			if ( string.IsNullOrEmpty(buttonColorStyle) ) {
				return;
			}
			var buttons = go.GetComponents<ELNERO_UIButton>();
			foreach (var button in buttons) {
				button.SetStyle(buttonColorStyle);
			}
		}

		/// <summary>
		/// The same spriteName also replaces the image button's target sprite and every state
		/// sprite, so hover, press and disable states show the same image.
		/// </summary>
		private void SetImageButtonSprite(GameObject go) {
			if ( string.IsNullOrEmpty(spriteName) ) {
				return;
			}

			var buttons = go.GetComponents<UIImageButton>();
			for (int i = 0; i < buttons.Length; ++i) {
				buttons[i].target.spriteName = 
				buttons[i].disabledSprite =
				buttons[i].normalSprite =
				buttons[i].hoverSprite =
				buttons[i].pressedSprite =
				spriteName;
			}

		}

	}
}
