using UnityEngine;

public class MovieTimer : MonoBehaviour {

	public ELNERO_UILabel label;

	// Update is called once per frame
	void Update () {
		// Shows game time since startup, not since the movie began, to two decimal places.
		label.text = Time.time.ToString("####0.00");
	}
}
