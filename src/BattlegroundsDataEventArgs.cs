/*
 * Unpacks the battlegrounds state the server returns into raw lists and dictionaries. The map, the
 * faction, combat and voting lists, resource expiry and tile metadata come from a nested
 * battlegrounds block. Event, previous event, rules and player data come from the top level. None
 * of these values are interpreted here.
 */
using System.Collections;
using System.Collections.Generic;

using MiniJSON;
using GarleVel;
using GarleVel.Utils;
using GameData;

public class BattlegroundsDataEventArgs : ServerEventArgs {
    
    public string bgMap;
    public IList<object> factionData, combatData, votingData;
    public Dictionary<string, object> resourceExpiry, rulesData, playerInstanceData, tileMetaData, activeEventData, prevEventData;

    public BattlegroundsDataEventArgs(){}

	public BattlegroundsDataEventArgs( int statusCode, Dictionary<string, object> data ): base( statusCode, data ) {

        // success comes from the base constructor, so a failed reply leaves every field here null.
        if (!success) // no need to parse data further if the request failed
        {
            return;    
        }

        if (data.ContainsKey("battlegrounds")) {
            var bgData = DataAccessHelper.GetObject<Dictionary<string, object>>("battlegrounds", data);
            if (bgData != null) {
                // map defaults to null, not an empty string, when absent.
                bgMap = DataAccessHelper.GetString("map", bgData, null);

                Dictionary<string,object> resExData;

                // resourceExpiry and tileMetaData are set only when they are present as
                // dictionaries; otherwise they stay null.
                if (DataAccessHelper.TryGetObject<Dictionary<string,object>>("resourceExpiry", bgData, out resExData))
                {
                    resourceExpiry = resExData;
                }

                factionData = DataAccessHelper.GetList("factions", bgData);
                combatData = DataAccessHelper.GetList("combatInstances", bgData);
                votingData = DataAccessHelper.GetList("votingInstances", bgData);

                Dictionary<string,object> tileMetaKeys = null;
                if (DataAccessHelper.TryGetObject<Dictionary<string,object>>("tileMetaData", bgData, out tileMetaKeys))
                {
                    tileMetaData = tileMetaKeys;
                }
            }
        }

        // These top-level keys are read even when the battlegrounds block is missing.
        activeEventData = DataAccessHelper.GetObject<Dictionary<string, object>>("event", data);
        prevEventData = DataAccessHelper.GetObject<Dictionary<string, object>>("prevEvent", data);
        rulesData = DataAccessHelper.GetObject<Dictionary<string, object>>("rules", data);
        playerInstanceData = DataAccessHelper.GetObject<Dictionary<string, object>>("playerData", data);
	}
}
