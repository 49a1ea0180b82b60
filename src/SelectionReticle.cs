/*
 * Tints every ELNERO_Sprite under this object, inactive ones included, with ValidColour or
 * InvalidColour to mark a selection as valid or invalid.
 */
using UnityEngine;

public class SelectionReticle : ELNERO_MonoBehaviour {

    private bool isInit;

    public Color ValidColour = Color.green;
    public Color InvalidColour = Color.red;

    private ELNERO_Sprite[] sprites;

    public void Start() {
        if (!isInit) {
            InitSprites();
        }
    }

    private void InitSprites() {
        sprites = GetComponentsInChildren<ELNERO_Sprite>(true);
    }

    public void SetValid() {
        // The sprites are looked up here as well, so SetValid and SetInvalid work even if called
        // before Start.
        if (!isInit) {
            InitSprites();
        }

        ELNERO_Sprite s = null;
        for (int i = 0; i < sprites.Length; i++) {
            s = sprites[i];
            s.color = ValidColour;
        }
    }

    public void SetInvalid() {
        if (!isInit) {
            InitSprites();
        }

        ELNERO_Sprite s = null;
        for (int i = 0; i < sprites.Length; i++) {
            s = sprites[i];
            s.color = InvalidColour;
        }
    }
}
