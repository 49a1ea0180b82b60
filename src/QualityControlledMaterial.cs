using UnityEngine;


//! Controls switching the current material for a Renderer
[RequireComponent(typeof(Renderer))]
public class QualityControlledMaterial : ELNERO_MonoBehaviour
{
	public Material LowQuality;
	public Material HighQuality;
	
	protected override void Awake()
	{
		base.Awake();
		
		// Switch the material
		switch(QualityManager.Level)
		{
			case QualityManager.QualityLevel.Low:
			{
				if(LowQuality != null)
				{
					GetComponent<Renderer>().sharedMaterial = LowQuality;
				}
				break;
			}
			
			case QualityManager.QualityLevel.High:
			{
				if(HighQuality != null)
				{
					GetComponent<Renderer>().sharedMaterial = HighQuality;
				}
				break;
			}
		}
		
		// This only needs to be done once - don't do it every awake
		Destroy(this);
	}
}
