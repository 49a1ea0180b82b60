/*
 * Replaces the stage list with a single stage built from GameScene.CreateFactionView and null.
 */
using UnityEngine;

public class FUXSection0 : FUXSection {


	public override void PreloadAndVerifyFUXStages ()
	{
		this.stages = new ELNERO_List<FUXStage> {
			new FUXStage (GameScene.CreateFactionView, null),
		};
	}
}
