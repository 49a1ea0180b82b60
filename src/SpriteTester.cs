using UnityEngine;


/// <summary>
/// All three methods are empty, so attaching this component has no effect.
/// </summary>
public class SpriteTester : ELNERO_MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void OnClick(){}
}
