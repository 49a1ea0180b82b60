/*
 * A LevelDataLoader whose three realm-loading overrides ignore their directory argument and do
 * nothing; it only adds the public myRealms array.
 */
using UnityEngine;
using GameData;

public class InEditorLevelDataLoader : LevelDataLoader {

    //loaded in the editor
    public RealmInstance[] myRealms;

    public InEditorLevelDataLoader() : base()
    {

    }

    public override void LoadAllMyRealmData(string directory)
    {
        
    }

    public override void LoadOtherRealmData(string directory)
    {
        
    }

    public override void LoadQuestmapRealmData(string directory)
    {
        
    }
}
