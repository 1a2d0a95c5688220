/*
 * Serializable save data: an array of slots, each holding progress, counters, per-level results
 * and named custom flags that carry both a bool and a number.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SaveState
{
    [Serializable]
    public struct LevelState
    {
     
        public string LevelName;
        public float FinishedTime;
        public int CollectedItems;
        public bool FlawlessRun;
        public bool FlawlessSilver;
        public int BestLevelScore;
    }
    [Serializable]
    public struct CustomFlag
    {

        /// <summary>
        /// Flags are looked up by Name, and SaveManager's setters keep one entry per name.
        /// </summary>
        public string Name;
        public int Value;
        public bool State;
    }
    [Serializable]
    public struct Record
    {
        public string LevelName;
        public bool FlawlessRun;
        public bool FlawlessRunSilver;
        public bool BeatenTime;
    }
    [Serializable]
    public struct Slot
    {
        public bool IsSaved;
        public string HighestLevel;
        public int Difficulty;
        public int KilledTimes;
        public int DisplayedStats;
        public float PlayingTime;
        public List<LevelState> LevelStates;
        public List<CustomFlag> CustomFlags;
    }

    /// <summary>
    /// SaveManager creates three of these for a new save.
    /// </summary>
    public Slot[] Slots;
}
