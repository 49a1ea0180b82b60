/*
 * Holds the contents of a stored battle replay and builds them from text. Decode turns a base64
 * string into gzip-decompressed UTF-8 text and passes it to Parse, which reads "key:content"
 * lines. Version lines are compared and may log a warning; attacker and defender lines carry JSON
 * that becomes initialised Realm objects; loot and duration fill numeric fields. The entity map,
 * events and the hit, heal, charge and attack lists are kept as raw strings, and any other key
 * goes into logs.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using GameData;
using GarleVel.Realm;
using UnityEngine;

using MiniJSON;

public class ReplayData
{
    public string replayVersion = null;
    public string replayGameVersion = null; //Include the current app version of the replay
    public Realm attacker = null;
    public Realm defender = null;
    public int goldLootAvailable = 0;
    public int ironiteLootAvailable = 0;
    public float duration = 0;

    public string entityMapData = string.Empty;
    public string eventData = string.Empty;

    public string[] hitData = new string[] {};
    public string[] healData = new string[] {};
    public string[] chargeData = new string[] {};
    public string[] attackData = new string[] {};

    public Dictionary<string, string> logs = new Dictionary<string, string>();

    public ReplayData()
    {
    }

    public static ReplayData Parse(TextReader reader) {
        var replay = new ReplayData();

        // Old battles will not include the loot value so we need to set default values
        replay.goldLootAvailable = 0;
        // These defaults stand when a line is missing: no loot and a 180-second duration.
        replay.ironiteLootAvailable = 0;
        replay.duration = 180;

		// If the NetworkManager exists, use its app version for comparison.
		string currentAppVersion = "notset";
		// Without a NetworkManager version the comparison is made against "notset", so any
		// gameversion line logs the mismatch warning.
		if(NetworkManager.Exists() && NetworkManager.Instance.VersionInfo != null)
		{
			currentAppVersion = NetworkManager.Instance.VersionInfo.CurrentAppVersion;
		}

        string line = null;

        while ((line = reader.ReadLine()) != null)
        {
            // info[1] ends at the next colon, so keys whose content can hold colons re-read the
            // line with Substring.
            string[] info = line.Split(':');

            // Compressed replays may contain empty lines, e.g. at the end of the file,
            // so lines without a key and content are skipped.
            if (info.Length < 2) {
                continue;
            }

            string type = info[0];
            string content = info[1];

            if (type == "version") {
                replay.replayVersion = content;
                // Warns when the version string sorts after "2".
                if (replay.replayVersion.CompareTo("2") > 0)
                    Debug.LogWarning("Newer replay version!");
            }
            else if (type == "gameversion") {
                replay.replayGameVersion = content;
                if (replay.replayGameVersion != currentAppVersion)
                    Debug.LogWarning("Replay from " + replay.replayGameVersion + ": current game version is " + currentAppVersion);
            }
            else if (type == "attacker") {
                // Takes everything after "attacker:", because the JSON itself contains colons.
                content = line.Substring(type.Length + 1);
                IDictionary<string, object> data = Json.Deserialize(content) as Dictionary<string, object>;

                var realm = new Realm();
                realm.initialize(new RealmInstance(data, true));
                replay.attacker = realm;
            }
            else if (type == "defender") {
                content = line.Substring(type.Length + 1);
                IDictionary<string, object> data = Json.Deserialize(content) as Dictionary<string, object>;

                var realm = new Realm();
                realm.initialize(new RealmInstance(data, true));
                replay.defender = realm;
            }
            else if (type == "loot") {
                string[] loot = content.Split(',');
                int value = 0;
                // Loot is "gold,ironite". Each value is parsed on its own, and one that fails
                // leaves its amount at 0.
                if (loot.Length == 2)
                {
                    if (Int32.TryParse(loot[0], out value))
                    {
                        replay.goldLootAvailable = value;
                    }
                    if (Int32.TryParse(loot[1], out value))
                    {
                        replay.ironiteLootAvailable = value;
                    }
                }
            }
            else if (type == "duration") {
                // TryParse writes 0 on failure, so the default has to be restored.
                if (!float.TryParse(content, out replay.duration))
                {
                    Debug.Log("No duration - setting to default value!");
                    // Just in case the duration is messed up
                    replay.duration = 180;
                }
            }
            else if (type == "entity_map") {
                replay.entityMapData = content;
            }
            else if (type == "events") {
                replay.eventData = content;
            }
            else if (type == "hits") {
                replay.hitData = content.Split(';');
            }
            else if (type == "heals") {
                replay.healData = content.Split(';');
            }
            else if (type == "charges") {
                replay.chargeData = content.Split(';');
            }
            else if (type == "attacks") {
                replay.attackData = content.Split(';');
            }
            else {
                // Dictionary.Add throws if the same unrecognised key appears twice.
                replay.logs.Add(type, content);
            }
        }

        return replay;
    }

    public static ReplayData Decode(string b64compressedData) {

        using (MemoryStream dataStream = new MemoryStream(65535))
        {
            byte[] buffer = new byte[1024];
            byte[] bytedata = Convert.FromBase64String(b64compressedData);

            using (MemoryStream origStream = new MemoryStream(bytedata, false))
            {
                using (ICSharpCode.SharpZipLib.GZip.GZipInputStream gZipStream = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(origStream))
                {
                    int count = 0;
                    // Decompresses in 1024-byte chunks until Read returns 0.
                    while ((count = gZipStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        dataStream.Write(buffer, 0, count);
                    }
                }
            }

            // Rewinds the buffer filled above; otherwise the reader would start at its end and
            // Parse would see no lines.
            dataStream.Position = 0;
            using (StreamReader reader = new StreamReader(dataStream, Encoding.UTF8))
            {
                return ReplayData.Parse(reader);
            }
        }
    }
}
