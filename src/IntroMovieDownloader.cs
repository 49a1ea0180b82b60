/*
 * Starts an asynchronous load of the bundled prefab named in IntroMoviePrefab when the component
 * starts, and places one copy of it in the scene once AssetManager calls back.
 */
using UnityEngine;

public class IntroMovieDownloader: ELNERO_MonoBehaviour {

/***********************************************************************************************************/
/*** PUBLIC VARIABLES DECLARATION																		     ***/
/***********************************************************************************************************/
  public string IntroMoviePrefab;
	
/***********************************************************************************************************/
/*** UNITY MANAGEMENT  METHODS 																		 ***/
/***********************************************************************************************************/
// Use this for initialization
void Start()
{
  // Start runs once per component, so the request is made a single time, and IntroMoviePrefab must
  // be set before then.
  AssetManager.Instance.GetBundledPrefabAsync(IntroMoviePrefab,
                          new AssetManager.PrefabDownloadFinished(Finished));
}

/***********************************************************************************************************/
/*** PRIVATE      METHODS 																				 ***/
/***********************************************************************************************************/
  private void Finished(GameObject introMovie, object args)
  {
    // The callback's args go unused, and the new instance is not stored, so it lives on only as a
    // scene object.
    GameObject asset = GameObject.Instantiate(introMovie) as GameObject;
  }
}
