/*
 * Empties Unity's download cache when clicked and logs how many bytes it held.
 */
using UnityEngine;

public class DebugClearDownloadCache : ELNERO_MonoBehaviour
{
	void OnClick()
	{
		long cacheSize = Caching.spaceOccupied;
		
		Caching.CleanCache();

		Debug.Log("Cleaned " + cacheSize + " from download cache");
	}
}
