/*
 * Checks SaveManager's slots and custom flags through what it writes to PlayerPrefs under
 * "BzzztSave". Stored deserializes that string anew on each read, so each assertion sees the
 * latest write. Tests boot with Boot(2), change slots through the manager or its State, and
 * compare tuples of slot fields. They cover reloading after a reset, first-start values, flag
 * halves, the saved mark, level lookups and resetting one slot.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveSlotsTests : GameTest
{
    [Fact]
    public void CustomFlagsOutliveTheObjectsInPlayerPrefs()
    {
        Main main = Boot(2);
        SaveManager save = main.GetComponent<SaveManager>();
        save.ActualSaveSlot = 0;
        save.SetCustomFlag("door", true, 7);
        // Save(true) writes the slot to PlayerPrefs. Host.Reset and PlayerPrefs.Reload then drop
        // every object and reread the prefs, so the new SaveManager can only know the flag from
        // storage.
        save.Save(true);

        Host.Reset();
        PlayerPrefs.Reload();
        SaveManager fresh = Boot(2).GetComponent<SaveManager>();

        Assert.NotSame(save, fresh);
        Assert.True(fresh.GetCustomFlagBool("door"));
        Assert.Equal(7, fresh.GetCustomFlagInt("door"));
        // An unknown flag reads -1 as an int.
        Assert.Equal(-1, fresh.GetCustomFlagInt("unknown"));
        Assert.Empty(Host.Exceptions);
    }

    static SaveState Stored => Helper.Deserialize<SaveState>(PlayerPrefs.GetString("BzzztSave"));

    [Fact]
    public void FirstStartStoresThreeUnsavedSlotsAtTheFirstLevel()
    {
        Main main = Boot(2);
        // A first start writes three slots at once. Each is unsaved, has the first level name as
        // its highest level, and holds no level states or flags.
        Assert.Equal(3, Stored.Slots.Length);
        Assert.All(Stored.Slots, s => Assert.Equal((false, main.LevelNames[0], 0, 0), (s.IsSaved, s.HighestLevel, s.LevelStates.Count, s.CustomFlags.Count)));
        Assert.Equal("LevelIntro", main.LevelNames[0]);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void EachSetCustomFlagFormKeepsTheOtherHalfInTheCurrentSlot()
    {
        SaveManager save = Boot(2).GetComponent<SaveManager>();
        // A flag keeps separate bool and int halves. A bool-only flag reads int -1, and an
        // int-only flag reads bool false.
        save.SetCustomFlag("a", true);
        save.SetCustomFlag("b", 5);
        Assert.Equal((true, -1, false, 5), (save.GetCustomFlagBool("a"), save.GetCustomFlagInt("a"), save.GetCustomFlagBool("b"), save.GetCustomFlagInt("b")));
        // Setting the other half of an existing flag keeps the half already stored: "a" becomes
        // (true, 3) and "b" becomes (true, 5).
        save.SetCustomFlag("a", 3);
        save.SetCustomFlag("b", true);
        Assert.Equal((true, 3, true, 5), (save.GetCustomFlagBool("a"), save.GetCustomFlagInt("a"), save.GetCustomFlagBool("b"), save.GetCustomFlagInt("b")));
        save.SetCustomFlag("a", false, 0);
        Assert.Equal((false, 0), (save.GetCustomFlagBool("a"), save.GetCustomFlagInt("a")));
        // Repeated keys do not add entries, leaving 2 flags. SetCustomFlag alone has already
        // written the slot and marked it saved.
        Assert.Equal(2, Stored.Slots[0].CustomFlags.Count);
        Assert.True(Stored.Slots[0].IsSaved);
        save.ActualSaveSlot = 1;
        // Flags belong to the current slot: slot 1 has neither "a" nor "b".
        Assert.Equal((false, -1), (save.GetCustomFlagBool("a"), save.GetCustomFlagInt("b")));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void OnlySaveTrueMarksTheCurrentSlotSaved()
    {
        SaveManager save = Boot(2).GetComponent<SaveManager>();
        save.ActualSaveSlot = 1;
        // Save(false) writes but leaves IsSaved false; Save(true) marks only the current slot,
        // here slot 1.
        save.Save(false);
        Assert.False(Stored.Slots[1].IsSaved);
        save.Save(true);
        Assert.Equal(new[] { false, true, false }, Stored.Slots.Select(s => s.IsSaved));
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData("LevelTutorialJumping", false, 2)]
    [InlineData("LevelW1S2", true, 1)]
    [InlineData("LevelW1S9", true, -1)]
    public void IsHighestAndFinishedLevelSaveIdAnswerFromTheSlotsLevelStates(string level, bool highest, int saveId)
    {
        SaveManager save = Boot(2).GetComponent<SaveManager>();
        save.ActualSaveSlot = 2;
        // Slot 2 gets three records, with "LevelTutorialJumping" twice. For that name
        // FinishedLevelSaveId gives 2, the later record, and for "LevelW1S2" it gives 1.
        foreach (string name in new[] { "LevelTutorialJumping", "LevelW1S2", "LevelTutorialJumping" })
            save.State.Slots[2].LevelStates.Add(new SaveState.LevelState { LevelName = name });
        // An unlisted level gives save id -1. isHighest is false only for the duplicated tutorial
        // name among the three cases.
        Assert.Equal((highest, saveId), (save.isHighest(level), save.FinishedLevelSaveId(level)));
        save.ActualSaveSlot = 0;
        // Slot 0 has no records, so every save id is -1, and its start level "LevelIntro" counts
        // as highest.
        Assert.Equal((true, -1), (save.isHighest("LevelIntro"), save.FinishedLevelSaveId(level)));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ResetSlotReturnsOnlyThatSlotToItsStartValues()
    {
        Main main = Boot(2);
        SaveManager save = main.GetComponent<SaveManager>();
        for (int i = 0; i < 2; i++)
        {
            save.ActualSaveSlot = i;
            // Fields are edited directly; the SetCustomFlag call after them writes the whole slot,
            // edits included, to PlayerPrefs.
            save.State.Slots[i].KilledTimes = 4;
            save.State.Slots[i].HighestLevel = main.LevelNames[5];
            save.State.Slots[i].LevelStates.Add(new SaveState.LevelState { LevelName = main.LevelNames[4] });
            save.SetCustomFlag("door", true, 7);
        }
        // Only slot 1 goes back to start values. Slot 0 keeps its saved mark, level 5 as highest,
        // 4 deaths, one record and one flag.
        save.ResetSlot(1);
        SaveState.Slot reset = Stored.Slots[1], kept = Stored.Slots[0];
        Assert.Equal((false, main.LevelNames[0], 0, 0, 0), (reset.IsSaved, reset.HighestLevel, reset.KilledTimes, reset.LevelStates.Count, reset.CustomFlags.Count));
        Assert.Equal((true, main.LevelNames[5], 4, 1, 1), (kept.IsSaved, kept.HighestLevel, kept.KilledTimes, kept.LevelStates.Count, kept.CustomFlags.Count));
        Assert.Empty(Host.Exceptions);
    }
}
