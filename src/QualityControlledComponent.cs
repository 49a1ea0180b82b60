using UnityEngine;


//! Controls whether the specified components are enabled based on quality level.
public class QualityControlledComponent : ELNERO_MonoBehaviour
{
	public Component[] ControlledComponents;
	public QualityManager.QualityLevel MinLevelForActivation = QualityManager.QualityLevel.High;
	
	protected override void Awake()
	{
		base.Awake();
		
		// Enable the controlled components if we're at the right level
		if(QualityManager.Level >= MinLevelForActivation)
		{
			for(int i=0; i<ControlledComponents.Length; ++i)
			{
				if(ControlledComponents[i] != null)
				{
					// Behaviours and Renderers are the component types with an enabled flag; any
					// other type is left alone.
					var behaviour = ControlledComponents[i] as Behaviour;
					if(behaviour)
					{
						behaviour.enabled = true;
					}
					else
					{
						var renderer = ControlledComponents[i] as Renderer;
						if(renderer)
						{
							renderer.enabled = true;
						}
					}
				}
			}
		}
	}
}
