/*
 * Switches between the help and inner realm panels, disabling the button of the active tab, and
 * can open the inner realm web page in the browser. Awake starts on the help tab.
 */
using UnityEngine;

public class HelpDialog : HUDPrefabItem
{
    public ELNERO_UIButton helpTabButton;
    public ELNERO_UIButton innerRealmTabButton;

    public GameObject helpPanel;
    public GameObject innerRealmPanel;

    protected override void Awake()
    {
        base.Awake();

        ShowHelp();
    }

    public void ShowHelp()
    {
        helpTabButton.isEnabled = false;
        innerRealmTabButton.isEnabled = true;

        helpPanel.SetActive(true);
        innerRealmPanel.SetActive(false);
    }

    public void ShowInnerRealm()
    {
        helpTabButton.isEnabled = true;
        innerRealmTabButton.isEnabled = false;

        helpPanel.SetActive(false);
        innerRealmPanel.SetActive(true);
    }

    public void OpenInnerRealmWebPage()
    {
        Application.OpenURL(@"http://game.example/inner-realm/");
    }
}
