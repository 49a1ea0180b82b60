/*
 * A message created on the client rather than read from server data. It gets a fresh id, no end
 * time and no requirements, and is visible regardless of time, level or text. It adds an icon name
 * to what the base class encodes.
 */
using System.Collections.Generic;
using System;
using GarleVel.Realm;
using GarleVel.Player;
using GarleVel.Utils;


namespace GameData
{
    public class LocalBGMessage : SystemBGMessage
    {
        public const string ICON = "icon";
        public string iconName;

        public LocalBGMessage() : base()
        {
            // "N" formats the GUID as 32 hex digits without hyphens.
            this.id = Guid.NewGuid().ToString("N");
            this.requiredCountries = new List<string>();
            this.requiredFactions = new List<Faction>();
            this.type = MessageType.MSG;
            this.startTime = ServerTime.ServerNow;
            this.endTime = DateTime.MaxValue;
        }

        public LocalBGMessage(IDictionary<string, object> data) : base(data)
        {
            this.iconName = DataAccessHelper.GetString(ICON, data, string.Empty);
        }

        public override bool IsVisibleToUser(DateTime currentTimeUTC, PlayerAccount account, Realm playerRealm)
        {
            return true;
        }

        public override IDictionary<string, object> Encode()
        {
            IDictionary<string, object> data = base.Encode();
            // A null icon name is written as an empty string, matching the default the dictionary
            // constructor reads.
            data [ICON] = this.iconName ?? string.Empty;
            return data;
        }
    }
}
