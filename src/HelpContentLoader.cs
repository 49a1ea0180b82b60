/*
 * Builds a scrolling help list from localized heading and body pairs, using at most five row
 * objects that are recycled as the list scrolls. Awake loads every pair by index from zero until
 * the first missing or empty entry, then creates rows for the first entries. Each frame, the
 * vertical scroll momentum picks a direction. When the visibility of the first and last rows shows
 * an edge, one row moves from one end of the deque to the other and is refilled with the next
 * entry. The table is then shifted by that row's height plus padding. contentPointer is the index
 * of the entry shown in the top row.
 */
using System;
using System.Net.NetworkInformation;
using UnityEngine;
using Nito.Collections;

public class HelpContentLoader : ELNERO_MonoBehaviour
{
	private class RawContent
	{
		public string heading;
		public string body;
		
		public RawContent(string heading, string body)
		{
			this.heading = heading;
			this.body = body;
		}
	}
	
	public UITable table;
	public UIScrollView scrollview;
	
	public string helpDirectoryURL = "http://game.example/ingame-help/";
	public string helpFileExtension = "_help.txt";
	
	private ELNERO_List<RawContent> allContent = new ELNERO_List<RawContent>();
	
	/// <summary>
	/// Holds the rows in display order; index 0 is the top row.
	/// </summary>
	private Deque<HelpContent> activeContent = new Deque<HelpContent>(MAX_ROWS);
	
	private int contentPointer;
	
	private const int MAX_ROWS = 5;
	
	private const string MARKUP_HEADING = "h.";
	
	protected override void Awake()
	{
		base.Awake();
		SetupAllContent();
		CreateContent();
	}
	
	private void SetupAllContent()
	{
		int i = 0;
		bool notDone = true;
		
		while(notDone)
		{
			string headingTag = "helpContent."+i+".header";
			string bodyTag = "helpContent."+i+".body";
			
			string heading = LanguageManager.TryAndGetLocString(headingTag);
			string body = LanguageManager.TryAndGetLocString(bodyTag);
			
			//if there is no text for this index, we're at the end of the list
			if(heading == headingTag || body == bodyTag || string.IsNullOrEmpty(heading) || string.IsNullOrEmpty(body))
			{ 
				notDone = false;
				break;
			}
			
			RawContent cnt = new RawContent(heading.Trim(), body.Trim());
			allContent.Add(cnt);

			i++;
		}
	
	}
	
	private void CreateContent()
	{
		// contentPointer is 0 during Awake, so rows are created for entries 0 to 4, or for fewer
		// if fewer entries exist.
		for(int i = contentPointer; i < MAX_ROWS && i < allContent.Count; i++)
		{
			CreateOne(allContent[i].heading, allContent[i].body);
		}
		
		RefreshRows();
	}
	
	private void CreateOne(string heading, string body)
	{
		HelpContent content = Singleton<ObjectManager>.Instance.GetObject("HelpContent").GetComponent<HelpContent>();
		UIWidget w = content.GetComponent<UIWidget>();
		w.leftAnchor.target = scrollview.transform;
		w.rightAnchor.target = scrollview.transform;
		
		content.transform.parent = table.transform;
		content.transform.localScale = Vector3.one;
		content.transform.localPosition = Vector3.zero;
		
		content.header.text = heading;
		content.body.text = body;
		
		activeContent.AddToBack(content);
	}
		
	private void ScrolledUp()
	{
		//check if we're at the top
		UIPanel p = scrollview.GetComponent<UIPanel>();
		if(p == null)
		{
			return;
		}
		
		UIWidget firstActive = activeContent[0].widget;
		UIWidget lastActive = activeContent[activeContent.Count - 1].widget;
		
		if(firstActive == null || lastActive == null)
		{
			return;
		}
		
		// When the top row is visible and the bottom row is not, the bottom row is recycled to
		// show the entry just before the current top one.
		if(p.IsVisible(firstActive) && !p.IsVisible(lastActive))
		{
			contentPointer -= 1;
			
			// At entry 0 there is nothing earlier to show, so the pointer is clamped and no row
			// moves.
			if(contentPointer < 0)
			{
				contentPointer = 0;
				return;
			}
			
			HelpContent toMove = activeContent.RemoveFromBack();
			activeContent.AddToFront(toMove);
			toMove.header.text = allContent[contentPointer].heading;
			toMove.body.text = allContent[contentPointer].body;
			
			// Moves the table's y by the moved row's height plus the table's vertical padding.
			table.transform.localPosition = new Vector3(table.transform.localPosition.x, table.transform.localPosition.y + (lastActive.height + table.padding.y), table.transform.localPosition.z);
			
			RefreshRows();
		}
	}
	
	private void ScrolledDown()
	{
		UIPanel p = scrollview.GetComponent<UIPanel>();
		if(p == null)
		{
			return;
		}
		
		
		UIWidget firstActive = activeContent[0].widget;
		UIWidget lastActive = activeContent[activeContent.Count - 1].widget;
		
		if(firstActive == null || lastActive == null)
		{
			return;
		}
		
		if(!p.IsVisible(firstActive) && p.IsVisible(lastActive))
		{
			contentPointer += 1;
			
			// Clamps the window at the end of the list; with 12 entries the pointer stops at 7,
			// and the rows show entries 7 to 11.
			if(contentPointer > allContent.Count - MAX_ROWS)
			{
				contentPointer = allContent.Count - MAX_ROWS;
				return;
			}
			
			HelpContent toMove = activeContent.RemoveFromFront();
			activeContent.AddToBack(toMove);
			// The recycled row becomes the new bottom row and shows entry contentPointer + 4; for
			// example, pointer 3 shows entry 7.
			toMove.header.text = allContent[contentPointer + MAX_ROWS - 1].heading;
			toMove.body.text = allContent[contentPointer + MAX_ROWS - 1].body;
			
			
			table.transform.localPosition = new Vector3(table.transform.localPosition.x, table.transform.localPosition.y - (firstActive.height + table.padding.y), table.transform.localPosition.z);
			
			RefreshRows();
		}
	}
	
	private void RefreshRows()
	{
		for(int i = 0; i < activeContent.Count; i++)
		{
			// Each row is renamed with its deque index, so the top row is named 0_helpContent.
			activeContent[i].gameObject.name = i + "_helpContent";
		}
	}
		
	private void Update()
	{
		// Positive y momentum is handled as scrolling down and negative as scrolling up. At zero,
		// only the reposition below runs.
		if(scrollview.currentMomentum.y > 0)
		{
			ScrolledDown();
		}
		else if(scrollview.currentMomentum.y < 0)
		{
			ScrolledUp();
		}

		table.Reposition();
	}
}
