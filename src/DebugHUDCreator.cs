/*
 * Holds a reference to a debug HUD container object set in the scene.
 */
using UnityEngine;

public class DebugHUDCreator : ELNERO_MonoBehaviour
{
	public GameObject debugHUDContainer;
}
