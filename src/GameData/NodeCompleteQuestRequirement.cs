/*
 * Requirement that another quest node be completed, built from an attribute map holding the node
 * id and a linked flag. Its Type reports Battle, and LinkedNode resolves the node template lazily
 * through the template database on first access.
 */
using GarleVel.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameData
{
	public class NodeCompleteQuestRequirement : IQuestRequirement
	{
		private const string P_NODEID = "nodeId";
		private const string P_LINKED = "linked";


		private string _questId;

		private QuestNodeTemplate linkedNode;

		public string QuestId
		{ 
			get { return _questId; } 
			set{ _questId = value; }
		}

        public QuestNodeTemplate LinkedNode 
        {
            get
            {
                // The lookup runs on first read and its result is cached; a null result is not
                // cached, so the lookup is retried on the next read.
                if (linkedNode == null)
                {
                    linkedNode = ResourceManager.Instance.TemplateDatabase.LookupQuestNode(QuestId);
                }

                return linkedNode;
            }
        }

		private bool _linked;

        public bool IsLinked
        { 
            get { return _linked; } 
            set { _linked = value; }
        }


		private IList<string> _controlPoints;


		
		public IList<string> LinkControlPoints 
		{ 
			get { return _controlPoints; } 
			private set{ _controlPoints = value; }
		}

		
		
		/// <summary>
		/// Reads only the node id and linked flag; no validation happens here, unlike
		/// ReputationQuestRequirement.
		/// </summary>
		public NodeCompleteQuestRequirement (AttributeMap attrs)
		{
			QuestId = attrs.GetString(P_NODEID);
            IsLinked = attrs.GetBool(P_LINKED);
		}
		
		
		#region IQuestRequirement implementation
		public QuestRequirementType Type ()
		{
			return QuestRequirementType.Battle;	
		}
		#endregion
	}
}
