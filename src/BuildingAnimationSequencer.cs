/*
 * Drives an Animator's On and Defensive bools: Start sets off and defensive, and with testSequence
 * on, Update fires once after five seconds, picking a stance from the local height and turning on
 * two seconds later.
 */
using UnityEngine;

public class BuildingAnimationSequencer : MonoBehaviour {

	private bool m_triggeredSequence = false;
	private Animator thisAnimator;

	public bool testSequence = false;

	// Use this for initialization
	void Start ()
	{
		m_triggeredSequence = false;
		thisAnimator = GetComponent<Animator>();
		SetToOff();
		SetToDefensive();
	}

	void SetToOn()
	{
		thisAnimator.SetBool("On", true);
	}

	void SetToOff()
	{
		thisAnimator.SetBool("On", false);

	}

	void SetToDefensive()
	{
		thisAnimator.SetBool("Defensive", true);
	}

	void SetToOffensive()
	{
		thisAnimator.SetBool("Defensive", false);
	}

	// Update is called once per frame
	void Update ()
	{
		if ( testSequence && !m_triggeredSequence && Time.time > 5)
		{
			m_triggeredSequence = true;
			Debug.Log("Triggering Sequence");
			if ( transform.localPosition.y >= 0)
			{
				SetToDefensive();
			}
			else
			{
				SetToOffensive();
			}
			Invoke("SetToOn", 2);
		}
	}
	
	private void ClearParticlesEvent()
	{
		// Calls ClearParticles, such as ParticleEventHandler's, on this object and its children;
		// no receiver is required.
		BroadcastMessage("ClearParticles", SendMessageOptions.DontRequireReceiver);
	}
}
