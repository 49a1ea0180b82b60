/// <summary>
/// On click, looks up the warband with targetWarbandId in the battle manager and makes it the
/// selected warband, but only when the input manager is in the battle attack state; otherwise the
/// click does nothing.
/// </summary>
public class GUISelectWarband : ELNERO_MonoBehaviour
{
    public string targetWarbandId;

    private void OnClick()
    {
        GarleVel.Battle.Warband warband = null;
        if (Singleton<BattleManager>.Exists())
        {
            warband = Singleton<BattleManager>.Instance.LookupWarband(targetWarbandId);
        }
        if (warband != null && Singleton<InputManager>.Instance != null)
        {
            BattleAttackInputStateController battleAttackInputStateController = Singleton<InputManager>.Instance.CurrentStateController as BattleAttackInputStateController;
            if (battleAttackInputStateController != null)
            {
                battleAttackInputStateController.SelectNewWarband(warband);
            }
        }
    }
}
