/*
 * Drives one pooled marker sprite that travels along a warband's visual path, then fades out and
 * returns itself to the object pool. For an existing order it shows at full colour, starts moving
 * and starts its timer at once. For a path being drawn it stays hidden at the last path point
 * until FadeInAndStartMovingForDynamicPath, and StartDrawnPathReturnTimer starts its timer. Update
 * moves it toward nextNodePos, and FindNexNodePos steps through warband.VisualPathNodePositions,
 * wrapping back to the start. The isNewFromPool flag makes the return happen once, and the
 * coroutines check it after every wait.
 */
using UnityEngine;
using System.Collections;
using GarleVel.Utils;
using GarleVel.Battle;

public class PathNodeReturnToPool : ELNERO_MonoBehaviour 
{
    private static float PATH_CLOSENESS_RANGE_THRESHOLD = 0.01f;

    public string moveNodeSpriteName = "dot_green";
    public string attackNodeSpriteName = "dot_red";

    private float returnAfterSecsForExistingOrder = 3.0f;
    private float returnAfterSecsForDrawingPath = 3.0f;
	private float speed = 0.5f;
	public float tweenFadeSecs = 0.75f;

    [HideInInspector] public bool isMoving;
    [HideInInspector] public Warband warband;

    [HideInInspector] public int nodePosIndex;
    [HideInInspector] public Vector3 nextNodePos;
    private bool nextNodeFinal;
    [HideInInspector] public Vector3 prevNodePos;

    [HideInInspector] public bool isInitDynamicPath;

    private bool isNewFromPool = true;

    private float currentReturnAfterSecs;

    private WaitForSeconds waitForReturnAfterExistingOrderSecs;
    private WaitForSeconds waitForReturnAfterDrawingPathSecs;
    private WaitForSeconds currentWaitForReturnSecs;
    
    private WaitForSeconds waitForTweenFadeSecs;

    private ELNERO_Sprite mySprite;
    public Transform myTransform;
    private PooledObjectInstance pooledObjInst;
    public PooledObjectInstance PooledObjInst { get { return pooledObjInst; } }
    
    protected GoTween tweenFade;
    protected GoTweenConfig tweenConfigFade;
    private Color originalColor;
    private Color tweenFadeToColor;

    /// <summary>
    /// Setting true moves any marker other than the first (nodePosIndex not 0) to the same relative
    /// spot on its segment as the first visual node, then shows it. Setting false only stores the
    /// flag. While the flag is true, Update stops following warband.currentVisualPathDrawPos.
    /// </summary>
    public bool NextNodeFinal { get { return nextNodeFinal; }
        set {
            nextNodeFinal = value;

            if (nextNodeFinal)
            {
                if (nodePosIndex != 0 && warband.VisualPathNodes != null && warband.VisualPathNodes.Count > 0)
                {
                    JumpToPercentAlongPath(warband.VisualPathNodes[0].GetCurrentPathPercentDone());
                }

                FadeInImmediately();
            }
        }
    }
    
	protected override void Awake ()
	{
        base.Awake();

        myTransform = transform;

		mySprite = GetComponent<ELNERO_Sprite>();
        pooledObjInst = GetComponent<PooledObjectInstance>();

		if(mySprite != null) 
		{ 
			originalColor = mySprite.color; 
			tweenFadeToColor = originalColor;
			tweenFadeToColor.a = 0;
			tweenConfigFade = new GoTweenConfig().colorProp("color", tweenFadeToColor).setEaseType(GoEaseType.QuadOut);
			// This tween is never added to Go; each coroutine builds a fresh tween from the same
			// config when its fade begins.
			tweenFade = new GoTween(mySprite, tweenFadeSecs, tweenConfigFade);
		}

        // Each wait is the lifetime minus the fade time and a 0.1 s margin. With the defaults that
        // is 3.0 - 0.75 - 0.1 = 2.15 s before the fade starts.
        waitForReturnAfterExistingOrderSecs = new WaitForSeconds(returnAfterSecsForExistingOrder - tweenFadeSecs - .1f);
        waitForReturnAfterDrawingPathSecs = new WaitForSeconds(returnAfterSecsForDrawingPath - tweenFadeSecs - .1f);

        currentWaitForReturnSecs = waitForReturnAfterExistingOrderSecs;

        // The fade wait adds the 0.1 s back, so 2.15 + 0.85 = 3.0 s passes from start to return.
        waitForTweenFadeSecs = new WaitForSeconds(tweenFadeSecs + .1f);
	}
    public void InitForExistingOrder(bool forMove = true)
    {
        isInitDynamicPath = false;

        currentReturnAfterSecs = returnAfterSecsForExistingOrder;
        currentWaitForReturnSecs = waitForReturnAfterExistingOrderSecs;

        isNewFromPool = true;

        if (forMove)
        {
            SetSpriteForMove();
        }
        else
        {
            SetSpriteForAttack();
        }

		FadeInImmediately();

        // Sets the field directly, which skips the NextNodeFinal setter and its jump and fade-in.
        nextNodeFinal = false;

        if(gameObject.activeInHierarchy) {
            StartCoroutine(ReturnTimerForOrderCoroutine());
		}
    }

    public void InitForDrawnDynamicPath(bool forMove = true)
    {
        isInitDynamicPath = true;

        currentReturnAfterSecs = returnAfterSecsForDrawingPath;
        currentWaitForReturnSecs = waitForReturnAfterDrawingPathSecs;

        isNewFromPool = true;  

        if (forMove)
        {
            SetSpriteForMove();
        }
        else
        {
            SetSpriteForAttack();
        }

        // The marker starts invisible at the last recorded path point; isMoving and the timer are
        // not set here.
        FadeOutImmediately();

        if (warband.VisualPathNodePositions != null && warband.VisualPathNodePositions.Count > 0)
        {
            myTransform.position = warband.VisualPathNodePositions[warband.VisualPathNodePositions.Count - 1];
            prevNodePos = myTransform.position;
        }
    }

    public void FadeInAndStartMovingForDynamicPath()
    {
        FadeInImmediately();
        
        // When nodePosIndex has no following point, the marker restarts at the first point.
        // Mathf.Min keeps the target in range: with a single position it targets index 0. This
        // needs at least one position.
        if (nodePosIndex + 1 >= warband.VisualPathNodePositions.Count) {
            MoveToStartOfLine();
            nodePosIndex = 0;
        }

        nextNodePos = warband.VisualPathNodePositions[Mathf.Min(nodePosIndex + 1, warband.VisualPathNodePositions.Count - 1)];
        nextNodeFinal = false;
        
        isMoving = true;
    }

    public void JumpToPercentAlongPath(float percent)
    {
        // Interpolates from nextNodePos back toward prevNodePos, so percent is the fraction of the
        // segment still left: 0 puts the marker on nextNodePos and 1 on prevNodePos, matching
        // GetCurrentPathPercentDone.
        myTransform.position = Vector3.Lerp(nextNodePos, prevNodePos, percent);
    }

	public void ReturnPathNodeToPool()
	{
		// isNewFromPool is cleared first, so a second call, or a coroutine that resumes later,
		// does nothing. Coroutines and the fade tween are stopped before the object goes back to
		// the pool.
		if(isNewFromPool) 
		{
            isNewFromPool = false;
			StopAllCoroutines(); 
			isMoving = false;

            if (tweenFade != null && tweenFade.isValid())
            {
                tweenFade.goTo(0);
                Go.removeTween(tweenFade);
                tweenFade.destroy();
            }

            FadeOutImmediately();

			Singleton<ObjectManager>.Instance.ReturnObject(gameObject);
		}
	}
	
	public void StartDrawnPathReturnTimer()
    {
		if(gameObject.activeInHierarchy) 
		{ 
			StartCoroutine(ReturnTimerForDrawnPathCoroutine()); 
		}
	}
	
	// for start of active orders...
	// will be created by warband for each of its moves it wants to display
	private IEnumerator ReturnTimerForOrderCoroutine()
	{
        if (nodePosIndex + 1 >= warband.VisualPathNodePositions.Count) {
            MoveToStartOfLine();
            nodePosIndex = 0;
        }

        nextNodePos = warband.VisualPathNodePositions[Mathf.Min(nodePosIndex + 1, warband.VisualPathNodePositions.Count - 1)];
        isMoving = true;

		// Skips the wait when the lifetime is not positive. After each wait, a cleared
		// isNewFromPool means the marker was already returned, so the coroutine stops.
		if(currentReturnAfterSecs > 0) { yield return  currentWaitForReturnSecs; }
		if(!isNewFromPool) { yield break; }

		// tween fade out start...
		tweenFade = new GoTween(mySprite, tweenFadeSecs, tweenConfigFade);
		Go.addTween(tweenFade);
		yield return waitForTweenFadeSecs;
		
		if(!isNewFromPool) { yield break; }

        ReturnPathNodeToPool();
	}
	
	// for dynamic orders when pressing touch button...
	private IEnumerator ReturnTimerForDrawnPathCoroutine()
	{		
        if (currentReturnAfterSecs > 0) { yield return currentWaitForReturnSecs; }
		if(!isNewFromPool) { yield break; }

		// tween fade out start...
		tweenFade = new GoTween(mySprite, tweenFadeSecs, tweenConfigFade);
		Go.addTween(tweenFade);
		yield return waitForTweenFadeSecs;
		
		if(!isNewFromPool) { yield break; }

        ReturnPathNodeToPool();
	}
	
	public void FadeInImmediately()
	{
		if(mySprite != null) { mySprite.color = originalColor; }
	}
	
	public void FadeOutImmediately()
	{
		if(mySprite != null) { mySprite.color = tweenFadeToColor; }
	}

    public void Update()
    {
        if (!isMoving) { return; }

        // While a path is still being drawn, the target follows the warband's live draw position
        // each frame.
        if (isInitDynamicPath && !nextNodeFinal) { nextNodePos = warband.currentVisualPathDrawPos; }

        myTransform.position = Vector3.MoveTowards(myTransform.position, nextNodePos, Time.deltaTime * speed);

        if (Vector3.Distance(myTransform.position, nextNodePos) < PATH_CLOSENESS_RANGE_THRESHOLD)
        {
            myTransform.position = nextNodePos;
            FindNexNodePos();
        }
    }

    public float GetCurrentPathPercentDone()
    {
        float fullDist = Vector3.Distance(nextNodePos, prevNodePos);
        // Gives the fraction of the segment still left: 1 at prevNodePos and 0 at nextNodePos. A
        // zero-length segment gives 1.
        return fullDist == 0 ? 1 : (Vector3.Distance(nextNodePos, myTransform.position) / fullDist);
    }

    private void FindNexNodePos()
    {
        if (warband == null || warband.VisualPathNodePositions == null || warband.VisualPathNodePositions.Count == 0) { return; }

        prevNodePos = myTransform.position;

        // Past the last point the marker jumps back to the first point and targets index 1, or
        // index 0 if there is only one point. For example, with 4 points index 4 wraps to 1.
        ++nodePosIndex;
        if (nodePosIndex >= warband.VisualPathNodePositions.Count)
        {
            MoveToStartOfLine();
            nodePosIndex = Mathf.Min(1, warband.VisualPathNodePositions.Count - 1);
        }

        nextNodePos = warband.VisualPathNodePositions[nodePosIndex];
    }

    private void MoveToStartOfLine()
    {
        if (warband == null) { return; }

        if (warband.VisualPathNodePositions != null && warband.VisualPathNodePositions.Count > 0)
        {
            myTransform.position = warband.VisualPathNodePositions[0];
            prevNodePos = myTransform.position;
        }
    }

    public void SetSpriteForMove()
    {
        if (mySprite != null) { mySprite.SetSprite(moveNodeSpriteName); }
    }
    public void SetSpriteForAttack()
    {
        if (mySprite != null) { mySprite.SetSprite(attackNodeSpriteName); }
    }
}
