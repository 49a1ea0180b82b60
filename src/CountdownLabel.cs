/*
 * Each frame, shows the whole seconds remaining until Endtime, formatted by TimeUtils. Once the
 * time has passed, it shows "0s" unless DisplayNegativeTime is set.
 */
using System;
using UnityEngine;
using GarleVel.Utils;

[RequireComponent(typeof(ELNERO_UILabel))]
public class CountdownLabel : ELNERO_MonoBehaviour
{
	public DateTime Endtime;
	public bool DisplayNegativeTime;

	private ELNERO_UILabel _label;
	private ELNERO_UILabel label
	{
		get
		{
			if (_label == null)
			{
				_label = GetComponent<ELNERO_UILabel>();
			}
			return _label;
		}
	}

	void Update()
	{
		// Endtime must be in UTC to match UtcNow, and the cast truncates toward zero: 90.7s left
		// gives 90, and -0.4s gives 0.
		int remainingSeconds = (int)(Endtime - DateTime.UtcNow).TotalSeconds;
		if (remainingSeconds < 0 && !DisplayNegativeTime)
		{
			remainingSeconds = 0;
		}
		if (remainingSeconds == 0)
		{
			label.text = "0s";
		}
		else
		{
			label.text = TimeUtils.TimeDurationToString(remainingSeconds, " ", "0s");
		}
	}
}
