/*
 * Shows a paged, faction-filtered ranking of guilds as a fixed set of cards. Start builds the
 * cards, selects the ALL faction filter and subscribes to the paginator. Paging moves topRank, the
 * first rank to request, and each request runs DoListGuilds as a coroutine. DoListGuilds waits on
 * a GuildListRequest, uses the reply size to decide whether the last page is known, and then fills
 * the cards. A filter change resets the faction, rank and paginator state.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using GarleVel.Utils;
using GarleVel.Realm;


public class GuildDialogAllGuildsView : ELNERO_MonoBehaviour {
	public const int		DISPLAYED = 20;
	/// <summary>
	/// Sentinel rank meaning "jump to the last page"; it also serves as the paginator's unknown
	/// last-page value.
	/// </summary>
	public const int		LAST_PAGE = 999999999;

	public GuildDialog 									guildDialog;

	public List<FilterButton>							filterButtons;

	public GUIPaginator									pageButtons;
	public UITable										guildCardTable;
	public UIScrollView									guildCardScroller;
	public GameObject									guildCardPrototype;

	private GameData.Faction							displayedFaction;
	/// <summary>
	/// Rank of the first guild requested for the current page, starting at 1.
	/// </summary>
	private int 										topRank = 1;

	private void Start() {
		SetupCards();

		ResetAllFilterButtons();
		displayedFaction = GameData.Faction.ALL;
		GetFilterButton(displayedFaction).SetSelected(true);

		pageButtons.PageChanged += PageButtonClicked;
		pageButtons.ShowLastPage = false;
	}

	private void OnDestroy() {
		pageButtons.PageChanged -= PageButtonClicked;
	}

	private void SetupCards() {
		guildCardPrototype.SetActive(false);
		// Starts at 1, so this adds DISPLAYED - 1 copies of the prototype under the card table,
		// all hidden until UpdateCards fills them.
		for (int i = 1; i < DISPLAYED; i++) {
			GameObject card = (GameObject)GameObject.Instantiate(guildCardPrototype);
			card.transform.parent = guildCardTable.transform;
			card.transform.LocalPRSReset();
			card.SetActive(false);
		}
	}

	public void Show() {
		StartCoroutine(DoListGuilds());
	}

	private void PageButtonClicked(object sender, GUIPaginator.PaginatorEventArgs args) {
		switch (args.pageButtonClicked) {
		case GUIPaginator.PaginatorEventArgs.PageButton.FIRST:
			topRank = 1;
			break;
		case GUIPaginator.PaginatorEventArgs.PageButton.PREV:
			// Steps back one page and clamps at rank 1. For example, 45 becomes 25, and 5 becomes
			// -15, which is then clamped to 1.
			topRank -= GuildDialogAllGuildsView.DISPLAYED;
			if (topRank <= 0) {
				topRank = 1;
			}
			break;
		case GUIPaginator.PaginatorEventArgs.PageButton.NEXT:
			topRank += DISPLAYED;
			break;
		case GUIPaginator.PaginatorEventArgs.PageButton.LAST:
			topRank = LAST_PAGE;
			// The page number is unknown until the reply arrives, so the label is cleared here.
			pageButtons.pageNumberLabel.text = string.Empty;
			break;
		}

		StartCoroutine(DoListGuilds());
	}

	private IEnumerator DoListGuilds() {
		// Normal pages ask for one entry more than a page holds, so a reply of 21 entries shows
		// that at least one more page exists. The last-page jump asks for exactly DISPLAYED
		// entries.
		int displayed = topRank != LAST_PAGE ? DISPLAYED + 1 : DISPLAYED;
		using (GuildListRequest request = new GuildListRequest(topRank, displayed, displayedFaction)) {
			request.SendToServer();
			while (!request.IsComplete) {
				yield return null;
			}

			bool success = request.response != null && request.response.success;
			if (success) {

				// If the given rank is over the limit, the server will return a single entry for that
				// rank, which should be the last page of guilds
				if (request.response.guilds.Count <= DISPLAYED || topRank == LAST_PAGE) {
					if (request.response.guilds.Count > 0) {
						pageButtons.LastPage = (request.response.guilds[0].rank + DISPLAYED) / DISPLAYED;
						topRank = request.response.guilds[0].rank;
					}
				}
				else { // we reserved a space for last page to be filled in later
					pageButtons.LastPage = LAST_PAGE;
				}

				UpdateCards(request.response.guilds);
			}
			else {
				Debug.LogError("Could not get guilds: " + request.GetErrorMessage());
				Coroutine<bool> userActionResult = this.StartCoroutine<bool>(ErrorSystemManager.Instance.ShowAcknowledgementDialog(
					LanguageManager.TryAndGetLocString("guild.fail.title", null),
					LanguageManager.TryAndGetLocString("guild.fail.message", null),
					LanguageManager.TryAndGetLocString("OK", null),
					true));
				yield return userActionResult.coroutine;
			}
		}
	}

	private void UpdateCards(IList<GameData.GuildData> guilds) {
		GUIGuildCard[] cards = guildCardTable.GetComponentsInChildren<GUIGuildCard>(true);
		for (int i = 0; i < cards.Length; i++) {
			if (i >= guilds.Count) {
				cards[i].gameObject.SetActive(false);
			}
			else {
				// Turning the card off and on again after SetGuild makes Unity run its disable and
				// enable handlers once more with the new data.
				cards[i].SetGuild(guilds[i]);
				cards[i].gameObject.SetActive(true);
				cards[i].gameObject.SetActive(false);
				cards[i].gameObject.SetActive(true);
			}
		}
		guildCardTable.Reposition();
		// The table is laid out again and the scroll is reset, so each new page starts at its top.
		guildCardScroller.ResetPosition();
	}

	public void GlobalClicked() {
		FilterButtonClicked(GameData.Faction.ALL);
	}

	public void HumansClicked() {
		FilterButtonClicked(GameData.Faction.HUMANS);
	}

	public void DwarvesClicked() {
		FilterButtonClicked(GameData.Faction.DWARVES);
	}

	public void TeguClicked() {
		FilterButtonClicked(GameData.Faction.TEGU);
	}

	public void FilterButtonClicked(GameData.Faction faction) {
		// Clicking the filter that is already selected does nothing.
		if (displayedFaction == faction) {
			return;
		}
		
		ResetAllFilterButtons();
		GetFilterButton(faction).SetSelected(true);

		displayedFaction = faction;
		topRank = 1;
		// The new faction's page count is unknown, so the paginator goes back to page 1 with the
		// sentinel as its last page.
		pageButtons.LastPage = LAST_PAGE;
		pageButtons.CurrentPage = 1;
	}

	[Serializable]
	public class FilterButton {
		public GameData.Faction 	faction;
		public ELNERO_UIButton			button;
		public UISprite				highlight;

		public void SetSelected(bool selected) {
			highlight.gameObject.SetActive(selected);
			// A selected filter is disabled so it cannot be clicked again.
			button.isEnabled = !selected;
		}
	}

	private void ResetAllFilterButtons() {
		for (int i = 0; i < filterButtons.Count; i++) {
			filterButtons[i].SetSelected(false);
		}
	}

	private FilterButton GetFilterButton(GameData.Faction f) {
		for (int i = 0; i < filterButtons.Count; i++) {
			if (filterButtons[i].faction == f) {
				return filterButtons[i];
			}
		}
		// Logs and returns null when no entry matches the faction.
		Debug.LogError(string.Format("no filter button for {0}", f.ToString()));
		return null;
	}

}
