/// <summary>
/// On click, asks the scene manager, if present, to move to TargetScene.
/// </summary>
public class GUISceneChangeButton : ELNERO_MonoBehaviour
{
    public GameScene TargetScene;

    private void OnClick()
    {
        if (SceneManager.Instance != null)
        {
            SceneManager.Instance.TransitionToScene(this.TargetScene);
        }
    }
}
