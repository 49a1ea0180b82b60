using UnityEngine;

/// <summary>
/// The sole purpose of this class is to aide debugging (and understaning) Unity's lifecycle and the game object creation/destruction process
/// </summary>
public class GameObjectLifecycleTracker : ELNERO_MonoBehaviour
{
    /// <summary>
    /// Overrides the base Awake without calling it, so base behaviour there does not run for this
    /// tracker.
    /// </summary>
    protected override void Awake()
    {
        Debug.Log(NGUITools.GetHierarchy(this.gameObject) + ".Awake()");
    }

    void Start()
    {
        Debug.Log(NGUITools.GetHierarchy(this.gameObject) + ".Start()");
    }

    void OnEnable()
    {
        Debug.Log(NGUITools.GetHierarchy(this.gameObject) + ".OnEnable()");
    }

    void OnDisable()
    {
        Debug.Log(NGUITools.GetHierarchy(this.gameObject) + ".OnDisable()");
    }

    void OnDestroy()
    {
        Debug.Log(NGUITools.GetHierarchy(this.gameObject) + ".OnDestroy()");
    }
}
