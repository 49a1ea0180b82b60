/*
 * Holds a login session read from a reply dictionary. expires, token and playerId come through
 * DataAccessHelper, but identity is read by indexer, so that key must be present.
 */
using System;
using System.Collections.Generic;
using GarleVel.Player;
using GarleVel.Utils;

public class Session {
    public long expires;
    public String token;
    public String playerId;
    public PlayerIdentity identity;
    
    public Session() { }
    public Session(Dictionary<string, object> data) {
        this.expires = DataAccessHelper.GetLong("expires", data);
        this.token = DataAccessHelper.GetString("token", data);
        this.playerId = DataAccessHelper.GetString("playerId", data);
        this.identity = new PlayerIdentity(data["identity"] as Dictionary<string, object>);
    }
}
