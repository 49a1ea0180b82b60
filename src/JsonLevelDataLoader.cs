using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GameData;
using GarleVel.Utils;

public class JsonLevelDataLoader : LevelDataLoader
{
    public JsonLevelDataLoader()
        : base()
    {
    }

	/// <summary>
	/// Reads every *.json file in the directory. GetFiles throws if the directory does not exist,
	/// and the order of the files is not guaranteed.
	/// </summary>
	public override void LoadAllMyRealmData(string directory)
	{
        DirectoryInfo dirInfo = new DirectoryInfo(directory);
        FileInfo[] realmXMLFiles = dirInfo.GetFiles("*.json");
        IDictionary<string, object> jsonFile;
        foreach (FileInfo realmFile in realmXMLFiles)
        {
            jsonFile = FileHelper.LoadJSONData(realmFile.FullName);
            if(jsonFile.ContainsKey("REALMS_DATA"))
            {
                // A new dictionary is created for each file that has REALMS_DATA, so after the
                // loop only the realms of the last such file remain. If no file has it,
                // myRealmInfos keeps its earlier value.
                myRealmInfos = new Dictionary<string, RealmInstance>();
                foreach(IDictionary<string, object> realmJSON in (jsonFile["REALMS_DATA"] as List<object>))
                {
                    RealmInstance realmInstance = new RealmInstance(realmJSON, true);
                    // Add throws ArgumentException when a realm id is repeated within one file.
                    myRealmInfos.Add(realmInstance.id, realmInstance);
                }
            }
        }
	}

	/// <summary>
	/// Same steps as LoadAllMyRealmData, but fills otherRealmInfos, with the same last-file-wins
	/// rule.
	/// </summary>
	public override void LoadOtherRealmData(string directory)
	{
        DirectoryInfo dirInfo = new DirectoryInfo(directory);
        FileInfo[] realmXMLFiles = dirInfo.GetFiles("*.json");
		IDictionary<string, object> jsonFile;
        foreach (FileInfo realmFile in realmXMLFiles)
        {
			jsonFile = FileHelper.LoadJSONData(realmFile.FullName);
            if(jsonFile.ContainsKey("REALMS_DATA"))
            {
                otherRealmInfos = new Dictionary<string, RealmInstance>();
                foreach(IDictionary<string, object> realmJSON in (jsonFile["REALMS_DATA"] as List<object>))
                {
                    RealmInstance realmInstance = new RealmInstance(realmJSON, true);
                    otherRealmInfos.Add(realmInstance.id, realmInstance);
                }
            }
        }
	}

	/// <summary>
	/// Same steps as LoadAllMyRealmData, but fills questmapRealmInfos, with the same last-file-wins
	/// rule.
	/// </summary>
	public override void LoadQuestmapRealmData(string directory)
	{
        DirectoryInfo dirInfo = new DirectoryInfo(directory);
        FileInfo[] realmXMLFiles = dirInfo.GetFiles("*.json");
 		IDictionary<string, object> jsonFile;
        foreach (FileInfo realmFile in realmXMLFiles)
        {
			jsonFile = FileHelper.LoadJSONData(realmFile.FullName);
            if(jsonFile.ContainsKey("REALMS_DATA"))
            {
                questmapRealmInfos = new Dictionary<string, RealmInstance>();
                foreach(IDictionary<string, object> realmJSON in (jsonFile["REALMS_DATA"] as List<object>))
                {
                    RealmInstance realmInstance = new RealmInstance(realmJSON, true);
                    questmapRealmInfos.Add(realmInstance.id, realmInstance);
                }
            }
        }
	}
}
