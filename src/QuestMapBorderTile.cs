/*
 * A permanent cloud tile at the map edge: it meets IQuestMapTile but never loads or unloads
 * anything, and its bounds come from the clouds collider.
 */
using UnityEngine;
using GarleVel.Utils;

public class QuestMapBorderTile : ELNERO_MonoBehaviour, IQuestMapTile {
	public GameObject clouds;

	public ELNERO_MonoBehaviour monoBehaviour {
		get { return this; }
	}

	public Bounds bounds {
		get {
            return clouds.GetComponent<Collider>().bounds;
		}
	}

	public void TestIntersection(Bounds bounds, int level) {
		//I'm a permanent tile, so do nothing!
	}

	public void DrawBounds() {
		Bounds boundsToDraw = bounds;
        Color color = clouds.GetComponent<Renderer>().enabled ? Color.green : Color.red;
		DebugUtils.DrawBounds(boundsToDraw, color);
	}
}
