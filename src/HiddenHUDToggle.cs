/*
 * Hides and restores the HUD in alternate calls. Hiding finds the camera that renders this
 * object's layer, then deactivates and remembers each active direct child of it except this
 * object. The next call reactivates the remembered objects.
 */
using UnityEngine;

public class HiddenHUDToggle : ELNERO_MonoBehaviour {

    private bool isHUDOn = true;
    /// <summary>
    /// This holds the children this object deactivated, so that only those are turned back on.
    /// </summary>
    ELNERO_List<GameObject> disabledGOs = new ELNERO_List<GameObject>();

    public void ToggleHUD()
    {

        if (isHUDOn)
        {
            
            Camera camera = NGUITools.FindCameraForLayer(gameObject.layer);
            // Without a camera the HUD stays marked on, so the next call tries to hide again.
            if (camera != null)
            {
                disabledGOs.Clear();
                foreach (Transform child in camera.transform)
                {
                    // disable all active children of the HUD camera (except this button)
                    if (child.gameObject != gameObject && child.gameObject.activeInHierarchy)
                    {
                        disabledGOs.Add(child.gameObject);
                        child.gameObject.SetActive(false);
                    }
                }

                isHUDOn = false;
            }

            
        }
        else
        {
            if (disabledGOs != null && disabledGOs.Count > 0)
            {
                // Re-enable all disabled GOs
                for (int i = 0; i < disabledGOs.Count; i++)
                {
                    // Objects destroyed while hidden are skipped.
                    if (disabledGOs[i] != null)
                    {
                        disabledGOs[i].SetActive(true);
                    }
                }
                isHUDOn = true;
            }
        }
    }

}
