/*
 * Tracks game stats as a base value read at initialization plus a session amount added during
 * play, held in static fields shared by all calls. InitAchievements reads the bases and zeros the
 * session counters. IncreaseStat runs InitAchievements on first use, adds to the matching session
 * counter and passes base plus session to SetStat. CheckStatAchievements recomputes several counts
 * from the active save slot and writes a stat only when the save-derived count is higher than the
 * stored one.
 */
using System.Xml.Serialization;
using UnityEngine;

public static class Achievements
{
    /// <summary>
    /// Values 0 to 7 are counters and 8 to 19 name achievements; IncreaseStat handles six of the
    /// counters.
    /// </summary>
    public enum Stat
    {
        STAT_SCREWS = 0,
        STAT_DEATHS = 1,
        STAT_FINISHEDLEVELS = 2,
        STAT_BEATENTIMES = 3,
        STAT_PERFECTRUNS = 4,
        STAT_SILVERORGOLDENRUNS = 5,
        STAT_AUTODESTRUCT = 6,
        STAT_STAGESCREWS = 7,

        ACHIEVEMENT_JUMP = 8,
        ACHIEVEMENT_FIRSTBOSS = 9,
        ACHIEVEMENT_FIRSTPERFECTRUN = 10,
        ACHIEVEMENT_END = 11,
        ACHIEVEMENT_FINISH_NORMAL = 12,
        ACHIEVEMENT_FINISH_INSANE = 13,
        ACHIEVEMENT_EMILY_DEATH = 14,
        ACHIEVEMENT_UNDER_1_5SEC = 15,
        ACHIEVEMENT_SECONDBOSS = 16,
        ACHIEVEMENT_THIRDBOSS = 17,
        ACHIEVEMENT_LEADERBOARDS = 18,
        ACHIEVEMENT_LOWSCORE = 19,
    }

    /// <summary>
    /// Base values read from the stats in InitAchievements; Restarts holds STAT_AUTODESTRUCT.
    /// </summary>
    private static int Deaths;
    private static int CollectedScrews;
    private static int FinishedLevels;
    private static int PerfectRuns;
    private static int BeatenTimes;
    private static int Restarts;

    /// <summary>
    /// Amounts added since the last InitAchievements; each is zeroed there and grows only through
    /// IncreaseStat.
    /// </summary>
    private static int SessionDeaths;
    private static int SessionCollectedScrews;
    private static int SessionFinishedLevels;
    private static int SessionPerfectRuns;
    private static int SessionBeatenTimes;
    private static int SessionRestarts;

    /// <summary>
    /// Set true by InitAchievements and cleared by GetStat on a read error; IncreaseStat and
    /// SetStat call InitAchievements while it is false.
    /// </summary>
    private static bool Loaded;

    /// <summary>
    /// Gets stat value
    /// </summary>
    public static int GetStat(Stat name)
    {
        int result = 0;

        // Error checking
        if (result < 0)
        {
            Loaded = false;
            Debug.LogError("ACHIEVEMENT NOT FOUND");
            result = 0;
        }

        // Return result
        return result;
    }

    /// <summary>
    /// Sets stat value
    /// </summary>
    public static void SetStat(Stat name, int value)
    {

        // Ensure that achievements are loaded
        if (!Loaded)
            InitAchievements();
    }

    public static void InitAchievements()
    {
        // Loaded is set before the reads so each check below sees whether that GetStat cleared it;
        // a session counter is zeroed only while Loaded still holds.
        Loaded = true;

        Deaths = GetStat(Stat.STAT_DEATHS);
        if (Loaded) SessionDeaths = 0;

        CollectedScrews = GetStat(Stat.STAT_SCREWS);
        if (Loaded) SessionCollectedScrews = 0;

        FinishedLevels = GetStat(Stat.STAT_FINISHEDLEVELS);
        if (Loaded) SessionFinishedLevels = 0;

        PerfectRuns = GetStat(Stat.STAT_PERFECTRUNS);
        if (Loaded) SessionPerfectRuns = 0;

        BeatenTimes = GetStat(Stat.STAT_BEATENTIMES);
        if (Loaded) SessionBeatenTimes = 0;

        Restarts = GetStat(Stat.STAT_AUTODESTRUCT);
        if (Loaded) SessionRestarts = 0;
    }

    public static void CompleteAchievement(Stat type)
    {
    }

    /// <summary>
    /// Increases tracking stat by value provided
    /// </summary>
    public static void IncreaseStat(Stat type, int value)
    {
        // Only these six stats are handled; any other Stat is ignored. Example: base 40 deaths,
        // then two calls with 1 pass 41 and then 42. The bases are read first, so the init that
        // SetStat would run cannot reset a session counter that was just raised.
        if (!Loaded)
            InitAchievements();

        // Each branch raises its session counter and passes the running total, not the increment,
        // to SetStat.
        if (type == Stat.STAT_DEATHS)
        {
            SessionDeaths += value;
            SetStat(type, Deaths + SessionDeaths);
        }
        else if (type == Stat.STAT_SCREWS)
        {
            SessionCollectedScrews += value;
            SetStat(type, CollectedScrews + SessionCollectedScrews);
        }
        else if (type == Stat.STAT_FINISHEDLEVELS)
        {
            SessionFinishedLevels += value;
            SetStat(type, FinishedLevels + SessionFinishedLevels);
        }
        else if (type == Stat.STAT_PERFECTRUNS)
        {
            SessionPerfectRuns += value;
            SetStat(type, PerfectRuns + SessionPerfectRuns);
        }
        else if (type == Stat.STAT_BEATENTIMES)
        {
            SessionBeatenTimes += value;
            SetStat(type, BeatenTimes + SessionBeatenTimes);
        }
        else if (type == Stat.STAT_AUTODESTRUCT)
        {
            SessionRestarts += value;
            SetStat(type, Restarts + SessionRestarts);
        }
    }

    public static void CheckStatAchievements()
    {
        // The stored values are read and logged first so they can be compared with the
        // save-derived counts below.
        int storedFlawless = Achievements.GetStat(Stat.STAT_PERFECTRUNS);
        Helper.Log("Flawless stored = " + storedFlawless);
        int storedTimeTrophies = Achievements.GetStat(Stat.STAT_BEATENTIMES);
        Helper.Log("Beaten Times stored = " + storedTimeTrophies);
        int storedScrews = Achievements.GetStat(Stat.STAT_STAGESCREWS);
        Helper.Log("Screws stored = " + storedScrews);
        int storedTrophyType = Achievements.GetStat(Stat.STAT_SILVERORGOLDENRUNS);
        Helper.Log("Silver or Gold = " + storedTrophyType);
        int storedFinished = Achievements.GetStat(Stat.STAT_FINISHEDLEVELS);
        Helper.Log("Silver or Gold = " + storedFinished);

        // These counts come from the save slot currently in use, so the comparison reflects that
        // slot alone.
        int actualFlawless = Helper.GetFlawlessRuns(SaveManager.Instance.ActualSaveSlot);
        int actualFlawlessSilver = Helper.GetFlawlessSilver(SaveManager.Instance.ActualSaveSlot);
        int actualBeatenWithTimeTrophy = Helper.GetTimeTrophies(SaveManager.Instance.ActualSaveSlot);
        int actualCollectedScrews = Helper.GetCollectedScrews(SaveManager.Instance.ActualSaveSlot);

        // The silver-or-golden count adds flawless and flawless-silver runs, for example 3 and 2
        // give 5.
        int actualFlawlessOrSilver = actualFlawless + actualFlawlessSilver;
        // Finished levels are one fewer than the slot's level state entries, for example 6 entries
        // give 5.
        int actualFinishedLevels = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates.Count - 1;

        // Each stat is written only when the save-derived count exceeds the stored one, so this
        // method never lowers a stat.
        if (actualFlawless > storedFlawless)
        {
            Achievements.SetStat(Stat.STAT_PERFECTRUNS, actualFlawless);
        }

        if (actualBeatenWithTimeTrophy > storedTimeTrophies)
        {
            Achievements.SetStat(Stat.STAT_BEATENTIMES, actualBeatenWithTimeTrophy);
        }

        if (actualCollectedScrews > storedScrews)
        {
            Achievements.SetStat(Stat.STAT_STAGESCREWS, actualCollectedScrews);
        }

        if (actualFlawlessOrSilver > storedTrophyType)
        {
            Achievements.SetStat(Stat.STAT_SILVERORGOLDENRUNS, actualFlawlessOrSilver);
        }
        if (actualFinishedLevels > storedFinished)
        {
            Achievements.SetStat(Stat.STAT_FINISHEDLEVELS, actualFinishedLevels);
        }
    }
}
