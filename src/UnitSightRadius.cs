/*
 * Keeps this object at the centre of a warband's living members while combat continues. Every 60
 * frames, or whenever the warband's lead unit changes, it snaps to the average position of the
 * members that are alive. In the frames between, it moves by the lead unit's change in position,
 * so it follows the group without recomputing the average. Init must supply the warband first,
 * since Update does nothing while there is none or it has no members.
 */
using UnityEngine;
using GarleVel.Battle;

public class UnitSightRadius : MonoBehaviour
{
    private Warband warband;
    private Vector3 avgCenter;
    private int aliveCount;
    private Transform myTransform;
    private Unit lastLeadUnit;
    private Vector3 lastLeadUnitPos;
    private Vector3 currentLeadUnitPos;
    private int frameCount;
    private Renderer myRenderer;

    public Transform MyTransform
    {
        get { return myTransform; }
    }

    public void Awake()
    {
        myTransform = base.transform;
        myRenderer = GetComponent<Renderer>();
    }

    public void Init(Warband w)
    {
        warband = w;
    }

    public void Update()
    {
        if (Singleton<BattleManager>.Exists() && Singleton<BattleManager>.Instance.CombatHasEnded)
        {
            return;
        }

        if (warband == null || warband.GetNumMembers() < 1)
        {
            return;
        }

        frameCount++;
        // The first update always recentres, because lastLeadUnit starts null and differs from any
        // lead unit.
        if (warband.LeadUnit != lastLeadUnit || frameCount == 60)
        {
            frameCount = 0;
            lastLeadUnit = warband.LeadUnit;
            lastLeadUnitPos = lastLeadUnit.transform.position;
            aliveCount = 0;
            for (int t = 0; t < warband.members.Count; t++)
            {
                if (warband.members[t].IsAlive())
                {
                    if (aliveCount == 0)
                    {
                        // The sum starts from the first living member. With living members at
                        // (0,0) and (2,4), the centre becomes (1,2).
                        avgCenter = warband.members[t].transform.position;
                    }
                    else
                    {
                        avgCenter += warband.members[t].transform.position;
                    }
                    aliveCount++;
                }
            }
            if (aliveCount > 0)
            {
                avgCenter /= (float)aliveCount;
                // Depth comes from the first member in the list, even if that member is dead.
                avgCenter.z = warband.members[0].transform.position.z;
                myTransform.position = avgCenter;
            }
        }
        else
        {
            currentLeadUnitPos = lastLeadUnit.transform.position;
            // Moves by the lead's movement since the last frame; if the lead steps 0.5 along x,
            // this object does the same.
            myTransform.position += currentLeadUnitPos - lastLeadUnitPos;
            lastLeadUnitPos = currentLeadUnitPos;
        }
    }

    public void ShowDebugRadius(bool show)
    {
        if (myRenderer != null)
        {
            myRenderer.enabled = show;
        }
    }
}
