/*
 * Turns a server purchase receipt into a fulfillment tracker. The constructor reads the receipt
 * id, realm, timestamp and an optional package template under "vg". GetShopItems lazily wraps each
 * package entry in a fulfillment item bound to this receipt, and HasMoreStuff and
 * PerformAutomaticFulfillments both walk that cached list. Progress is logged through
 * RecordFulfillment into a private list. GetFulfillmentRecords flattens that list into one
 * dictionary per record, and ClearFulfillmentRecords empties it.
 */
using System;
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{

    public class VirtualGoodFulfillment
    {
        private const string REALM = "r";
        private const string TIME = "ts"; // when the purchase was made
        private const string VG = "vg";
        private const string ITEM = "item";

        public readonly string id; // receiptID
        public readonly string realmId; // realm id the purchase was made in
        public readonly DateTime timestamp; // generated on server when the receipt id is created -- which happens immediately before fulfillment.  SHOULD be accurate
        public readonly VirtualGoodTemplate source;
        private List<VirtualGoodTemplate.VirtualGoodFulfillmentItem> _shopItems;
        private List<FulfillmentRecord> _fulfillments = new List<FulfillmentRecord>();

        public VirtualGoodFulfillment(System.Collections.Generic.IDictionary<string, object> data)
        {
            this.id = DataAccessHelper.GetString("id", data, null);
            this.realmId = DataAccessHelper.GetString(REALM, data, null);
            // When "ts" is missing, the default is the current server time converted to
            // milliseconds, so the parsed timestamp ends up close to "now".
            this.timestamp = ServerTime.ParseServerTime(DataAccessHelper.GetLong(TIME, data, ServerTime.LocalTimeToServerMs(ServerTime.ServerNow)));

            object t;
            // If "vg" is absent or is not a dictionary, source stays null and GetShopItems yields
            // an empty list.
            if (data.TryGetValue(VG, out t))
            {
                var dict = t as System.Collections.Generic.IDictionary<string, object>;
                if (dict != null)
                {
                    this.source = new VirtualGoodTemplate(dict);
                }
            }
        }

        /// <summary>
        /// Built once and cached. With an empty id or no package it returns an empty list, so
        /// callers here can index the result directly.
        /// </summary>
        public IList<VirtualGoodTemplate.VirtualGoodFulfillmentItem> GetShopItems()
        {
            if (this._shopItems == null)
            {
                this._shopItems = new List<VirtualGoodTemplate.VirtualGoodFulfillmentItem>();
                // The id and source checks sit in the loop condition, so an empty id produces no
                // items even when a package is present.
                for (int i = 0; !String.IsNullOrEmpty(this.id) && this.source != null && i < this.source.packageContents.Count; i++)
                {
                    var item = this.source.packageContents[i];
                    this._shopItems.Add(new VirtualGoodTemplate.VirtualGoodFulfillmentItem(this, item));
                }
            }

            return this._shopItems;
        }


        /// <summary>
        /// Stops at the first item that still has pending items, and returns false for an empty
        /// list.
        /// </summary>
        public bool HasMoreStuff()
        {
            bool gimme = false;
            var shx = this.GetShopItems();
            for (int i = 0; i < shx.Count; i++)
            {
                var e = shx[i];
                if (e.HasPendingItems())
                {
                    gimme = true;
                    break;
                }
            }
            return gimme;
        }

        #region serialization

        class FulfillmentRecord
        {
            public string subid;
            public string key;
            public object val;
        }

        /// <summary>
        /// Records are only appended, so repeated calls with the same subid and key are all kept.
        /// The value is stored boxed as object.
        /// </summary>
        public void RecordFulfillment<T>(string subid, string key, T val)
        {
            FulfillmentRecord r = new FulfillmentRecord();
            r.subid = subid;
            r.key = key;
            r.val = val;
            _fulfillments.Add(r);
        }

        /// <summary>
        /// Each record becomes its own three-entry dictionary. For example, the record ("a",
        /// "count", 3) yields {"id": id, "item": "a", "count": 3}. A record whose key is "id" or
        /// "item" makes the collection initializer's Add throw on the duplicate key.
        /// </summary>
        public List<object> GetFulfillmentRecords()
        {
            List<object> ret = new List<object>();
            for (int i = 0; i < _fulfillments.Count; ++i)
            {
                FulfillmentRecord r = _fulfillments[i];
                ret.Add(new Dictionary<string, object>()
                {
                    {"id", this.id},
                    {ITEM, r.subid},
                    {r.key, r.val}
                });
            }
            return ret;
        }
        public void ClearFulfillmentRecords()
        {
            _fulfillments.Clear();
        }
        #endregion

        /// <summary>
        /// Upgrades every building entry. It counts the leading run of finished entries, then
        /// starts purchase coroutines for the remaining non-building entries. Last, it re-verifies
        /// the active realm's base technologies.
        /// </summary>
        public void PerformAutomaticFulfillments()
        {
            int firstIndex = 0;
            var shx = this.GetShopItems();
            for (int i = 0; i < shx.Count; i++)
            {
                var e = shx[i];
                if (e.target.type == VirtualGoodType.BUILDING)
                    e.AutomaticUpgrade();
                // firstIndex advances only while every earlier entry was finished. For [done,
                // done, pending, done] it stops at 2. The check runs after AutomaticUpgrade, so it
                // sees the state left by that call.
                if (firstIndex == i && !e.HasPendingItems())
                    ++firstIndex; // purchase complete
            }

            // When the first unfinished entry is a building, no purchase is started at all during
            // this call.
            if (firstIndex < shx.Count && shx[firstIndex].target.type != VirtualGoodType.BUILDING)
                for ( ; firstIndex < shx.Count; firstIndex++)
                {
                    var nextInLine = shx[firstIndex];
                    // Building entries in the tail are skipped because the first loop already
                    // handled them through AutomaticUpgrade.
                    if (nextInLine.target.type != VirtualGoodType.BUILDING)
                        Singleton<BaseBuildingManager>.Instance.StartCoroutine(nextInLine.InitiatePurchase());
                }

            // Verify techs
            PlayerDataManager.Instance.GetActiveRealm().TechnologyManager.VerifyBaseTechnologies( false);
        }
    }
}
