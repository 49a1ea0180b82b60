/*
 * Builds the POST to the account remap endpoint that moves a player from one account to another,
 * in one of two forms: with a link token, or with the ids of the current and new accounts.
 * GetServerRequestArgs picks the form, and SetResponse wraps the server's reply in
 * AccountSwitchEventArgs, which the response property hands back.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using GarleVel;
using GarleVel.Player;

// Manager Events
public class AccountSwitchEventArgs : ServerEventArgs {
    public AccountSwitchEventArgs() { }
    
    public AccountSwitchEventArgs(int statusCode, Dictionary<string, object> data) : base(statusCode, data) { }
}

// Manager Request
public class AccountSwitchRequest : ServerRequest {
    private const String ENDPOINT = "/player/account/remap";
    
    public PlayerAccount currentAccount; // Can be null if linkToken is set
    public PlayerAccount newAccount; // Can be null if linkToken is set
    
    public AccountSwitchEventArgs myResponse = null;
    public string linkToken = String.Empty;
    
    public AccountSwitchRequest(PlayerAccount existing, PlayerAccount newAccount) {
        this.currentAccount = existing;
        this.newAccount = newAccount;
    }

    public AccountSwitchRequest(String linkToken) {
        this.linkToken = linkToken;
    }

    public AccountSwitchEventArgs response { get { return internalResponse as AccountSwitchEventArgs; }}
	
	public override GameRequests RequestType() {
        return GameRequests.ACCOUNT_SWITCH;
	}
	
    public override ServerRequestArgs GetServerRequestArgs() {
        // Keys are added to the inherited payload dictionary rather than to a fresh one.
        serverRequestArgs.endpoint = ENDPOINT;
        serverRequestArgs.httpMethod = HTTPMethods.Post;
        // A non-empty linkToken wins. Only otherwise are both account objects dereferenced, so
        // they must be non-null when no token is given.
        if (!string.IsNullOrEmpty(linkToken)) {
            serverRequestArgs.payload["linkToken"] = linkToken;
        } else {
            serverRequestArgs.payload["moveFromAccountId"] = currentAccount.id;
            serverRequestArgs.payload["moveToAccountId"] = newAccount.id;
        }
        return serverRequestArgs;
    }

    public override void SetResponse(int statusCode, Dictionary<string, object> jsonData) {
        this.internalResponse = new AccountSwitchEventArgs(statusCode, jsonData);
    }

    public override void Dispose() {
        base.Dispose();
    }
}
