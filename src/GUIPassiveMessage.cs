/// <summary>
/// A passive message shown as a card in the GUI (the inbox cards derive from it): the message's text in its label.
/// </summary>
public class GUIPassiveMessage : PassiveMessageBase
{
	public ELNERO_UILabel messageLabel;

	public override GameData.SystemInboxMessage message
	{
		get { return base.message; }
		set
		{
			base.message = value;
			messageLabel.text = value.GetMessage();
		}
	}
}
