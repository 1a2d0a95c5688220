/*
 * Plays levels up to their exit door and checks what finishing writes into save slot 0 and which
 * screen follows. WalkOut fakes the door trigger by sending OnTriggerEnter2D with the player's
 * body, waits for the walk-out cutscene to start, then moves the body to the door's position plus
 * (1, 8, 0), so the finish happens without simulating the walk. Each test then reads the slot's
 * LevelStates and HighestLevel, and the menu or level that comes next.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class LevelEndTests : PlayLevelTest
{
    static SaveState.Slot Slot => SaveManager.Instance.State.Slots[0];

    /// <summary>Sends the player's body into the exit door and moves it past the door as the engine would while it walks.</summary>
    LevelDefinition WalkOut()
    {
        LevelDefinition level = P.LevelDefinitionScript;
        level.EndLevel.DoorController.SendMessage("OnTriggerEnter2D", Body);
        Frames(5);
        // The door puts the player into a cutscene moving right; these asserts stop the helper
        // early if the trigger was ignored.
        Assert.True(P.Cutscene);
        Assert.True(P.PlayerRB.velocity.x > 0f);
        P.transform.position = level.EndLevel.transform.position + new Vector3(1f, 8f, 0f);
        Frames(3);
        return level;
    }

    [Fact]
    public void ReachingTheExitDoorWalksThePlayerOutSavesTheLevelAndShowsTheReward()
    {
        Player p = Play("LevelW1S2");
        Seconds(1f);
        LevelDefinition level = WalkOut();
        Assert.Contains("Out", level.EndLevel.TeleportingPlayer.FiredTriggers);
        // The exit's teleport animator has fired Out and the player sprite is fully transparent.
        Assert.Equal(0f, p.PlayerSprite.color.a);
        SaveState.LevelState state = Slot.LevelStates.Single();
        Assert.Equal("LevelW1S2", state.LevelName);
        // One second was waited before walking out, so the stored time falls between 1 and 1.5
        // seconds.
        Assert.InRange(state.FinishedTime, 1f, 1.5f);
        Assert.Equal(0, state.CollectedItems);
        Assert.True(state.FlawlessRun);
        // HighestLevel advances from LevelW1S2 to LevelW1S9, and the same value is read back from
        // the string stored in PlayerPrefs, so the save was written and not only changed in
        // memory.
        Assert.Equal("LevelW1S9", Slot.HighestLevel);
        Assert.Equal("LevelW1S9", Helper.Deserialize<SaveState>(PlayerPrefs.GetString("BzzztSave")).Slots[0].HighestLevel);

        Seconds(1.5f);
        // After 1.5 more seconds the next-level screen is shown with its first button selected,
        // while ActualLevelId still names the finished level, index 2.
        Assert.True(main.NextLevelInstance.gameObject.activeSelf);
        Assert.Same(main.NextLevelInstance.Buttons[0].gameObject, EventSystem.current.currentSelectedGameObject);
        Assert.Equal(2, main.ActualLevelId);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LevelIntroGoesStraightOnToTheFirstLevel()
    {
        main = Boot(70);
        // Two Returns reach the difficulty dialog and a third accepts the focused choice; Space is
        // then held for 90 frames before waiting for control.
        Press(KeyCode.Return, 10);
        Press(KeyCode.Return, 10);
        Assert.Equal(MenuType.ID.PickDifficulty, main.ConfirmationDialogInstance.ActualMenuId);
        Press(KeyCode.Return, 10);
        Hold(KeyCode.Space, 90);
        WaitForControl(0);
        WalkOut();
        // Finishing the intro records LevelTutorialJumping as the highest level and marks the slot
        // saved, and that level starts with no next-level screen in between.
        Assert.Equal("LevelTutorialJumping", Slot.HighestLevel);
        Assert.True(Slot.IsSaved);
        WaitForControl(1);
        Assert.Equal("LevelTutorialJumping(Clone)", P.LevelDefinitionScript.name);
        Assert.False(main.NextLevelInstance.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void SaveLevelKeepsTheBestTimeScrewsFlawlessAndScoreOfEachRun()
    {
        Player p = Play("LevelW1S2", 0, level =>
        {
            // A 2-second time goal and one screw make the first run, finished fast with no screw,
            // miss the flawless mark while still scoring above the minimum.
            level.GetComponent<LevelDefinition>().TimeToFinish = 2f;
            GameBuilder.Fill(GameBuilder.Add<CollectibleScrew>(level, "Screw").gameObject);
        });
        WalkOut();
        SaveState.LevelState first = Slot.LevelStates.Single();
        Assert.Equal(0, first.CollectedItems);
        Assert.False(first.FlawlessRun);
        Assert.Equal(Helper.GetStageScore(2, 0, first.FinishedTime, 0), first.BestLevelScore);
        Assert.True(first.BestLevelScore > Helper.MinimalScore);

        Seconds(1.5f);
        // R restarts the level; slot 0's record is then copied out, given FlawlessSilver and
        // stored back at index 0 before the second run.
        Press(KeyCode.R, 0);
        WaitForControl(2);
        SaveState.LevelState silver = Slot.LevelStates[0];
        silver.FlawlessSilver = true;
        Slot.LevelStates[0] = silver;
        p.LevelDefinitionScript.GetComponentInChildren<CollectibleScrew>().SendMessage("OnTriggerEnter2D", Body);
        // The second run picks up the screw but takes 2.5 seconds, slower than the first.
        Seconds(2.5f);
        WalkOut();
        SaveState.LevelState best = Slot.LevelStates.Single();
        Assert.Equal(1, best.CollectedItems);
        // The merged record keeps the better value of each field: one screw from the second run,
        // the time and score of the first, FlawlessSilver from the edited record, and FlawlessRun
        // still false.
        Assert.Equal(first.FinishedTime, best.FinishedTime);
        Assert.Equal(first.BestLevelScore, best.BestLevelScore);
        Assert.False(best.FlawlessRun);
        Assert.True(best.FlawlessSilver);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ALevelPlacedInTheSceneEndsUnsavedAndGoesOnToTheIntro()
    {
        main = GameBuilder.Boot();
        // A level instantiated straight into the scene under the name TestChamber is played with
        // no save-slot record behind it.
        Object.Instantiate(Resources.Load<GameObject>("Levels/LevelW1S2")).name = "TestChamber";
        WaitForControl(-1);
        WalkOut();
        Seconds(3f);
        // Nothing is stored for it, and three seconds after the walk-out LevelIntro is loaded.
        Assert.Empty(Slot.LevelStates);
        Assert.Equal("LevelIntro(Clone)", P.LevelDefinitionScript.name);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData("LevelW1S2", "LevelW1S4", "LevelW1S2")]
    [InlineData("LevelMoonBossFight", null, "LevelMoonBossFight")]
    public void HighestLevelMovesOnOnlyFromTheHighestPlayedLevelAndStaysOnTheLast(string level, string played, string highest)
    {
        Play(level, 0, _ =>
        {
            // A stored record for LevelW1S4 means LevelW1S2 is not the highest level played, so
            // finishing it leaves HighestLevel at LevelW1S2; with null nothing is added, and
            // finishing the last level keeps LevelMoonBossFight.
            if (played != null) SaveManager.Instance.State.Slots[0].LevelStates.Add(new SaveState.LevelState { LevelName = played, FinishedTime = 9f });
        });
        WalkOut();
        Assert.Equal(highest, Slot.HighestLevel);
        Seconds(1.5f);
        Assert.True(main.NextLevelInstance.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheDoorIsIgnoredInACutsceneAndADeathOnTheWayOutStillCounts()
    {
        Player p = Play("LevelW1S2");
        EnemyContact spikes = Spikes();
        // While Cutscene is set the door trigger does nothing; once it is cleared the same trigger
        // starts the walk-out.
        p.Cutscene = true;
        p.LevelDefinitionScript.EndLevel.DoorController.SendMessage("OnTriggerEnter2D", Body);
        Assert.False(p.IsFinishedLevel);
        p.Cutscene = false;
        p.LevelDefinitionScript.EndLevel.DoorController.SendMessage("OnTriggerEnter2D", Body);
        Frames(5);
        Assert.True(p.Cutscene);
        // Dying on spikes during the walk-out cancels the finish and the walk target and hides the
        // sprite, and after the respawn no level record is stored.
        Hit(spikes);
        Assert.False(p.IsFinishedLevel);
        Assert.False(p.GoToPositionIsSet());
        Assert.Equal(0f, p.PlayerSprite.color.a);
        WaitForControl(2);
        Assert.Empty(Slot.LevelStates);
        Assert.Empty(Host.Exceptions);
    }
}
