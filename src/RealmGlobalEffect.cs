using System;
using System.Collections.Generic;
using UnityEngine;
using GameData;

/// <summary>
/// Effects are rebuilt on every game state change. Snow is skipped during battles and replays.
/// </summary>
public class RealmGlobalEffect : ELNERO_MonoBehaviour
{
    
    public RealmConditionalInstantiate RealmEffect;
    private List<GameObject> currentEffects = new List<GameObject>();
    
    public void Start()
    {
        // This handler is not removed anywhere shown.
        Singleton<GameManager>.Instance.OnChangedState += OnChangedState;
    }
    
    public void OnChangedState (GameStates state)
    {
        foreach(GameObject go in this.currentEffects)
        {
            Singleton<ObjectManager>.Instance.ReturnObject(go);
        }
		
		this.currentEffects.Clear();

        if (Singleton<GameManager>.Instance.CurrentRealm != null)
		{
			foreach (string s in Singleton<GameManager>.Instance.CurrentRealm.Tags())
			{
                switch (state)
                {
                    case GameStates.tilemap_battle_attack:
                    case GameStates.tilemap_battle_defend:
                    case GameStates.tilemap_replay_video:
                        // continue moves on to the next realm tag, which skips Snow effects only
                        // in these states.
                        if (s.Equals("Snow")) continue;
                        break;
                }
				this.currentEffects.AddRange(this.RealmEffect.GetObjects(s));
			}
		}
		
		foreach (GameObject go in this.currentEffects)
		{
			go.transform.parent = this.transform;
		}
    }
}
