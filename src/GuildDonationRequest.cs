/*
 * Donates an amount of one currency to a guild bank with a POST, then reads the "currency" and
 * "balance" fields back from the reply.
 */
using System.Collections.Generic;
using GameData;
using GarleVel.Utils;

public class GuildDonationEventArgs : ServerEventArgs {
	public ResourceCurrency currency;
	public long balance;

	public GuildDonationEventArgs(int statusCode, Dictionary<string, object> jsonData) : base(statusCode, jsonData) {
		currency = DataAccessHelper.GetEnum<ResourceCurrency>("currency", jsonData);
		// balance is 0 when the reply has no "balance" key.
		balance = DataAccessHelper.GetLong("balance", jsonData, 0L);
	}
}

public class GuildDonationRequest : ServerRequest {
	private const string ENDPOINT = "/guild/bank/donate";

	string guildId;
	long amount;
	ResourceCurrency currency;
	
	public GuildDonationRequest(string guildId, ResourceCurrency cur, int amount) {
		this.guildId = guildId;
		// The amount is widened from int to long, so 500 becomes 500L and the payload always
		// carries a long.
		this.amount = (long)amount;
		currency = cur;
	}
	
	public GuildDonationEventArgs response {
		get {
			return internalResponse as GuildDonationEventArgs;
		}
	}
	
	public override GameRequests RequestType() {
		return GameRequests.GUILD_DONATE;
	}

	public override ServerRequestArgs GetServerRequestArgs() {
		serverRequestArgs.endpoint = ENDPOINT;
		serverRequestArgs.httpMethod = BestHTTP.HTTPMethods.Post;
		serverRequestArgs.payload["guildId"] = guildId;
		serverRequestArgs.payload["amount"] = amount;
		// The enum value goes into the payload as is; its serialized form is left to the request
		// layer.
		serverRequestArgs.payload["currency"] = currency;
		return serverRequestArgs;
	}
	
	public override void SetResponse(int statusCode, Dictionary<string, object> jsonData) {
		internalResponse = new GuildDonationEventArgs(statusCode, jsonData);
	}
}
