using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public static class GameObjectExtensions
{
    /// <summary>
    /// Given a gameObject instance, begins traversing the parent's hierarchy looking for a component of the specified type
    /// </summary>
    public static Component GetComponentInParents(this GameObject gameObject, System.Type typeToFind)
    {
        // Stays null when no ancestor has the component, including when the object has no parent.
        Component desiredComponent = null;


        // Starts at the parent, so a component on the object itself is never returned.
        for (var currNode = gameObject.transform.parent; currNode != null; currNode = currNode.parent)
        {
            desiredComponent = currNode.GetComponent(typeToFind);

            //stop searching once you've found a match
            if (desiredComponent != null)
                break;
        }

        return desiredComponent;
    }

    /// <summary>
    /// Given a gameObject instance, begins traversing the parent's hierarchy looking for a component of the specified type
    /// </summary>
    public static T GetComponentInParents<T>(this GameObject gameObject)
        where T : Component
    {
        //construct an "empty" version of T
        T desiredComponent = default(T);

        for (var currNode = gameObject.transform.parent; currNode != null; currNode = currNode.parent)
        {
            desiredComponent = currNode.GetComponent<T>();

            //stop searching once you've found a match
            if(desiredComponent != null)
                break;
        }

        return desiredComponent;
    }

    /// <summary>
    /// Given a gameObject instance, begins traversing the parent's hierarchy and collecting any components of the specified type
    /// </summary>
    public static T[] GetComponentsInParents<T>(this GameObject gameObject)
        where T : Component
    {
        // Collects from every ancestor, nearest first; an object with no parent yields an empty
        // array.
        List<T> desiredComponents = new List<T>();

        for (var currNode = gameObject.transform.parent; currNode != null; currNode = currNode.parent)
        {
            desiredComponents.AddRange(currNode.GetComponents<T>());
        }

        return desiredComponents.ToArray();
    }

    /// <summary>
    /// includeInactive is ignored: inactive children are always searched. Returns the first match,
    /// or null when none exist.
    /// </summary>
    public static T GetComponentInChildren<T>(this GameObject gameObject, bool includeInactive)
        where T : Component
    {
        T[] children = gameObject.GetComponentsInChildren<T>(true);
        if (children.Length > 0)
            return children[0];
        return null;
    }

	/// <summary>
	/// Shifts every NGUI widget depth below this object, inactive ones too, by d; a negative d
	/// lowers them.
	/// </summary>
	public static void IncrementDepth(this GameObject gameObject, int d) {

		UIWidget[] w = gameObject.GetComponentsInChildren<UIWidget>(true);
		for(int i = 0, c = w.Length; i < c; i++) {
			w[i].depth = w[i].depth + d;
		}
	}
    
    /// <summary>
    /// Use this instead of StartCoroutine. It will create a separate system to allow a slice of time to continue execution of this coroutine
    /// SEE: https://pixelnest.io/2014/05/17/unity3d-coroutines-optimization/
    /// WARNING: this method, much like Coroutine, can NOT return a value. see StartTimeSlicedCoroutine for that functionality
    /// HINT: you need a MonoBehaviour object to launch the coroutine.
    /// </summary>
    /// <param name="routine">the IEnumerator that you want time sliced</param>
    public static void StartCoroutineTimeSliced(this MonoBehaviour obj, IEnumerator routine, int timeSliceInMs)
    {
        // The coroutine handle is stored on the slicer so the running routine can be referenced
        // through it.
        TimeSlicedCoroutine tsc = new TimeSlicedCoroutine(timeSliceInMs);
        tsc.coroutine = obj.StartCoroutine(tsc.InternalRoutine(routine));
    }

    public static void StartCoroutineTimeSliced(this MonoBehaviour obj, IEnumerator routine, int timeSliceInMs, bool debug)
    {
        TimeSlicedCoroutine tsc = new TimeSlicedCoroutine(timeSliceInMs, debug);
        tsc.coroutine = obj.StartCoroutine(tsc.InternalRoutine(routine));
    }

    /// <summary>
    /// Starts and returns a Coroutine with a value that is time sliced
    /// to prevent long coroutines that would hinder the perfomance of the application
    /// </summary>
    /// <typeparam name="T">Generic type of the return value</typeparam>
    /// <param name="obj">the MonoBehavior object that will start this coroutine</param>
    /// <param name="routine">The coroutine that is being launched</param>
    public static Coroutine<T> StartTimeSlicedCoroutine<T>(this MonoBehaviour obj, IEnumerator routine, int timeSliceInMs)
    {
        TimeSlicedCoroutine tsc = new TimeSlicedCoroutine(timeSliceInMs);
        return obj.StartCoroutine<T>(tsc.InternalRoutine(routine));
    }

    public static Coroutine<T> StartTimeSlicedCoroutine<T>(this MonoBehaviour obj, IEnumerator routine, int timeSliceInMs, bool debug)
    {
        TimeSlicedCoroutine tsc = new TimeSlicedCoroutine(timeSliceInMs, debug);
        return obj.StartCoroutine<T>(tsc.InternalRoutine(routine));
    }

    public static TweenScale TweenScaleUpThenDown(this MonoBehaviour obj, float duration, float amount)
    {
        // Curve goes 0 to 1 to 0, so the tween reaches the target scale halfway through and
        // returns to the start scale.
        AnimationCurve curve = new AnimationCurve();
        curve.AddKey(new Keyframe(0.0f, 0.0f, 0.0f, 0.0f));
        curve.AddKey(new Keyframe(0.5f, 1.0f, 0.0f, 0.0f));
        curve.AddKey(new Keyframe(1.0f, 0.0f, 0.0f, 0.0f));
        TweenScale ts = TweenScale.Begin(obj.gameObject, duration, amount * Vector3.one);
        ts.animationCurve = curve;
        return ts;
    }
}

/// <summary>
/// Inspired by https://pixelnest.io/2014/05/17/unity3d-coroutines-optimization/
/// Provides a slice of time for a coroutine to continue execution. Suspends execution when the time slice times out
/// NOTE: this is not a monobehavior. You should only launch the coroutine in this class using "this.InternalRoutine"
/// </summary>
public class TimeSlicedCoroutine
{
    public Coroutine coroutine;
    private int timeSlice;
    private System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
    private int slices;
    public bool debug;

    public TimeSlicedCoroutine(int timeSliceInMs)
    {
        // A non-positive slice is clamped to 0, which makes InternalRoutine yield on every step
        // like a plain coroutine.
        if (timeSliceInMs <= 0)
        {
            Debug.LogWarning("TimeSlicedCoroutine given 0 or negative time. No time slicing will occur");
            timeSliceInMs = 0;
        }
        timeSlice = timeSliceInMs;
    }

    public TimeSlicedCoroutine(int timeSliceInMs, bool debug) : this (timeSliceInMs)
    {
        this.debug = debug;
    }

    public int SlicesInLastTime
    {
        get
        {
            return slices;
        }
    }

    public IEnumerator InternalRoutine(IEnumerator coroutine)
    {
        // With no slice, every value the wrapped routine yields is passed straight to Unity.
        if (timeSlice == 0)
        {
            while (coroutine.MoveNext())
            {
                yield return coroutine.Current;
            }
        }
        else
        {
            // Note: we do not use yield return sw.Start(); because sw.Start() returns void
            sw.Start();
            while (coroutine.MoveNext())
            {
                // Steps run back to back in one frame until the stopwatch passes the slice;
                // yielded values in between are dropped.
                slices ++;
                if (sw.ElapsedMilliseconds > timeSlice)
                {
                    if (debug)
                    {
                        Debug.Log(string.Format("Continuing coroutine ran {0} times in {1}ms (time slice {2})", slices, sw.ElapsedMilliseconds, timeSlice));
                    }
                    // Reset stops and zeroes the watch, so time spent waiting for the next frame
                    // is not counted in the next slice.
                    sw.Reset();
                    slices = 0;
                    yield return coroutine.Current;

                    // Note: we do not use yield return sw.Start(); because sw.Start() returns void
                    sw.Start();
                }
            }
            sw.Stop();
            if (debug)
            {
                Debug.Log(string.Format("Exiting coroutine ran {0} times in {1}ms (time slice {2})", slices, sw.ElapsedMilliseconds, timeSlice));
            }
        }
    }
}
