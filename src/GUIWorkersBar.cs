/*
 * Shows available and total workers as "available / total", and only rewrites the label when
 * either number changes.
 */
using UnityEngine;

public class GUIWorkersBar : MonoBehaviour
{
	public ELNERO_UILabel workersLabel;
	
	/// <summary>
	/// The -1 starting values make the first Update always write the label.
	/// </summary>
	int lastMaxWorkers = -1;
	int lastAvailableWorkers = -1;
	
	void Update()
	{
		int	maxWorkers		= BaseBuildingManager.Instance.constructor.TotalWorkers;
		int availableWorkers	= BaseBuildingManager.Instance.constructor.AvailableWorkers;
		
		if (maxWorkers != lastMaxWorkers || availableWorkers != lastAvailableWorkers)
		{
			workersLabel.text = string.Format("{0} / {1}",availableWorkers,maxWorkers);
			lastMaxWorkers = maxWorkers;
			lastAvailableWorkers = availableWorkers;
		}
	}
}
