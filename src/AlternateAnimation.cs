/*
 * Pairs a tk2d animation with a list of game states, on an object that must also carry a
 * tk2dSpriteAnimator.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dSpriteAnimator))]
public class AlternateAnimation : ELNERO_MonoBehaviour
{
	public tk2dSpriteAnimation Anim;
	public GameData.GameStates[] States;
}
