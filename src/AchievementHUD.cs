/*
 * Lists every achievement template as a scrollable card, sorted by display order, with a
 * completed-count label. Awake loads and sorts the templates. Each time the show animation
 * finishes, a coroutine fills the card grid: on the first run it creates the cards across several
 * frames, and on later runs it only refreshes them. Each card is set up with the lowest unclaimed
 * level of its template. When the static lastAchievement is set, the scroll view springs to that
 * card and the field is cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AchievementHUD : HUDPrefabItem
{
	/// <summary>
	/// Set from outside this class; CenterOnLast scrolls to the card showing this template and then
	/// clears it, and OnDestroy clears it as well.
	/// </summary>
	public static GameData.AchievementTemplate lastAchievement;
	public GUIAchievement achievementPrototype;
	public ELNERO_UILabel totalCompletionLabel;
	public UIScrollView scrollView;
	public UIGrid itemGrid;
	/// <summary>
	/// Cards are created once and reused; the card at index i always shows allAchievements[i],
	/// because UpdateCards is called with cardIndex equal to start.
	/// </summary>
	private IList<GUIAchievement> achievementCards = new ELNERO_List<GUIAchievement>();
	private ELNERO_List<GameData.AchievementTemplate> allAchievements;
	/// <summary>
	/// setup becomes true once every card exists; setupRoutine is non-null only while the coroutine
	/// runs, so a second show cannot start another one.
	/// </summary>
	private bool setup;
	private IEnumerator setupRoutine;
	
	public override void Show()
	{
		base.Show();
		Singleton<ChangeWatcher>.Instance.ForceAchievementUpdate();
	}

	protected override void Awake()
	{
		base.Awake();
		this.allAchievements = (ResourceManager.Instance.TemplateDatabase.LookupAllAchievements() as ELNERO_List<GameData.AchievementTemplate>);
		this.allAchievements.Sort(new ELNERO_List<GameData.AchievementTemplate>.CompareFunc(delegate(GameData.AchievementTemplate x, GameData.AchievementTemplate y)
		{
			return x.displayOrder.CompareTo(y.displayOrder);
		}));
	}
	
	public override void OnShowFinished()
	{
		base.OnShowFinished();
		if (this.setupRoutine == null)
		{
			this.setupRoutine = this.InitializeCardsAsync();
			base.StartCoroutine(this.setupRoutine);
		}
	}
	
	public void UpdateCompletedCount()
	{
		int num = PlayerDataManager.Instance.GetAccount().GetCompletedAchievementCount();
		// The total is three times the template count, so 12 templates give 36.
		int num2 = this.allAchievements.Count * 3;
		this.totalCompletionLabel.text = string.Format(Localization.Get("achievehud.completed"), num, num2);
	}

	/// <summary>
	/// Fills cards from cardIndex upward with templates start to end-1, hides any card whose
	/// position is past the template list, then resets the scroll position.
	/// </summary>
	private void UpdateCards(int start, int end, int cardIndex)
	{
		for (int i = start; i < end; i++)
		{
			GUIAchievement gUIAchievement = this.achievementCards[cardIndex];
			cardIndex++;
			if (i >= this.allAchievements.Count)
			{
				gUIAchievement.gameObject.SetActive(false);
			}
			else
			{
				gUIAchievement.gameObject.SetActive(true);
				GameData.AchievementTemplate achievementTemplate = this.allAchievements[i];
				int num = 0;
				bool flag = true;
				// Takes the first level from 1 that the account has not claimed, or the level
				// count if levels 1 to Count-1 are all claimed; with 4 levels where 1 and 2 are
				// claimed, the card gets 3.
				for (int j = 1; j < achievementTemplate.achievementLevels.Count; j++)
				{
					if (!PlayerDataManager.Instance.GetAccount().ClaimedAchievement(achievementTemplate, j))
					{
						num = j;
						flag = false;
						break;
					}
				}
				if (flag)
				{
					num = achievementTemplate.achievementLevels.Count;
				}
				gUIAchievement.Setup(achievementTemplate, num);
			}
		}
		this.scrollView.ResetPosition();
	}

	private void UpdateCards()
	{
		int start = 0;
		int count = this.allAchievements.Count;
		int cardIndex = 0;
		this.UpdateCards(start, count, cardIndex);
	}
	
	private void CreateCard()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.achievementPrototype.gameObject);
		if (gameObject != null)
		{
			GUIAchievement item = gameObject.GetComponent<GUIAchievement>();
			this.achievementCards.Add(item);
			this.MoveItem(item, this.itemGrid.transform, true);
		}
	}

	private void MoveItem(GUIAchievement item, Transform newParent, bool active)
	{
		if (item != null)
		{
			item.transform.parent = newParent;
			item.transform.localPosition = Vector3.zero;
			item.transform.localRotation = Quaternion.identity;
			item.transform.localScale = Vector3.one;
			item.gameObject.SetActive(active);
		}
	}
	
	/// <summary>
	/// On the first run this creates one card per template, and from the fifth card on each
	/// iteration fills the cards since the last batch and yields a frame. With 6 templates, i=4
	/// fills cards 0-3, i=5 fills card 4, and the final call fills card 5. Later runs skip
	/// creation, and start stays 0, so all cards are refreshed.
	/// </summary>
	private IEnumerator InitializeCardsAsync()
	{
		int initialCardCount = 4;
		int start = 0;
		this.UpdateCompletedCount();
		if (!this.setup)
		{
			for (int i = 0; i < this.allAchievements.Count; i++)
			{
				while (i >= this.achievementCards.Count)
				{
					this.CreateCard();
				}
				if (i >= initialCardCount)
				{
					this.UpdateCards(start, i, start);
					start = i;
					this.itemGrid.repositionNow = true;
					yield return null;
				}
			}
			this.itemGrid.repositionNow = true;
			this.setup = true;
		}
		this.UpdateCards(start, this.allAchievements.Count, start);
		this.CenterOnLast();
		this.setupRoutine = null;
	}

	private void CenterOnLast()
	{
		if (AchievementHUD.lastAchievement != null)
		{
			for (int i = 0; i < this.achievementCards.Count; i++)
			{
				if (this.achievementCards[i].template == AchievementHUD.lastAchievement)
				{
					// Converts the card position and the panel centre, the midpoint of corners 0
					// and 2, into panel space; their difference is how far the panel must move,
					// with the axes it cannot scroll zeroed.
					global::UnityEngine.Vector3[] worldCorners = this.scrollView.panel.worldCorners;
					global::UnityEngine.Vector3 b = (worldCorners[2] + worldCorners[0]) * 0.5f;
					global::UnityEngine.Transform cachedTransform = this.scrollView.panel.cachedTransform;
					global::UnityEngine.Transform transform = this.achievementCards[i].transform;
					global::UnityEngine.Vector3 vector = cachedTransform.InverseTransformPoint(transform.position);
					global::UnityEngine.Vector3 vector2 = cachedTransform.InverseTransformPoint(b);
					global::UnityEngine.Vector3 vector3 = vector - vector2;
					if (!this.scrollView.canMoveHorizontally)
					{
						vector3.x = 0f;
					}
					if (!this.scrollView.canMoveVertically)
					{
						vector3.y = 0f;
					}
					vector3.z = 0f;
					SpringPanel.Begin(this.scrollView.panel.cachedGameObject, cachedTransform.localPosition - vector3, 8f);
					break;
				}
			}
			// This is cleared even when no card matched, so the same template is not searched for
			// again.
			AchievementHUD.lastAchievement = null;
		}
	}
	
	private void OnDestroy()
	{
		AchievementHUD.lastAchievement = null;
	}
}
