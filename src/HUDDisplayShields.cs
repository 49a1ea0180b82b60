/*
 * Shows one to three shield sprites for the current battle star count and keeps them in sync
 * through BattleManager's OnBattleStarCountChanged event while the component is enabled. Shields
 * that become visible are moved to centerReference and have their UITweeners replayed, and a
 * reward sound matching the count is played.
 */
using UnityEngine;
using System;
using System.Linq;

public class HUDDisplayShields : ELNERO_MonoBehaviour {

    public UISprite FirstShield;
    public UISprite SecondShield;
    public UISprite ThirdShield;
    public Transform centerReference; 

    private void OnEnable() {
        // Syncing on enable also plays the reward sound when the count is already 1 to 3. Without
        // a BattleManager, every shield is hidden and no handler is attached.
        if (Singleton<BattleManager>.Exists()) {
            SetShieldCount(Singleton<BattleManager>.Instance.BattleStarCount);
            Singleton<BattleManager>.Instance.OnBattleStarCountChanged += SetShieldCount;
        }
        else {
            SetShieldCount(0);
        }
    }

    private void OnDisable() {
        if (Singleton<BattleManager>.Exists()) {
            Singleton<BattleManager>.Instance.OnBattleStarCountChanged -= SetShieldCount;
        }
    }

    public void SetShieldCount(Int32 num) {
        switch (num) {
            case 1: {
                Activate(FirstShield);
                Deactivate(SecondShield);
                Deactivate(ThirdShield);
                SoundManager.PlaySoundAndForget("BV_Reward_1Star");
                break;
            }
            case 2: {
                Activate(FirstShield);
                Activate(SecondShield);
                Deactivate(ThirdShield);
                SoundManager.PlaySoundAndForget("BV_Reward_2Star");
                break;
            }
            case 3: {
                Activate(FirstShield);
                Activate(SecondShield);
                Activate(ThirdShield);
                SoundManager.PlaySoundAndForget("BV_Reward_3Star");
                break;
            }
            // Zero, negative values and values above 3 hide all shields and play no sound.
            default: {
                Deactivate(FirstShield);
                Deactivate(SecondShield);
                Deactivate(ThirdShield);
                break;
            }
        }
    }

    private void Activate(UISprite shield) {
        // Only a shield that is not already active in the hierarchy is animated, so a repeated
        // call with the same count leaves its tweens alone, though the sound still plays.
        if (!shield.gameObject.activeInHierarchy) {
          shield.gameObject.SetActive(true);
          if(centerReference != null) {
            shield.transform.position = centerReference.transform.position;
          }
          foreach (UITweener tweener in shield.GetComponents<UITweener>()) {
            if(centerReference != null && (tweener as TweenPosition) != null) {
              (tweener as TweenPosition).from = centerReference.localPosition;
            }
            // Only scale tweens longer than 0.6 seconds get their from scale applied up front;
            // shorter ones start from whatever scale the shield already has.
            if((tweener as TweenScale) != null && tweener.duration > .6f) {
               shield.transform.localScale = (tweener as TweenScale).from;
            }
            tweener.PlayForward();
          }
        }
    }

    private void Deactivate(UISprite shield) {
        shield.gameObject.SetActive(false);
    }
    
}
