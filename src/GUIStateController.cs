using GameData;
using UnityEngine;

/// <summary>
/// This class controls what states in the game are show/hidden
/// </summary>
public class GUIStateController : ELNERO_MonoBehaviour {

    public GameStates GameState;

    /// <summary>
    /// Show/hides the state based on boolean
    /// </summary>
    public void ShowController(bool show)
    {
        // Hiding also resets every GUIButtonToggle under this object, so the state opens fresh
        // next time.
        this.gameObject.SetActive(show);

        if (!show)
        {
            // reset all the toggles
            GUIButtonToggle.ResetObjectAndChildren(this.gameObject);
        }
    }

}
