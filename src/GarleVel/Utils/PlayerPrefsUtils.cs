/*
 * Wipes stored player data by deleting the identity file, if present, and then all PlayerPrefs.
 */
using System.IO;
using UnityEngine;

namespace GarleVel.Utils {
    public static class PlayerPrefsUtils {
        public static void ClearAllPlayerData()
        {
            Debug.Log ("Clearing all player data");

            if (File.Exists (DataPaths.PLAYER_IDENTITY_FILE_PATH)) {
                File.Delete (DataPaths.PLAYER_IDENTITY_FILE_PATH);
            }

            PlayerPrefs.DeleteAll ();
            // Save writes the deletion to disk at once instead of waiting for application exit.
            PlayerPrefs.Save ();
        }
    }
}
