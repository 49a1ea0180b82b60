// NGUI stand-in: UIWidgetContainer, the base of NGUI's interactive and layout components.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
