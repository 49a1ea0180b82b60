using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used to manage transitions between panels in the Battle View scene
/// </summary>
public class BattleViewHUDManager : HUDPrefabManager
{
    ///<summary>
    ///Contains a list of all possible Panels in the scene
    ///</summary>
    public enum Panels
    {
        /// <summary>
        /// None lets a trigger or lookup carry no panel; FindPanel only returns it if panelSetup
        /// maps None to a non-negative index.
        /// </summary>
        None,                       //<-- Used if there is no panel defined
        RetreatButton,              //<-- The Tap to Retreat Button on the bottom left corner of the screen
        RetreatDialogue,            //<-- The confirmation dialogue that pops up when a user attempts to retreat
        CombatBars,                 //<-- The Attacker vs Defender streak bars
        RealmInfo,                  //<-- The realm name label that appears at the top of the screen
        PlayerInfo,                 //<-- The Attacking Player info label (Attacking Player is always on the right)
        AttackInfo,                 //<-- General Attack Message commonly used to denote who is moving next / when animations are playing / and targeting information for realm battles
        CompletionInfoA,            //<-- This is the Victory message the Attacker sees in the Info Banner
        CompletionInfoB,            //<-- This is the Victory message the Defender sees in the Info Banner
        BattleSummaryScreen,        //<-- The Battle Summary screen when a battle has ended
		SendTauntDialog,	        //<-- The Send Taunt dialog
        MatchAlgorithmFeedback,     //<-- The Taunt Display that appears on the Battle Results screen if a Wild Match is used
    }

    /// <summary>
    /// Available Panel actions
    /// </summary>
    public enum PanelActions
    {
        None,
        Show,
        Hide,
        Enable,
        Disable
    }

    ///<summary>
    ///The PanelObject is the serializable entry held by the BattleViewHUDManager.  It's used to wrap around a Panel and expose the right parameters to the inspector
    ///</summary>
    [System.Serializable]
    public class PanelObject
    {
        ///<summary>
        ///The identifier used to refer to a HUDPrefab
        ///</summary>
        public Panels ID;

        ///<summary>
        ///The index of a HUDPrefab used in the BattleViewHUDManager
        ///</summary>
        public int HUDPrefabIndex;

        ///<summary>
        ///Default Constructor
        ///</summary>
        ///<param name="panelID">The ID you want this Panel to have</param>
        ///<param name="prefabIndex">The HUDPrefab index to use</param>
        public PanelObject(Panels panelID, int prefabIndex)
        {
            ID = panelID;
            HUDPrefabIndex = prefabIndex;
        }
    }

    
    ///<summary>
    ///The List of Panels expected in the BattleView
    ///</summary>
    public List<PanelObject> panelSetup = new List<PanelObject>();

    ///<summary>
    ///Called to set up references before the first frame
    ///</summary>
    protected override void Awake()
    {
        //Always call base.Awake() first
        base.Awake();
    }

    /// <summary>
    /// Sometimes the battle screen closes and displays the overview screen with out unloading the battle screen
    /// OnEnable means that we need to re-subscribe to the battle end dispatcher 
    /// </summary>
    private void OnEnable()
    {
        // This must stay paired with the unsubscribe loop in OnDisable, so that each enable adds
        // exactly one BattleEnded handler per end-of-battle prefab.
        for (int i = 0, count = createdObjects.Count; i < count; ++i)
        {
            HUDPrefabItem cur = createdObjects[i];
            if (cur is BattleEndHUDPrefabItem)
            {
                BattleEndHUDPrefabItem endPrefab = (BattleEndHUDPrefabItem)cur;
                Dispatcher.Subscribe<BattleEndedEventArgs>(endPrefab.OnBattleEnded);
            }
        }
    }

    /// <summary>
    /// Sometimes the battle screen closes and displays the overview screen with out unloading the battle screen
    /// OnDisable means that in the case we need to unsubscribe from the battle end dispatcher or duplicate messages will happen
    /// </summary>
    private void OnDisable()
    {
        // This removes the same handlers OnEnable added. Without it, re-enabling the screen would
        // stack a second subscription and each battle end would be handled twice.
        for (int i = 0, count = createdObjects.Count; i < count; ++i)
        {
            HUDPrefabItem cur = createdObjects[i];
            if (cur is BattleEndHUDPrefabItem)
            {
                BattleEndHUDPrefabItem endPrefab = (BattleEndHUDPrefabItem)cur;
                Dispatcher.Unsubscribe<BattleEndedEventArgs>(endPrefab.OnBattleEnded);
            }
        }
    }

    ///<summary>
    ///Forces a transition to a specific panel
    ///</summary>
    ///<param name="requestedPanel">The panel being used for the action</param>
    ///<param name="action">Action to be performed on the indicated panel</param>
    public virtual void Transition(Panels requestedPanel, PanelActions action)
    {
        // A panel that is missing from panelSetup, or mapped to a negative index, yields null and
        // the action is silently ignored.
        HUDPrefabItem panel = FindPanel(requestedPanel);

        if (panel != null)
        {
            switch (action)
            {
                case PanelActions.Enable:
                    panel.gameObject.SetActive(true);
                    break;
                // The object is activated before Show so that the panel's show logic runs on an
                // active GameObject.
                case PanelActions.Show:
                    panel.gameObject.SetActive(true);
                    panel.Show();
                    break;
                // Hide leaves the GameObject active; only Disable deactivates it.
                case PanelActions.Hide:
                    panel.Hide();
                    break;
                case PanelActions.Disable:
                    panel.gameObject.SetActive(false);
                    break;
                default:
                    break;
            }
        }
    }

    ///<summary>
    ///Looks for, and returns, a panel from the Panel Setup
    ///</summary>
    ///<param name="requestedPanel">The panel you are requesting</param>
    ///<returns>A Panel that matches the requestedPanel, or null is none is found</returns>
    public HUDPrefabItem FindPanel(Panels requestedPanel)
    {
        // This is a linear search that returns the first entry with a matching ID, so a duplicate
        // ID in panelSetup is never reached.
        for (int i = 0, count = panelSetup.Count; i < count; i++)
        {
            PanelObject current = panelSetup[i];

            // A negative HUDPrefabIndex marks an entry with no prefab. The loop skips it and keeps
            // searching for a later entry with the same ID.
            if (current.ID == requestedPanel && current.HUDPrefabIndex >= 0)
            {
                // The index is used directly into createdObjects, so it must be below
                // createdObjects.Count or the lookup throws.
                return createdObjects[current.HUDPrefabIndex];
            }
        }
        return null;
    }
}
