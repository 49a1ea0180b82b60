using UnityEngine;

/// <summary>
/// Shows the first NumVisible sprites in the stars array and hides the rest.
/// </summary>
public class HUDStars : ELNERO_MonoBehaviour
{
    public UISprite[] stars;

    public int defaultVisible;

	private int numVisible;

	public int NumVisible
	{
		get
		{
			return numVisible;
		}
		set
		{
			// The stored value is the clamped count, for example 7 with 3 stars stores 3. With no
			// array it stores 0.
			numVisible = SetVisible(value);
		}
	}

	private int SetVisible(int num)
	{
		if(stars == null)
		{
			return 0;
		}

		// Force the number to be [0, stars.Length]
		num = Mathf.Clamp(num, 0, stars.Length);

		// Loop through all positive stars, enabling those in range [0, num) and disabling the rest
		for(int i = 0, count = stars.Length; i < count; i++)
		{
			UISprite s = stars[i];
			bool shouldBeVisible = i < num;
			
			s.enabled = shouldBeVisible;
		}
		
		return num;
	}
}
