/// <summary>
/// Holds a public parameterless OnClick callback for other code to assign.
/// </summary>
public class BasemapHotspot : ELNERO_MonoBehaviour
{
    public delegate void Clicked();

    public Clicked OnClick;
}
