/*
 * When clicked, clears the building selection through the GUI manager.
 */
using UnityEngine;

public class DeselectBuildings : ELNERO_MonoBehaviour
{
    void OnClick()
    {
        Singleton<GUIManager>.Instance.DeselectBuildings();
    }
}
