/*
 * Builds and drives the row of spell buttons shown in battle. Init must run first: it makes one
 * card per entry in Spell.Spells, attaches a pooled cooldown sprite to each, and records both in
 * buttons and cooldownSprites, which Update reads every frame. While the battle is in Prestart or
 * Started, Update keeps each cooldown overlay in step and retires a selected card once its spell
 * has been cast, turning it away with a tween whose finish handler destroys it. When the battle
 * ends, every card is hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIGrid))]
public class GUISpellBattlebar : Singleton<GUISpellBattlebar>
{
    private const string CooldownSpriteName = "CooldownSprite";

    private const float HideCardDelay = 0.8f;

    private const int CardWidth = 100;

    private const int CardHeight = 100;

    private GUIUnitCard selected;

    private ELNERO_List<GUIUnitCard> buttons = new ELNERO_List<GUIUnitCard>();

    /// <summary>
    /// Keyed by card so that Update can find each card's overlay; it is filled only in Init.
    /// </summary>
    private Dictionary<GUIUnitCard, UISprite> cooldownSprites = new Dictionary<GUIUnitCard, UISprite>();

    public ELNERO_List<GUIUnitCard> Buttons
    {
        get
        {
            return this.buttons;
        }
    }

    public void Init()
    {
        for (int i = 0; i < Spell.Spells.Count; i++)
        {
            Spell spell = Spell.Spells[i];
            GUIUnitCard guiunitCard = GUIUnitCard.Create("UnitCardPrototype");
            guiunitCard.SetSize(100, 100);
            guiunitCard.transform.parent = base.transform;
            guiunitCard.transform.localPosition = Vector3.zero;
            guiunitCard.transform.localScale = Vector3.one;
            guiunitCard.SetIcon(string.Empty);
            guiunitCard.ShowUnitName = true;
            guiunitCard.UnitName = spell.Data.template.shortName;
            guiunitCard.ShowUnitCounter = false;
            guiunitCard.UserData = spell;
            guiunitCard.IsButton = true;
            // Clicks reach SpellClicked, which reads the UserData set just above to know which
            // spell was chosen.
            guiunitCard.Click += this.SpellClicked;
            guiunitCard.SetIcon(GameData.IconMappings.SpellIcon(spell.Data.template));
            GameObject @object = Singleton<ObjectManager>.Instance.GetObject("CooldownSprite");
            @object.transform.parent = guiunitCard.unitIcon.transform;
            @object.transform.LocalPRSReset();
            UISprite component = @object.GetComponent<UISprite>();
            component.width = guiunitCard.unitIcon.width;
            component.height = guiunitCard.unitIcon.height;
            component.fillAmount = 0f;
            this.cooldownSprites[guiunitCard] = component;
            this.buttons.Add(guiunitCard);
        }
        base.GetComponent<UIGrid>().Reposition();
        if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.FUX_ShowBattleSpells)
        {
            // The hiding runs in a coroutine that checks the same flag again a frame later.
            base.StartCoroutine(this.HideButtonsAfterDelay());
        }
    }

    private IEnumerator HideButtonsAfterDelay()
    {
        // Yielding 0 resumes on the next frame, so the flag is read again after other components
        // have had a frame to run.
        yield return 0;
        if (Singleton<FUXManager>.Exists() && !Singleton<FUXManager>.Instance.FUX_ShowBattleSpells)
        {
            for (int i = 0; i < this.buttons.Count; i++)
            {
                this.buttons[i].gameObject.SetActive(false);
            }
        }
    }

    private void Update()
    {
        if (Singleton<GUIBattleState>.Instance.GetState() == GUIBattleState.BattleState.Started || Singleton<GUIBattleState>.Instance.GetState() == GUIBattleState.BattleState.Prestart)
        {
            for (int i = 0; i < this.buttons.Count; i++)
            {
                // Cards destroyed by OnHideTweenFinish stay in the list, and Unity's overloaded
                // null check makes them compare equal to null, so they are skipped here.
                if (this.buttons[i] != null)
                {
                    Spell component = this.buttons[i].UserData as Spell;
                    if (component != null)
                    {
                        // The fill comes from a static Spell value, so every card shows the same
                        // cooldown fraction.
                        this.cooldownSprites[this.buttons[i]].fillAmount = Spell.CooldownPercentLeft;
                        // Keeps the overlay 4 pixels wider and taller than the icon; for example,
                        // a 96-pixel icon gets a 100-pixel overlay.
                        this.cooldownSprites[this.buttons[i]].width = this.buttons[i].unitIcon.width + 4;
                        this.cooldownSprites[this.buttons[i]].height = this.buttons[i].unitIcon.height + 4;
                        // Clearing IsSelected below means this branch runs only once per card, so
                        // only one hide tween is ever started for it.
                        if (component.HasCast && this.buttons[i].IsSelected)
                        {
                            this.buttons[i].IsButton = false;
                            this.buttons[i].SetGreyedOut(true);
                            this.buttons[i].IsSelected = false;
                            Singleton<GUIBattleState>.Instance.WarbandVisibleCallback();
                            Singleton<GUIWarbandBattlebar>.Instance.SelectFirst();
                            GoTweenConfig goTweenConfig = new GoTweenConfig();
                            // Turns the card 90 degrees about Y so it ends edge-on, after a 0.8
                            // second delay and over 0.8 seconds.
                            goTweenConfig.rotation(Quaternion.Euler(new Vector3(0f, 90f, 0f)), false);
                            goTweenConfig.setDelay(0.8f);
                            GoTween goTween = new GoTween(this.buttons[i].transform, 0.8f, goTweenConfig, new Action<AbstractGoTween>(this.OnHideTweenFinish));
                            Go.addTween(goTween);
                        }
                    }
                }
            }
        }
        else if (Singleton<GUIBattleState>.Instance.GetState() == GUIBattleState.BattleState.Ended)
        {
            for (int k = 0; k < this.buttons.Count; k++)
            {
                if (this.buttons[k] != null)
                {
                    this.buttons[k].gameObject.SetActive(false);
                }
            }
        }
    }

    private void OnHideTweenFinish(AbstractGoTween tween)
    {
        GUIUnitCard component = ((tween as GoTween).target as Transform).GetComponent<GUIUnitCard>();
        // Marks the pooled card as in the pool before deactivating and destroying it; the grid is
        // then repositioned to close the gap.
        component.GetComponent<PooledObjectInstance>().InPool = true;
        NGUITools.SetActive(component.gameObject, false);
        UnityEngine.Object.Destroy(component.gameObject);
        base.GetComponent<UIGrid>().Reposition();
    }

    private void SpellClicked(object sender, EventArgs args)
    {
        GUIUnitCard guiunitCard = sender as GUIUnitCard;
        // Only one spell card is highlighted at a time: the previous card is reset to white before
        // the new one turns green.
        if (this.selected != null)
        {
            this.selected.IsSelected = false;
            this.selected.selectionHighlight.color = Color.white;
        }
        this.selected = guiunitCard;
        guiunitCard.IsSelected = true;
        guiunitCard.selectionHighlight.color = Color.green;
        ((BattleAttackInputStateController)Singleton<InputManager>.Instance.CurrentStateController).SelectNewSpell(guiunitCard.UserData as Spell);
        Singleton<GUIBattleState>.Instance.SpellVisibleCallback();
        // Any selected warband is unselected, so a spell and a warband are not both selected at
        // once.
        if (((BattleAttackInputStateController)Singleton<InputManager>.Instance.CurrentStateController).SelectedWarband != null)
        {
            ((BattleAttackInputStateController)Singleton<InputManager>.Instance.CurrentStateController).SelectedWarband.Unselect();
        }
    }

    public void Deselect()
    {
        // Clears the highlight but leaves selected pointing at the card, which SpellClicked resets
        // again on the next click.
        if (this.selected)
        {
            this.selected.IsSelected = false;
            this.selected.selectionHighlight.color = Color.white;
        }
    }
}
