using UnityEngine;

/// <summary>
/// Switches between the description label and the stats box. It starts with the description
/// showing, and ShowDescription flips only when the stats box is up.
/// </summary>
public class QuestInfoHUDPrefabItem : QuestMapHUDPrefabItem
{
    public ELNERO_UILabel title;
    public ELNERO_UILabel description;
    public MapInfoDescription statsBox;

    private bool isDescriptionShowing = true;

    public void ShowDescription()
    {
        if (!isDescriptionShowing)
        {
            Toggle();
        }
    }

    public void Toggle()
    {
        description.gameObject.SetActive(!isDescriptionShowing);
        statsBox.gameObject.SetActive(isDescriptionShowing);

        isDescriptionShowing = !isDescriptionShowing;
    }
}
