/*
 * Runs a PvP target search each time the object is enabled. It recenters and clears the result
 * grid, then sends a PvpFindTargetsRequest built from the active realm, the account country and
 * the realm level. It fills the grid with one item per returned target. Result items are kept in
 * foundItems and reused by position, and copies of targetPrototype are instantiated only when more
 * are needed. A WatchdogTimer drives a ticker that cycles through the active items, fading each
 * entry in, holding it and fading it out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PvPTargetFinder : ELNERO_MonoBehaviour
{
    private const string SEARCHING_KEY = "pvp.title.searching";
    private const string FOUND_KEY = "pvp.title.found";

    public int PlayerRank { get; private set; }

    public ELNERO_UILabel title;
    public PvPFoundTargetItem targetPrototype;
    public int maxTargetCount = 12;
    public int minTargetCount = 6;
    
    public WaitIndicatorSpinner waitIndicator;
    public float spinnerDelayTime = 2f;

    public UIWidget tickerParent;
    public ELNERO_UILabel tickerLabel;
    public UISprite tickerSprite;

    private HashSet<string> foundRealms = new HashSet<string>();
    private List<PvPFoundTargetItem> foundItems;
    private UIGrid foundItemGrid;

    private WatchdogTimer tickerWatchdog;
    private int tickerIndex;
    private IEnumerator tickerLabelSetter;

    private WaitForSeconds waitFor5Secs = new WaitForSeconds(5f);

    protected override void Awake()
    {
        base.Awake();
        // maxTargetCount only sets the list's initial capacity; more items are added if the server
        // returns more targets.
        foundItems = new List<PvPFoundTargetItem>(maxTargetCount);
        foundItemGrid = targetPrototype.gameObject.GetComponentInParent<UIGrid>();

        // The ticker advances when the 6000 ms watchdog expires. SetTickerLabel resets it, so the
        // next rotation comes 6 seconds after the latest entry started showing.
        tickerWatchdog = gameObject.AddMissingComponent<WatchdogTimer>();
        tickerWatchdog.millisecondsUntilExpiry = 6000;
        tickerWatchdog.Expired += UpdateTickerLabel;
    }

    void OnEnable()
    {
        //center items list vertically
        var itemListPanel = foundItemGrid.gameObject.GetComponentInParents<UIPanel>();
        if(itemListPanel != null)
        {
            Vector3 scrollViewContentTargetPos = Vector3.zero;
            // Puts the first row at the panel's vertical center. For example, a 400-high panel and
            // 80-high cells give y = 200 - 40 = 160.
            scrollViewContentTargetPos.y = itemListPanel.height/2f - foundItemGrid.cellHeight/2f;
            foundItemGrid.transform.localPosition = scrollViewContentTargetPos;
       }

        //hide all item prototypes
        for (int i = 0; i < foundItems.Count; i++)
        {
            // Items from the previous search are hidden, not destroyed, and are reactivated as the
            // new results fill them.
            foundItems[i].gameObject.SetActive(false);
        }

        foundItemGrid.gameObject.GetComponentInParent<UIScrollView>().ResetPosition();
        foundItemGrid.repositionNow = true;

        tickerWatchdog.ResetTimer();

        StartCoroutine(FindTargets());
    }

    IEnumerator FindTargets()
    {
        float startTime = Time.time;
        bool tickerSet = false;

        var realmId = PlayerDataManager.Instance.GetActiveRealm().id;
        var homeNation = PlayerDataManager.Instance.GetAccount().country;
        var playerLevel = (int)PlayerDataManager.Instance.GetActiveRealm().data.level;
        PlayerRank = int.MaxValue;
        

        title.text = Localization.Get(SEARCHING_KEY);

        foundRealms.Clear();

        using(var targetsRequest = new PvpFindTargetsRequest(realmId, homeNation, playerLevel))
        {
            targetsRequest.SendToServer();
            while (targetsRequest.IsComplete == false)
            {
                // The spinner appears only after the request has run longer than spinnerDelayTime,
                // so quick responses show no spinner.
                if (Time.time - startTime > spinnerDelayTime)
                {
                    waitIndicator.gameObject.SetActive(true);
                    startTime = Time.time + 10000f; //HACK to prevent spinner from going false the next frame
                    foundItemGrid.repositionNow = true;
                }

                yield return null;
            }

            // A null response counts as failure. No items are activated, but the title still
            // switches to the found text below.
            var success = targetsRequest.response != null && targetsRequest.response.success;
            if (success)
            {
                IList<GameData.PvpTargetData> targets = targetsRequest.response.targets;
                for (int targetIndex = 0; targetIndex < targets.Count; targetIndex++)
                {
                    var target = targets[targetIndex];

                    PvPFoundTargetItem foundItem = null;

                    //use existing item prototype if available, instaniate a new one otherwise
                    if (foundRealms.Count < foundItems.Count)
                    {
                        // foundRealms.Count is the next free slot. A repeated realmId does not
                        // grow the set, so the following target reuses that same item.
                        foundItem = foundItems[foundRealms.Count];
                    }
                    else
                    {
                        GameObject newItem = GameObject.Instantiate(targetPrototype.gameObject) as GameObject;
                        newItem.transform.parent = targetPrototype.transform.parent;
                        newItem.transform.LocalPRSReset();
                        foundItem = newItem.GetComponent<PvPFoundTargetItem>();

                        foundItems.Add(foundItem);
                    }

                    // Names are zero-padded to four digits; for example, slot 7 becomes
                    // 0007_pvp_target.
                    foundItem.name = string.Format("{0:D4}_pvp_target", foundRealms.Count);
                    foundItem.gameObject.SetActive(true);
                    foundItem.TargetData = target;

                    foundRealms.Add(target.realmId);
                    
                }
            }
        }
        
        foundItemGrid.repositionNow = true;

        if (!tickerSet && foundRealms.Count > 0)
        {
            // Shows the first ticker entry immediately rather than waiting for the watchdog to
            // expire.
            UpdateTickerLabel(tickerWatchdog, EventArgs.Empty);
            tickerSet = true;
        }

        title.text = Localization.Get(FOUND_KEY);
        waitIndicator.gameObject.SetActive(false);
    }

    private void UpdateTickerLabel(object sender, EventArgs args)
    {
        // Does nothing when there are no items. A hidden item is skipped but still advances the
        // index, which wraps to 0 after the last item (with 3 items, index 2 becomes 0).
        if (tickerLabel != null && tickerParent != null && foundItems.Count > 0)
        {
            //grab next item
            PvPFoundTargetItem nextItem = foundItems[tickerIndex];

            //if item is visible, update ticker
            if (nextItem.gameObject.activeInHierarchy)
            {
                SetTickerLabel(nextItem);
            }

            //rotate index
            tickerIndex = ++tickerIndex < foundItems.Count ? tickerIndex : 0;
        }
    }

    public void SetTickerLabel(PvPFoundTargetItem item)
    {
        tickerWatchdog.ResetTimer();

        if (tickerLabelSetter != null)
        {
            // Stops any fade still in progress, so two coroutines never drive the same label and
            // alpha at once.
            StopCoroutine(tickerLabelSetter);
        }

        tickerLabelSetter = SetTickerLabelAsync(item);
        StartCoroutine(tickerLabelSetter);
    }

    private IEnumerator SetTickerLabelAsync(PvPFoundTargetItem item)
    {     
        tickerLabel.text = item.GetTickerText();
        tickerSprite.spriteName = item.factionIcon.spriteName;

        tickerParent.alpha = 0;
        // Fading in for 0.2 s, holding for 5 s and fading out for 0.2 s takes about 5.4 s, which
        // ends before the 6 s watchdog moves to the next entry.
        var alphaTweener = TweenAlpha.Begin(tickerParent.gameObject, 0.2f, 1f);
        while(alphaTweener.value < 1)
            yield return null;

        yield return waitFor5Secs;

        alphaTweener = TweenAlpha.Begin(tickerParent.gameObject, 0.2f, 0f);
        while(alphaTweener.value > 0)
            yield return null;

         // Cleared only once the fade-out completes, so SetTickerLabel stops a coroutine only
         // while one is still running.
         tickerLabelSetter = null;
    }
}
