using System;
using UnityEngine;

/// <summary>
/// First / previous / next / last page buttons with the page number between them. A button press
/// moves CurrentPage and fires PageChanged naming the button; the owner fetches that page and sets
/// LastPage once it knows how many pages there are.
/// </summary>
public class GUIPaginator : ELNERO_MonoBehaviour
{
	public class PaginatorEventArgs : EventArgs
	{
		public enum PageButton
		{
			FIRST,
			PREV,
			NEXT,
			LAST
		}

		public PageButton pageButtonClicked;

		public PaginatorEventArgs(PageButton pageButtonClicked)
		{
			this.pageButtonClicked = pageButtonClicked;
		}
	}

	public UIButton firstButton;
	public UIButton prevButton;
	public UIButton nextButton;
	public UIButton lastButton;
	public UILabel pageNumberLabel;

	public event EventHandler<PaginatorEventArgs> PageChanged;

	private int currentPage = 1;
	private int lastPage = 1;
	private bool showLastPage = true;

	/// <summary>
	/// Setting it back to the first page restarts the paging as the first button does (PageChanged), so the owner
	/// fetches that page again.
	/// </summary>
	public int CurrentPage
	{
		get { return currentPage; }
		set {
			currentPage = Mathf.Max(1, value);
			Refresh();
			if (currentPage == 1 && PageChanged != null) {
				PageChanged(this, new PaginatorEventArgs(PaginatorEventArgs.PageButton.FIRST));
			}
		}
	}

	/// <summary>
	/// Lowering it below the current page moves the current page back to it.
	/// </summary>
	public int LastPage
	{
		get { return lastPage; }
		set {
			lastPage = Mathf.Max(1, value);
			if (currentPage > lastPage) {
				currentPage = lastPage;
			}
			Refresh();
		}
	}

	/// <summary>
	/// Whether the label also shows the number of pages ("3 / 7") or only the current page.
	/// </summary>
	public bool ShowLastPage
	{
		get { return showLastPage; }
		set {
			showLastPage = value;
			Refresh();
		}
	}

	public void FirstClicked()
	{
		ChangePage(1, PaginatorEventArgs.PageButton.FIRST);
	}

	public void PrevClicked()
	{
		ChangePage(currentPage - 1, PaginatorEventArgs.PageButton.PREV);
	}

	public void NextClicked()
	{
		ChangePage(currentPage + 1, PaginatorEventArgs.PageButton.NEXT);
	}

	public void LastClicked()
	{
		ChangePage(lastPage, PaginatorEventArgs.PageButton.LAST);
	}

	private void ChangePage(int page, PaginatorEventArgs.PageButton button)
	{
		currentPage = Mathf.Clamp(page, 1, lastPage);
		Refresh();

		if (PageChanged != null) {
			PageChanged(this, new PaginatorEventArgs(button));
		}
	}

	private void Refresh()
	{
		bool hasPrev = currentPage > 1;
		bool hasNext = currentPage < lastPage;
		SetEnabled(firstButton, hasPrev);
		SetEnabled(prevButton, hasPrev);
		SetEnabled(nextButton, hasNext);
		SetEnabled(lastButton, hasNext);

		if (pageNumberLabel != null) {
			pageNumberLabel.text = showLastPage ? string.Format("{0} / {1}", currentPage, lastPage) : currentPage.ToString();
		}
	}

	private static void SetEnabled(UIButton button, bool enabled)
	{
		if (button != null) {
			button.isEnabled = enabled;
		}
	}
}
