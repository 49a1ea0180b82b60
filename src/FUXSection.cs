/*
 * Base for a section that exposes a list of FUXStage objects. Subclasses build that list in
 * PreloadAndVerifyFUXStages.
 */
using UnityEngine;

public abstract class FUXSection : ELNERO_MonoBehaviour {

	protected ELNERO_List<FUXStage> stages = new ELNERO_List<FUXStage>();
	public ELNERO_List<FUXStage> Stages {
		get {
			return this.stages;
		}
	}
	
	
	public abstract void PreloadAndVerifyFUXStages ();
}
