/*
 * Initializes the sound manager, flags sound as ready for later steps and completes at once, with
 * no preconditions.
 */
using System.Collections;
using UnityEngine;

internal class SoundSystemInitStep : LoadStep
{
	protected override IEnumerator runInitialization()
	{
        SoundManager.Instance.Init();

        initializer.State.IsSoundReady = true;

		Status = StepStatus.COMPLETE;
        yield break;
	}

	public override bool IsReadyToStart()
	{
		return true;
	}
}
