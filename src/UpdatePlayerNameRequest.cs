/// <summary>
/// Stores the given name under "firstName" in the inherited paramData.
/// </summary>
public class UpdatePlayerNameRequest : UpdatePlayerDemoDataRequest
{
	public UpdatePlayerNameRequest(string name)
	{
		paramData ["firstName"] = name;
	    
	}
}
