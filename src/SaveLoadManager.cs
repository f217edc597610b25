/*
 * Stores AppData as Newtonsoft.Json text in PlayerPrefs under the single saveString key and
 * deserializes it back on Load.
 */
using datas;
using Newtonsoft.Json;
using UnityEngine;

public class SaveLoadManager
{
    
    /// <summary>
    /// Changing this key makes Load read a new slot, so data saved under the old key is no longer
    /// found.
    /// </summary>
    static string saveString = "AppData-0.97";

    public static void Initialize()
    {

    }

    public static void Save(AppData appData, bool saveToServer = false)
    {
        string appDataJSON = JsonConvert.SerializeObject(appData);
        PlayerPrefs.SetString(saveString, appDataJSON);
    }

    public static AppData Load()
    {
        string loadString = string.Empty;
        if (PlayerPrefs.HasKey(saveString))
        {
            loadString = PlayerPrefs.GetString(saveString);
            Debug.Log(loadString);
        }
        else
        {
            Debug.Log("no app data");
        }
        return JsonConvert.DeserializeObject<AppData>(loadString);
    }
}
