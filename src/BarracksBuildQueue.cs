/*
 * After UIGrid's own Reposition lays the children out, shifts every counted child along x by the
 * same amount. This places the row at the left, centre or right of the nearest parent UIWidget's
 * width, which Start finds. The row width is the child count times cellWidth, so it assumes a
 * single row.
 */
using UnityEngine;

/// <summary>
/// Similar to UITable and UIGrid with reposition function
/// Aligns the active children horizontally inside the parent widget
/// </summary>
public class BarracksBuildQueue : UIGrid
{
	public enum Alignment
	{
		Left,
		Center,
		Right
	}

	public Alignment alignment;

    [SerializeField] private UIWidget container;	
    protected override void Start()
    {
        base.Start();

        // Replaces any value set in the Inspector with the widget found among the parents. If none
        // is found, Reposition does no alignment.
        container = GameObjectExtensions.GetComponentInParents<UIWidget>(gameObject);
    }

    public override void Reposition()
    {
        base.Reposition();

        // With animateSmoothly set, the base layout still runs, but this method logs a warning and
        // returns without aligning.
        if (animateSmoothly)
        {
            Debug.LogWarning("Can't align with animateSmoothly");
            return;
        }

        if (container != null)
        {
            var active = new System.Collections.Generic.List<Transform>();

            for (var i = 0; i < transform.childCount; ++i)
            {
                var child = transform.GetChild(i);

                if (child)
                {
                    // When hideInactive is false, inactive children are counted too, which widens
                    // gridWidth.
                    if (!hideInactive || NGUITools.GetActive(child.gameObject))
                    {
                        active.Add(child);
                    }
                }
            }

            int width = container.width;
            float gridWidth = active.Count * cellWidth;

            // Example: container width 400, cellWidth 100, two children, so start is -200. Left
            // shifts each child by -150, Center by -50, and Right by +50.
            float start = -width * 0.5f;
            float offset = cellWidth * 0.5f;

            switch (alignment)
            {
                case Alignment.Left:
                    break;
                case Alignment.Center:
                    offset = (width - gridWidth) * 0.5f + cellWidth * 0.5f;
                    break;
                case Alignment.Right:
                    offset = width - gridWidth + cellWidth * 0.5f;
                    break;
                default:
                    // An undefined Alignment value throws instead of leaving the row in place.
                    throw new System.ArgumentOutOfRangeException();
            }

            for (int i = 0, imax = active.Count; i < imax; ++i)
            {
                var t = active[i];
	            // The shift is added to the x that the base layout just assigned, so it relies on
	            // base.Reposition having run first in this call.
	            float x = t.localPosition.x + (start + offset);

                var pos = t.localPosition;
	            pos.x = x;
                t.localPosition = pos;
            }
        }
    }
}
