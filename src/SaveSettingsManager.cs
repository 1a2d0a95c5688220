/*
 * Keeps the player's settings as a serializable object stored as a string in PlayerPrefs under its
 * own key. The first instance to wake becomes Instance and loads the settings. When none are
 * stored, it starts from the defaults and has Main's settings instance load them, switch
 * resolution and save them.
 */
using System;
using UnityEngine;
[Serializable]
public class SaveSettingsState
{
    public int Width;
    public int Height;
    public bool FullScreen=true;
    public bool FpsCap;
    public bool Vibration=true;
    /// <summary>
    /// Volumes default to 10, and full screen and vibration default to on.
    /// </summary>
    public int Music=10;
    public int Sound=10;
    public int Language;

}
public class SaveSettingsManager : MonoBehaviour
{

    public SaveSettingsState State;

    public static SaveSettingsManager Instance { get; set; }
    private void Awake()
    {
        if (Instance == null)
        {
            Init();
        }
    }

    private void Init()
    {
        SaveName = "settings";
        SaveName = "BzzztSettings";
        Instance = this;
        // MainScript must be set before Load, because a first run calls into Main's settings
        // instance.
        MainScript = GetComponent<Main>();
        Load();

    }

    string SaveName;

    public void Save()
    {
        
        Debug.Log("Saving Settings");
        // The whole settings object is written each time.
        PlayerPrefs.SetString(SaveName, Helper.Serialize<SaveSettingsState>(State));
    }
    Main MainScript;

    public void Load()
    {
      SaveSettingsState  cloudState = null;
        if (cloudState != null)
        {
             State = cloudState;
            Helper.Log("Cloud Save Settings Found: "+Helper.Serialize<SaveSettingsState>(State));

        }
        else
        {
            if (PlayerPrefs.HasKey(SaveName))
            {
                Debug.Log("Registry Settings Found - Loading");
                    State =Helper.Deserialize<SaveSettingsState>(PlayerPrefs.GetString(SaveName));
            }
            else
            {
                Helper.Log("Registry Settings Not Found - Creating New One");
                State = new SaveSettingsState();
                // State is already assigned before these calls, so the settings instance can work
                // with the new defaults.
                MainScript.SettingsInstance.LoadSettings();
                MainScript.SettingsInstance.SwitchResolution(true);
                MainScript.SettingsInstance.SaveSettings();
            }
        }
    }
    public void ResetSave()
    {
        PlayerPrefs.DeleteKey(SaveName);
    }
}
