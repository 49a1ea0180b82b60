using UnityEngine;


//! Controls whether the game object and its children get activated depending on quality level
public class QualityControlledGameObject : ELNERO_MonoBehaviour
{
	public QualityManager.QualityLevel MinLevelForActivation = QualityManager.QualityLevel.High;
	
	protected override void Awake()
	{
		base.Awake();
		
		// Disable this game object entirely at lower settings
		if(QualityManager.Level < MinLevelForActivation)
		{
			gameObject.SetActive(false);
		}
		
		// This only needs to be done once - don't do it every awake
		Destroy(this);
	}
}
