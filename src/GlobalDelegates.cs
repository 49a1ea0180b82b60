/// <summary>
/// Parameterless callbacks for UI events, plus one carrying a Facebook login status.
/// </summary>
public delegate void FacebookConnectStatusCallback(FacebookManager.LoginStatus status);
public delegate void FacebookDisconnectStatusCallback();
public delegate void SkipButtonClick();
public delegate void DialogDismissed();
public delegate void AckButtonClicked();
