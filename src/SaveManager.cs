/*
 * Holds the game's save data and stores it as one serialized string in PlayerPrefs under a fixed
 * key. The first instance to wake becomes the static Instance and loads the save. When no save
 * exists, it creates three fresh slots and writes them. Custom flags and level results are read
 * and written in the slot chosen by ActualSaveSlot, and every flag change saves the whole state at
 * once.
 */
using System.Collections.Generic;
using UnityEngine;

public class SaveManager : MonoBehaviour
{

    public SaveState State;

    public static SaveManager Instance { get; set; }
    Main MainScript;
    private void Awake()
    {
        // Only the first instance initializes; later instances leave Instance and the save alone.
        if (Instance == null)
        {
            Init();
        }
    }

    private void Init()
    {

        MainScript = GetComponent<Main>();
        SaveName = "BzzztSave";
        Instance = this;
        Load();

    }
    public int ActualSaveSlot = 0;
    string SaveName;
    int FindFlag(string name)
    {
        // A linear search that keeps the last match and returns -1 when the name is absent.
        int ID = -1;
        for (int i = 0; i < State.Slots[ActualSaveSlot].CustomFlags.Count; i++)
        {
            if (State.Slots[ActualSaveSlot].CustomFlags[i].Name == name)
            {
                ID = i;
            }
        }
        return (ID);
    }
    public void SetCustomFlag( string name, bool state,int value)
    {
        // A whole new struct replaces the stored one, because a struct element of a List can't be
        // changed in place.
        SaveState.CustomFlag flag = new SaveState.CustomFlag();
        flag.Name = name;
        flag.State = state;
        flag.Value = value;
        int ID=FindFlag(name);
        if (ID < 0)
        {
            State.Slots[ActualSaveSlot].CustomFlags.Add(flag);
        }
        else
        {
            State.Slots[ActualSaveSlot].CustomFlags[ID]=flag;

        }
        // Saving as an existing game also marks the current slot as saved.
        Save(true);
    }
    /// <summary>
    /// Changes only the bool and keeps the stored number; a new flag gets -1 as its value.
    /// </summary>
    public void SetCustomFlag(string name, bool state)
    {
        int ID = FindFlag(name);
        if (ID >= 0)
        {
            SetCustomFlag(name, state, State.Slots[ActualSaveSlot].CustomFlags[ID].Value);
        }
        else
        {
            SetCustomFlag(name, state, -1);
        }
    }
    /// <summary>
    /// Changes only the number and keeps the stored bool; a new flag starts as false.
    /// </summary>
    public void SetCustomFlag(string name, int value)
    {
        int ID = FindFlag(name);
        if (ID >= 0)
        {
            SetCustomFlag(name, State.Slots[ActualSaveSlot].CustomFlags[ID].State, value);
        }
        else
        {
            SetCustomFlag(name, false, value);
        }
    }
    public bool GetCustomFlagBool(string name)
    {
        // With no state loaded, it returns false, the same as for a missing flag.
        if (State == null)
        {
            return false;
        }

        bool Result = false;
        int ID = FindFlag(name);
        if (ID >= 0)
        {
            Result = State.Slots[ActualSaveSlot].CustomFlags[ID].State;
        }
        return(Result);
    }
    public int GetCustomFlagInt(string name)
    {
        // With no state loaded, or for a missing flag, the result is -1.
        if (State == null)
        {
            return -1;
        }

        int Result = -1;
        int ID = FindFlag(name);
        if (ID >= 0)
        {
            Result = State.Slots[ActualSaveSlot].CustomFlags[ID].Value;
        }
        return (Result);
    }
    public void Save(bool existingGame)
    {
        
        Debug.Log("Saving Current Game");
        if (existingGame)
        {
            State.Slots[ActualSaveSlot].IsSaved = true;
        }
        PlayerPrefs.SetString(SaveName, Helper.Serialize<SaveState>(State));
      

    }
    /// <summary>
    /// Returns true when no recorded level has a higher ID in Main than levelName, which includes
    /// the case of no recorded levels.
    /// </summary>
    public bool isHighest(string levelName)
    {
        bool KeepsHighest = true;
        for (int i = 0; i < State.Slots[ActualSaveSlot].LevelStates.Count; i++)
        {
            if (MainScript.GetLevelID(levelName) < MainScript.GetLevelID(State.Slots[ActualSaveSlot].LevelStates[i].LevelName))
            {

                KeepsHighest = false;
            }
        }

        return (KeepsHighest);
    }
    /// <summary>
    /// Index of the last LevelStates entry with this name, or -1 if none exists.
    /// </summary>
    public int FinishedLevelSaveId(string levelName)
    {
        int id = -1;
        for (int i = 0; i < State.Slots[ActualSaveSlot].LevelStates.Count; i++)
        {
            if (State.Slots[ActualSaveSlot].LevelStates[i].LevelName == levelName)
            {
                id = i;
            }
        }
        return (id);

    }
    public void Load()
    {
        SaveState cloudState = null ;
        if (cloudState != null)
        {
            State = cloudState;
            Helper.Log("Cloud Save Found and Loaded: "+Helper.Serialize<SaveState>(State));

        }
        else
        {
            // An existing string is deserialized as is; slots are not checked or filled in.
            if (PlayerPrefs.HasKey(SaveName))
            {
               
                State =Helper.Deserialize<SaveState>(PlayerPrefs.GetString(SaveName));
                Helper.Log("Registry Save Found and Saved");
            }
            else
            {
                State = new SaveState();
                // Three slots are created. SetInitialValues fills each one, and Save(false) then
                // writes them without marking any slot as saved.
                State.Slots = new SaveState.Slot[3];

                for (int i=0;i< State.Slots.Length;i++)
                {
                    SetInitialValues(i);
                }
                Save(false);
                Helper.Log("Created New Save");
            }
        }
    }
    //Creates what is needed for a new save slot
    public void SetInitialValues(int slot)
    {
        // Main's level list is refreshed first, so that its first name can serve as the slot's
        // highest level.
        MainScript.FeedLevels();
        State.Slots[slot].HighestLevel = MainScript.LevelNames[0];
        State.Slots[slot].LevelStates = new List<SaveState.LevelState>();
        State.Slots[slot].IsSaved = false;
        State.Slots[slot].CustomFlags = new List<SaveState.CustomFlag>();

    }
    public void ResetSave()
    {
        // Only the stored key is deleted; State in memory stays until Load runs again.
        PlayerPrefs.DeleteKey(SaveName);
    }
    public void ResetSlot(int slot)
    {
        // The slot is replaced with a default struct, rebuilt, and written without being marked as
        // saved.
        State.Slots[slot] = new SaveState.Slot();
        SetInitialValues(slot);
        Save(false);
    }

}
