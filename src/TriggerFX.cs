/*
 * While enabled, listens to the sibling sprite animator's trigger events. An event string of the
 * form "Vfx <pooled name> <attach point>" fetches that object from the ObjectManager pool, places
 * it at this object's position, and parents it to the animator attachment point with the matching
 * name. Any other string is logged as a failure.
 */
using UnityEngine;

[RequireComponent(typeof(ELNERO_SpriteAnimator))]
[RequireComponent (typeof(tk2dSpriteAttachPoint))]
public class TriggerFx : ELNERO_MonoBehaviour {

    ELNERO_SpriteAnimator animator;
    void OnEnable()
    {
        animator = GetComponent<ELNERO_SpriteAnimator>();
        animator.OnAnimationTrigger += OnTrigger;
    }

    void OnDisable()
    {
        animator.OnAnimationTrigger -= OnTrigger;
    }

    public void OnTrigger(string animName, string eventInfo, int eventInt, float eventFloat)
    {
        string[] splitEvent = eventInfo.Split(' ');

        // For example, "Vfx Spark Hand" gives vfxName "Spark" and attachName "Hand". Extra spaces
        // create empty parts, which changes the part count and takes the failure branch.
        if (splitEvent.Length == 3 && splitEvent[0] == "Vfx")
        {
            string vfxName = splitEvent[1];
            string attachName = splitEvent[2];

            GameObject gameObject = Singleton<ObjectManager>.Instance.GetObject(vfxName);

            if (gameObject)
            {
                // If no attachment point name matches, the object keeps this position and is not
                // reparented.
                gameObject.transform.localPosition = transform.position;

                var ap = animator.GetAttachmentPoints();

                for (int i = 0; i < ap.Count; ++i)
                {
                    Transform at = ap[i];
                    if (at.name == attachName)
                    {
                        gameObject.transform.parent = at;
                        gameObject.transform.localPosition = Vector3.zero;
                        break;

                    }
                }
            }
        }
        else
        {
            print("[VFX] Trigger Fail : " + eventInfo);
        }
    }
}
