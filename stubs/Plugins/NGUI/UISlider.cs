// NGUI stand-in: UISlider, a progress bar the player can set.
using UnityEngine;

public class UISlider : UIProgressBar
{
}
