/*
 * Shows just the one of three child objects that matches a faction. It turns all three off first,
 * then turns on the match; any other faction leaves all three off and logs an error.
 */
using UnityEngine;
using GameData;

public class FactionSpecificChildren : ELNERO_MonoBehaviour
{
    public GameObject teguChild;
    public GameObject humanChild;
    public GameObject dwarfChild;

    public void ActivateChildForFaction(Faction faction)
    {
        teguChild.SetActive(false);
        humanChild.SetActive(false);
        dwarfChild.SetActive(false);

        switch(faction)
        {
            case Faction.DWARVES:
                dwarfChild.SetActive(true);
                break;
            case Faction.TEGU:
                teguChild.SetActive(true);
                break;
            case Faction.HUMANS:
                humanChild.SetActive(true);
                break;
            default:
                Debug.LogError("no child for " + faction);
                break;
        }
    }
}
