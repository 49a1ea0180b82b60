/*
 * Logs a start message once the cleanup scene's controller starts.
 */
using UnityEngine;

public class CleanupSceneController : ELNERO_MonoBehaviour
{
    void Start()
    {
        debug("CleanupScene - START");
    }
}
