/*
 * Covers how Main chooses, loads and steps through levels by index into LevelNames, with
 * ActualLevelId naming the current one, and how the goal lists for each level line up with that
 * list. SlotTest supplies shortcuts shared with the menu tests: the save slots, the loaded level's
 * name, the focused UI object, the confirmation dialog, and Done for building finished-level
 * records. LevelLoad is the frame count run after a level starts, so the asserts read the loaded
 * level.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Plays save slot 1 from the main menu as a player does.</summary>
public abstract class SlotTest : GameTest
{
    protected const int LevelLoad = 150;
    protected static SaveState.Slot[] Slots => SaveManager.Instance.State.Slots;
    protected static string Level => Player.Get().LevelDefinitionScript.name;
    protected static GameObject Focus => EventSystem.current.currentSelectedGameObject;
    protected static Menu_ConfirmationDialog Dialog => Main.Get().ConfirmationDialogInstance;

    /// <summary>
    /// Builds a finished-level record whose defaults are 30 seconds, no screws and no trophy, so
    /// each caller names only what its case needs.
    /// </summary>
    protected static SaveState.LevelState Done(string level, float time = 30f, int screws = 0, bool gold = false, bool silver = false) =>
        new SaveState.LevelState { LevelName = level, FinishedTime = time, CollectedItems = screws, FlawlessRun = gold, FlawlessSilver = silver };
}

public class LevelFlowTests : SlotTest
{
    [Fact]
    public void ContinuingLoadsTheHighestLevelAndEachSwitchStepsOneSkippingEmpty()
    {
        Main main = Load("LevelW1S2");
        // LevelW1S2 sits at index 2 of LevelNames, and a loaded level's object carries the (Clone)
        // suffix.
        Assert.Equal(2, main.ActualLevelId);
        Assert.Equal("LevelW1S2(Clone)", Level);
        Assert.False(main.SaveSlotsInstance.gameObject.activeSelf);
        Assert.False(main.IsInMainMenu);

        main.StartNextLevel(main.MainCamera.transform);
        Frames(LevelLoad);
        Assert.Equal(3, main.ActualLevelId);
        Assert.Equal("LevelW1S9(Clone)", Level);
        // Only one LevelDefinition remains, so the previous level is removed when the next one
        // loads.
        Assert.Single(Object.FindObjectsOfType<LevelDefinition>());

        // Renaming index 4 to Empty makes the step from 3 skip it and land on 5, LevelW1S4.
        main.LevelNames[4] = "Empty";
        main.StartNextLevel(main.MainCamera.transform);
        Frames(LevelLoad);
        Assert.Equal(5, main.ActualLevelId);
        Assert.Equal("LevelW1S4(Clone)", Level);

        // From the last index the step stays in place and reloads LevelMoonBossFight.
        main.ActualLevelId = main.LevelNames.Count - 1;
        main.StartNextLevel(main.MainCamera.transform);
        Frames(LevelLoad);
        Assert.Equal(main.LevelNames.Count - 1, main.ActualLevelId);
        Assert.Equal("LevelMoonBossFight(Clone)", Level);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AnUnknownHighestLevelContinuesAtTheLastPlayedLevel()
    {
        // With a HighestLevel missing from LevelNames and records for LevelW1S9 and LevelW1S2,
        // play resumes at LevelW1S9, index 3, the higher of the two, although it is listed first.
        Main main = Load("NoSuchLevel", null, 0, Done("LevelW1S9"), Done("LevelW1S2"));
        Assert.Equal(3, main.ActualLevelId);
        Assert.Equal("LevelW1S9(Clone)", Level);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ALevelInTheSceneAtStartIsPlayedAsATestLevel()
    {
        Main main = GameBuilder.Boot();
        // The level is added straight into the scene under its plain name; Main adopts it as a
        // test level, takes index 3 from that name and loads no second copy.
        var placed = (LevelDefinition)Object.Instantiate(Resources.Load("Levels/LevelW1S9", typeof(LevelDefinition)));
        placed.name = "LevelW1S9";
        Frames(LevelLoad);
        Assert.True(main.TestLevel);
        Assert.Equal(3, main.ActualLevelId);
        Assert.Same(placed, Player.Get().LevelDefinitionScript);
        Assert.True(placed.gameObject.activeSelf);
        Assert.Single(Object.FindObjectsOfType<LevelDefinition>());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void FeedLevelsTakesEachLevelsTimeScrewsAndNameFromItsPrefab()
    {
        Main main = GameBuilder.Boot();
        var prefab = (LevelDefinition)Resources.Load("Levels/LevelW1S2", typeof(LevelDefinition));
        // The prefab is edited in memory after Boot, and these values show up in the goal lists
        // checked two frames later.
        prefab.TimeToFinish = 42f;
        GameBuilder.Add<CollectibleScrew>(prefab.gameObject, "Screw");
        GameBuilder.Add<CollectibleScrew>(prefab.gameObject, "HiddenScrew").gameObject.SetActive(false);
        Frames(2);
        Assert.Equal(main.LevelNames.Count, main.TimeGoals.Count);
        Assert.Equal(main.LevelNames.Count, main.ScrewGoals.Count);
        Assert.Equal(42f, main.TimeGoals[2]);
        // Both screws count, including the inactive HiddenScrew, which gives 2, while LevelW1S9 at
        // index 3 has none.
        Assert.Equal(2, main.ScrewGoals[2]);
        Assert.Equal(0, main.ScrewGoals[3]);
        Assert.Equal("stage_LevelW1S2", main.StageLocalizedNames[2]);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void EscapeInALevelPausesAndBackResumesOnlyFromInsideTheMenu()
    {
        Main main = Load("LevelW1S2");
        Resume();
        // Backspace is a Back key, and it opens nothing while no menu is shown.
        Press(KeyCode.Backspace, 3);
        Assert.False(Dialog.gameObject.activeSelf);

        Press(KeyCode.Escape, 3);
        Assert.True(Dialog.gameObject.activeSelf);
        Assert.Equal(MenuType.ID.GamePause, Dialog.ActualMenuId);
        Assert.True(main.Pause);
        // Pausing sets the time scale to 0, and Back from the pause dialog restores it to 1.2.
        Assert.Equal(0f, Time.timeScale);

        Press(KeyCode.Backspace, 3);
        Assert.False(Dialog.gameObject.activeSelf);
        Assert.False(main.Pause);
        Assert.Equal(1.2f, Time.timeScale);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void F9CyclesVSyncAndF5TogglesTheResolutionText()
    {
        Main main = Boot(2);
        GameObject text = main.MainMenuInstance.ResolutionText.gameObject;
        // Five F9 presses read 2, 3, 4, 0 and 1, so each press steps vSyncCount by one and wraps
        // from 4 back to 0.
        int[] seen = Enumerable.Range(0, 5).Select(_ => { Press(KeyCode.F9, 1); return QualitySettings.vSyncCount; }).ToArray();
        Assert.Equal(new[] { 2, 3, 4, 0, 1 }, seen);
        Assert.False(text.activeSelf);
        // F5 toggles the resolution text, which is hidden at the start.
        Press(KeyCode.F5, 1);
        Assert.True(text.activeSelf);
        Press(KeyCode.F5, 1);
        Assert.False(text.activeSelf);
        Assert.Empty(Host.Exceptions);
    }
}
