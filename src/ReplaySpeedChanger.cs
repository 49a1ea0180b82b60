/*
 * Cycles the replayer through a configured list of speeds and shows the current one as an "x"
 * multiplier label with a fast or normal indicator.
 */
using GarleVel.Utils;
using UnityEngine;

public class ReplaySpeedChanger : ELNERO_MonoBehaviour {

	public BattleReplayer replayer;
	public BattleReplayer.Speed[] speedSequence = new BattleReplayer.Speed[0];
	
	public ELNERO_UILabel speedLabel;
	public GameObject fastIndicator;
	public GameObject normalIndicator;
	
	private int currentSpeed;

	void Start()
	{
		UpdateUI(currentSpeed);
	}
	
	public void NextSpeed()
	{
		// Wraps to index 0 after the last entry; for example, with three speeds, index 2 goes to
		// 0.
		currentSpeed = ++currentSpeed % speedSequence.Length; 
		replayer.ReplaySpeed = speedSequence[currentSpeed];
		UpdateUI(currentSpeed);
	}
	
	void UpdateUI(int speed)
	{
		speed = speed % speedSequence.Length;
		fastIndicator.SetActive(speedSequence[speed] != BattleReplayer.Speed.Normal);
		normalIndicator.SetActive(speedSequence[speed] == BattleReplayer.Speed.Normal);
		speedLabel.text = string.Format("x{0}", (int)speedSequence[speed]);
	}
}
