/*
 * Each frame while follow is set, this projects the world point followPos through the tile map
 * camera's viewport into the UI camera that draws the dialog manager's pointyArrow, and moves this
 * object to that point. It then shifts pointyArrow's local position by followLocalOffset in x and
 * y, with z set to zero.
 */
using UnityEngine;

public class FUXArrow : ELNERO_MonoBehaviour {
	private Transform myTransform;

	public Vector3 followPos;
	public Vector3 followLocalOffset;
	public bool follow;

	public void Start () {
		myTransform = transform;
	}

	public void Update() {
		if( !follow ) {
			return;
		}

		Vector3 scrPos = Singleton<ELNERO_TileMapCamera>.Instance.GetComponent<Camera>().WorldToViewportPoint(followPos);
		scrPos = NGUITools.FindCameraForLayer(Singleton<FUXMainDialogManager>.Instance.pointyArrow.gameObject.layer).ViewportToWorldPoint(scrPos);
		
		myTransform.position = scrPos;
		Vector3 localScrPos = new Vector3( Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition.x, Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition.y, 0 );
		
		localScrPos.x += followLocalOffset.x;
		localScrPos.y += followLocalOffset.y;
		
		Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition = localScrPos;
	}
}
