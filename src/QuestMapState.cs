using System;
using System.Collections.Generic;
using UnityEngine;
using GameData;
using GarleVel.Realm;

public class QuestNodeState
{
    public QuestNodeTemplate node;
    public QuestStatus playerStatus;
    public bool isAvailable;

    public QuestNodeState(QuestNodeTemplate template, QuestStatus status, bool isAvail)
    {
        node = template;
        playerStatus = status;
        isAvailable = isAvail;
    }

    /// <summary>
    /// With no player status the full template reward is reported as remaining; this reads
    /// BattleInfo, so it suits battle nodes only.
    /// </summary>
    public int GoldRemaining
    {
        get
        {
            return playerStatus == null ? node.BattleInfo.RewardGold : playerStatus.GoldRemaining;
        }
    }

    public int IroniteRemaining
    {
        get
        {
            return playerStatus == null ? node.BattleInfo.RewardIronite : playerStatus.IroniteRemaining;
        }
    }

    /// <summary>
    /// Attempted means a status exists and has a LastAttempted value.
    /// </summary>
    public bool HasPlayerAttempted
    {
        get
        {
            return playerStatus != null && playerStatus.LastAttempted != null;
        }
    }

    public int StarsEarned
    {
        get
        {
            return playerStatus == null ? 0: playerStatus.StarsEarned;
        }
    }

    public bool HasPlayerSucceeded
    {
        get
        {
            // Success requires at least one star, so an attempt with zero stars counts as failed.
            return this.HasPlayerAttempted && this.StarsEarned > 0;
        }
    }
}

/// <summary>
/// Contains all the relevent information about what is shown in the quest map
/// </summary>
public class QuestMapState
{
    private CampaignManager cm;

    #region Properties

    /// <summary>
    /// The list of nodes that make up the quest
    /// Changing this is pointless, as it doesn't force an UpdateState
    /// If you do change it, make sure you call QuestMapState.UpdateState
    /// </summary>
    public IList<QuestNodeTemplate> QuestData { get; set; }

    public IList<QuestStatus> PlayerQuestState { get; set; }

    public QuestNodeTemplate StartingNode { get; private set; }

    /// <summary>
    /// The nodes that should be shown on the screen
    /// </summary>
    public ELNERO_List<QuestNodeState> VisibleNodes { get; private set; }

    /// <summary>
    /// The last node in the list that the player attempted
    /// </summary>
    /// <value>The latest attempted.</value>
    public QuestNodeState LastAttempted { get; private set; }

    #endregion

    public QuestMapState(IList<QuestNodeTemplate> questNodes)
    {
        VisibleNodes = new ELNERO_List<QuestNodeState>(questNodes.Count);

        QuestData = questNodes;

        UpdateState();
    }

    /// <summary>
    /// Makes the passed node the last attempted one if it is more recent
    /// </summary>
    /// <param name="newState">Node state.</param>
    private void UpdateLastAttempted(QuestNodeState newState)
    {
        //the first node we get is most recent
        if(LastAttempted == null)
        {
            LastAttempted = newState;
            return;
        }

        //if we haven't updated anyhting and we get info
        //we must have just processed our only locationInfoNode!
        if(LastAttempted.playerStatus == null && newState.playerStatus != null)
        {
            LastAttempted = newState;
            return;
        }


        //if this node was more recent, set this as the latest node
        if (newState.playerStatus != null && LastAttempted.playerStatus != null &&
            newState.playerStatus.LastAttempted > LastAttempted.playerStatus.LastAttempted)
        {
            LastAttempted = newState;
            return;
        }
    }

    /// <summary>
    /// Only NodeCompleteQuestRequirement entries are checked; other requirement types are ignored
    /// and count as met. No requirements gives true.
    /// </summary>
    private bool AreAllRequirementsMet(QuestNodeTemplate node)
    {
        bool result = true;
        //NOTE: This assumes that all requirements are node complete requirements and no others!
        for (int i = 0, count = node.Requirements.Count; i < count; i++)
        {
            NodeCompleteQuestRequirement req = node.Requirements[i] as NodeCompleteQuestRequirement;
            if (req != null)
            {
                result &= cm.HasCompletedQuest(req.LinkedNode.ID);
            }
            if (!result) { break; }
        }
        return result;
    }

    public void UpdateState()
    {
        VisibleNodes.Clear();

        // The show-all switch only applies in debug builds; every node is open with its real
        // status.
        if (Singleton<Tweakables>.Instance.QuestMap.showAllQuests && Debug.isDebugBuild)
        {
            ////ALL OPEN
            Realm realm = PlayerDataManager.Instance.GetActiveRealm();
            foreach (var node in QuestData)
            {
                QuestStatus playerState = realm.CampaignManager.LookupQuestStatus(node.ID);
                QuestNodeState newState = new QuestNodeState(
                    node,
                    playerState,
                    true
                    );
                VisibleNodes.Add(newState);
                UpdateLastAttempted(newState);
            }
        }
        else
        {
            // cm is set here and also read by AreAllRequirementsMet, so it must be assigned before
            // the loop runs.
            cm = PlayerDataManager.Instance.GetActiveRealm().CampaignManager;

            for (int i = 0, count = QuestData.Count; i < count; i++)
            {
                QuestNodeTemplate node = QuestData[i];
                QuestStatus playerState = cm.LookupQuestStatus(node.ID);
                QuestNodeState newState;

                //we always display the starting node, it has no reqs so always ready to start
                bool isStartingNode = false;
                // A battle node with no requirements counts as the start; if several match,
                // StartingNode ends up as the last one in QuestData.
                if (node.Requirements.Count == 0 && node.Type == QuestNodeType.BATTLE)
                {
                    StartingNode = node;
                    isStartingNode = true;
                }

                // Only completed nodes and the start expand their children, so visibility reaches
                // one step past progress plus linked hidden nodes.
                if (cm.HasCompletedQuest(node.ID) || isStartingNode)
                {
                    //this node is open!
                    newState = new QuestNodeState(
                        node,
                        playerState,
                        true
                        );
                    VisibleNodes.Add(newState);
                    UpdateLastAttempted(newState);

                    //all its child nodes might be open too
                    for (int j = 0, jCount = node.NextNodes.Count; j < jCount; j++)
                    {
                        QuestNodeTemplate.QuestNodeLink childNode = node.NextNodes[j];
                        // Completed children are skipped here because they get their own entry
                        // when the outer loop reaches them.
                        if (cm.HasCompletedQuest(childNode.node.ID)) { continue; }

                        QuestStatus childPlayerState = cm.LookupQuestStatus(childNode.node.ID);
                        bool questAvailable = AreAllRequirementsMet(childNode.node);
                        if (questAvailable)
                        {
                            //this child is open
                            newState = new QuestNodeState(
                                childNode.node,
                                childPlayerState,
                                true
                                );
                            VisibleNodes.Add(newState);
                            UpdateLastAttempted(newState);

                            //it might have some branching hidden nodes
                            for (int k = 0, kCount = childNode.node.NextNodes.Count; k < kCount; k++)
                            {
                                QuestNodeTemplate.QuestNodeLink hiddenNode = childNode.node.NextNodes[k];
                                // Hidden nodes are shown locked and with no status; a node
                                // reachable from several open parents may be added more than once.
                                if (hiddenNode.requirements.IsLinked)
                                {
                                    VisibleNodes.Add(new QuestNodeState(
                                        hiddenNode.node,
                                        null,
                                        false
                                        ));
                                }
                            }
                        }
                        else
                        {
                            //this node is available (via an existing open node)
                            //but not yet open
                            VisibleNodes.Add(new QuestNodeState(
                                childNode.node,
                                null,
                                false
                                ));
                        }
                    }
                }
                else if (node.Type == QuestNodeType.INFO &&
                    node.LocInfo != null &&
                    node.Requirements.Count == 0)
                {
                    //Always show ready to play infoNodes
                    VisibleNodes.Add(new QuestNodeState(
                        node,
                        null,
                        true
                        ));
                }
            }
        }
    }
}
