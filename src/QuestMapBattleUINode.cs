/*
 * Shows one battle pin on the quest map from its QuestNodeState. SetupFromNode runs when NodeState
 * is assigned: it first resets through the base class, then shows the pin for the enemy faction,
 * lights the earned stars and makes an open, untried pin flash. The chosen pin is kept in
 * activeSprite, and the press, reset and tween calls act on it.
 */
using System;
using UnityEngine;
using GameData;

public class QuestMapBattleUINode : QuestMapUINode
{
    public const string STAR_ACTIVE_SPRITE = "BattleSummary_StarSmall";
    public const string STAR_DISABLED_SPRITE = "StarBG_Grey";

    public HUDImageButton blueSprite;
    public HUDImageButton greenSprite;
    public HUDImageButton redSprite;
    public HUDImageButton yellowSprite;
    private HUDImageButton activeSprite;
    private int originalPressedSprite;
    public GameObject superLootIndicator;
    public ELNERO_Sprite[] starImages;

    //Tween to make the enemy flash if the starting node
    public Color tweenFadeToColor = new Color(1.0f, 1.0f, 1.0f, 0.3f);
    public float tweenFadeSecs = 0.6f;
    protected GoTween tweenFade;
    protected GoTweenConfig tweenConfigFade;

    private WorldMapHUDManager _worldHUD;
    /// <summary>
    /// Looked up once, on first use, from the RealmViewHUDManager under the GameManager object,
    /// then cached. It expects that manager to exist and its WorldMap panel to be a
    /// WorldMapHUDManager.
    /// </summary>
    private WorldMapHUDManager worldHUD
    {
        get
        {
            if (_worldHUD == null)
            {
                RealmViewHUDManager hudManager =
                    Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>();
                _worldHUD = hudManager.GetPanel(RealmViewHUDManager.Panels.WorldMap) as WorldMapHUDManager;
            }
            return _worldHUD;
        }
    }


    /// <summary>
    /// Only battle nodes carry battle info. For any other node type an error is logged and null is
    /// returned, so SetupFromNode assumes a battle node.
    /// </summary>
    public QuestBattleInfo BattleInfo
    {
        get
        {
            if (node.Type == QuestNodeType.BATTLE)
                return node.BattleInfo;
            else
                Debug.LogError("Node isn't a BattleNode");
            return null;
        }
    }

    // legacy method to shut up the compiler warnings until we clean up the prefabs
    public bool isAttackButton(GameObject go)
    {
        return false;
    }

    /// <summary>
    /// Only the passed pin stays active; passing null hides all four.
    /// </summary>
    private void ShowSprite(HUDImageButton spriteToShow)
    {
        blueSprite.gameObject.SetActive(spriteToShow == blueSprite);
        redSprite.gameObject.SetActive(spriteToShow == redSprite);
        greenSprite.gameObject.SetActive(spriteToShow == greenSprite);
        yellowSprite.gameObject.SetActive(spriteToShow == yellowSprite);
    }

    public override void SetupFromNode()
    {
        // The base call runs Reset, which restores the pressed sprite of the previous activeSprite
        // before the switch below replaces it.
        base.SetupFromNode();
        // The faction picks which coloured pin is shown; an unknown faction leaves activeSprite
        // null, and the lines after the switch then skip it.
        switch (BattleInfo.EnemyFaction)
        {
            case GameData.Faction.HUMANS:
                ShowSprite(redSprite);
                activeSprite = redSprite;
                break;
            case GameData.Faction.DWARVES:
                ShowSprite(blueSprite);
                activeSprite = blueSprite;
                break;
            case GameData.Faction.TEGU:
                ShowSprite(yellowSprite);
                activeSprite = yellowSprite;
                break;
            case GameData.Faction.ORCS:
                ShowSprite(greenSprite);
                activeSprite = greenSprite;
                break;
            default:
                Debug.LogWarning("No graphic for faction: " + BattleInfo.EnemyFaction);
                ShowSprite(null);
                activeSprite = null;
                break;
        }

        if (NodeState.HasPlayerAttempted)
        {
            // Stars appear only once the player has tried the node. With three images and
            // StarsEarned of 2, the first two get the active sprite and the third the grey one.
            for (int i = 0, count = starImages.Length; i < count; i++)
            {
                starImages[i].gameObject.SetActive(true);
                bool isEarned = i < NodeState.StarsEarned;
                if (isEarned)
                {
                    starImages[i].SetSprite(STAR_ACTIVE_SPRITE);
                }
                else
                {
                    starImages[i].SetSprite(STAR_DISABLED_SPRITE);
                }
            }
        }

        // Only a node that is open but never tried flashes; any other state stops a running flash.
        if (!NodeState.HasPlayerAttempted && NodeState.isAvailable && activeSprite != null)
        {
            TweenFade();
        }
        else
        {
            RemoveTweenFade();
        }

        if (activeSprite != null)
        {
            //this needs to be the outer HUDImageButton(s)
            activeSprite.isEnabled = NodeState.isAvailable;
            // Saved before the swap below so Reset can put the normal pressed sprite back when
            // this pin is reused for another node.
            originalPressedSprite = activeSprite.pressedSprite;

            if (!NodeState.isAvailable)
            {
                activeSprite.pressedSprite = activeSprite.disabledSprite;
            }
        }

        // don't show the super loot icon until now because the battleInfo might not have been updated until now
        superLootIndicator.SetActive(BattleInfo.IsSuperLoot && NodeState.isAvailable && NodeState.StarsEarned == 0);
    }

    /// <summary>
    /// Hides every star and undoes the pressed-sprite swap; stars come back only through
    /// SetupFromNode.
    /// </summary>
    public override void Reset()
    {
        for (int i = 0, count = starImages.Length; i < count; i++)
        {
            starImages[i].gameObject.SetActive(false);
        }

        if (activeSprite != null)
        {
            activeSprite.pressedSprite = originalPressedSprite;
        }

        base.Reset();
    }

    public override void OnPress(bool isPressed)
    {
        base.OnPress(isPressed);
        // Presses are forwarded only when a pin was chosen for this node's faction.
        if (activeSprite)
        {
            activeSprite.OnPress(isPressed);
        }
    }

    public override void ShowExtraInfo()
    {
        worldHUD.ShowAttackButton(gameObject);
        base.ShowExtraInfo();
    }

    public override void HideExtraInfo()
    {
        worldHUD.HideAttackButton();
        base.HideExtraInfo();
    }

    /// <summary>
    /// Starts the looping flash on activeSprite.target, so it needs activeSprite set, which
    /// SetupFromNode checks before calling it.
    /// </summary>
    public void TweenFade()
    {
        RemoveTweenFade();

        // Instantiate a GoTweenConfig to save the recycling cost
        if(tweenConfigFade == null)
        {
            // Built once and reused by later flashes. An iteration count of -1 with ping-pong
            // loops the colour forever between the pin's starting colour and tweenFadeToColor,
            // whose alpha is 0.3.
            tweenConfigFade = new GoTweenConfig()
                .colorProp("color", tweenFadeToColor)
                .setEaseType(GoEaseType.QuadInOut)
                .setIterations(-1, GoLoopType.PingPong);
        }

        // Actually apply that config, and start the tween
        tweenFade = new GoTween(activeSprite.target, tweenFadeSecs, tweenConfigFade);
        Go.addTween(tweenFade);
    }

    private void RemoveTweenFade()
    {
        if (tweenFade != null && tweenFade.isValid())
        {
            // Jumping back to the start restores the pin's starting colour before removal, so a
            // stopped flash never leaves the pin half faded.
            tweenFade.goTo(0);
            Go.removeTween(tweenFade);
            tweenFade.destroy();
        }
    }
}
