/// <summary>
/// A passive message shown as a card in the GUI (the inbox cards derive from it).
/// </summary>
public class GUIPassiveMessage : PassiveMessageBase
{
}
