/// <summary>
/// Stores the given language under "lang" in the inherited paramData.
/// </summary>
public class UpdatePlayerLanguageRequest : UpdatePlayerDemoDataRequest
{
	public UpdatePlayerLanguageRequest(string lang)
	{
		paramData ["lang"] = lang;
	}
}
