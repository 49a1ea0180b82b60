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
        bool realmsCreated = false;
        foreach (FileInfo realmFile in realmXMLFiles)
        {
            jsonFile = FileHelper.LoadJSONData(realmFile.FullName);
            if(jsonFile.ContainsKey("REALMS_DATA"))
            {
                // A new dictionary is created for the first file that has REALMS_DATA, and the
                // realms of every later such file are added to it. If no file has it,
                // myRealmInfos keeps its earlier value.
                if (!realmsCreated)
                {
                    myRealmInfos = new Dictionary<string, RealmInstance>();
                    realmsCreated = true;
                }
                foreach(IDictionary<string, object> realmJSON in (jsonFile["REALMS_DATA"] as List<object>))
                {
                    RealmInstance realmInstance = new RealmInstance(realmJSON, true);
                    // Add throws ArgumentException when a realm id is repeated, within one file or across files.
                    myRealmInfos.Add(realmInstance.id, realmInstance);
                }
            }
        }
	}

	/// <summary>
	/// Reads the files like LoadAllMyRealmData, but fills otherRealmInfos, and only the realms of
	/// the last file that has REALMS_DATA remain.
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
	/// Reads the files like LoadAllMyRealmData, but fills questmapRealmInfos, and only the realms of
	/// the last file that has REALMS_DATA remain.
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
