/*
 * Drives the menus with simulated key presses and checks which screens are open, what the
 * confirmation dialog shows and which button has focus. A single Menu_ConfirmationDialog serves
 * pause, quit, difficulty, continue-story, delete and game-over, told apart by ActualMenuId, and
 * Texts reads its active button labels in order. Level select is reached through the pause dialog,
 * and its button i stands for LevelNames index i + 1: with LevelW1S9 at index 3 the focus starts
 * on button 2, and one Left starts LevelW1S2 at index 2.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class MenuTests : SlotTest
{
    [Fact]
    public void MainMenuButtonsOpenTheirScreensAndTheReturnFocusesTheirButton()
    {
        Main main = Boot();
        Menu_MainMenu menu = main.MainMenuInstance;
        Assert.Equal("1.0F-2026", menu.VersionText.text);
        // Return on Play, focused at boot, opens the save slots and hides the main menu; Escape
        // comes back with Play focused again.
        Press(KeyCode.Return, 5);
        Assert.True(main.SaveSlotsInstance.gameObject.activeSelf);
        Assert.False(menu.gameObject.activeSelf);
        Press(KeyCode.Escape, 5);
        Assert.Same(menu.BtnPlay.gameObject, Focus);

        // One Down reaches Options, which opens settings.
        Keys(KeyCode.DownArrow);
        Press(KeyCode.Return, 5);
        Assert.True(main.SettingsInstance.gameObject.activeSelf);
        Assert.False(menu.gameObject.activeSelf);
        Press(KeyCode.Escape, 5);
        Assert.Same(menu.BtnOptions.gameObject, Focus);

        // Three more Downs reach Quit; Return on the quit dialog's first button closes it, and
        // focus goes back to Quit.
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
        Press(KeyCode.Return, 5);
        Assert.Equal(MenuType.ID.QuitGame, Dialog.ActualMenuId);
        Assert.True(Dialog.gameObject.activeSelf);
        Press(KeyCode.Return, 5);
        Assert.Same(menu.BtnQuit.gameObject, Focus);

        // Up from Quit is Credits; the first Return shows credits with the main menu still active,
        // and after another Up and Return the main menu is hidden while credits stay shown.
        Keys(KeyCode.UpArrow);
        Press(KeyCode.Return, 5);
        Assert.True(main.CreditsInstance.gameObject.activeSelf);
        Assert.True(menu.gameObject.activeSelf);
        Keys(KeyCode.UpArrow);
        Press(KeyCode.Return, 5);
        Assert.True(main.CreditsInstance.gameObject.activeSelf);
        Assert.False(menu.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AClickCutShortByItsMenuClosingLeavesTheButtonsWorking()
    {
        Main main = Boot();
        // Return is held for one frame and released, and the menu is hidden before the next frame
        // runs, so the menu closes in the middle of the click.
        Input.Press(KeyCode.Return);
        Host.Frame();
        Input.Release(KeyCode.Return);
        main.MainMenuInstance.gameObject.SetActive(false);
        Frames(1);
        // After the menu is shown again, Return must still open the save slots.
        main.MainMenuInstance.ShowMenu(MenuType.ID.MainMenuDefault);
        Press(KeyCode.Return, 5);
        Assert.True(main.SaveSlotsInstance.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void SlotCaptionsShowProgressAndDeleteAsksThenEmptiesTheSlot()
    {
        Main main = Boot();
        SlotsMenu slots = main.SaveSlotsInstance;
        // Slot 1 is filled in code with HighestLevel LevelW1S9, difficulty 1 and one finished
        // level.
        Slots[1].IsSaved = true;
        Slots[1].HighestLevel = "LevelW1S9";
        Slots[1].Difficulty = 1;
        Slots[1].LevelStates.Add(Done("LevelTutorialJumping", gold: true));
        Press(KeyCode.Return, 5);
        // The caption shows Stage 3, matching LevelW1S9's index 3, at 1% complete; difficulty 1
        // shows Mode-Insane in the time field, and only the saved slot shows a delete button.
        Assert.Equal(new[] { "New game", "Stage 3 - 1% complete", "New game" }, slots.Caption.Select(c => c.text));
        Assert.Equal(new[] { "", "Mode-Insane", "" }, slots.TextTime.Select(c => c.text));
        Assert.Equal(new[] { false, true, false }, slots.DeleteButton.Select(b => b.gameObject.activeSelf));

        // Slot 1's delete button hides the slots and asks Delete this save?; Return on the first
        // button declines, so the slot stays saved and its slot button gets focus.
        slots.DeleteButton[1].Press();
        Frames(3);
        Assert.Equal(MenuType.ID.ConfirmSlotDelete, Dialog.ActualMenuId);
        Assert.Equal("Delete this save?", Dialog.TextQuestion.text);
        Assert.False(slots.gameObject.activeSelf);
        Press(KeyCode.Return, 5);
        Assert.True(slots.gameObject.activeSelf);
        Assert.True(Slots[1].IsSaved);
        Assert.Same(slots.SlotButton[1].gameObject, Focus);

        // Right moves from the slot button to its delete button, Return opens the dialog, and Down
        // then Return picks the second button, which clears the slot.
        Keys(KeyCode.RightArrow, KeyCode.Return, KeyCode.DownArrow);
        Press(KeyCode.Return, 5);
        Assert.False(Slots[1].IsSaved);
        Assert.Empty(Slots[1].LevelStates);
        Assert.Equal("New game", slots.Caption[1].text);
        Assert.False(slots.DeleteButton[1].gameObject.activeSelf);

        // Escape closes the slots, leaving ActualSaveSlot at 0 and Play focused.
        Press(KeyCode.Escape, 5);
        Assert.False(slots.gameObject.activeSelf);
        Assert.Equal(0, SaveManager.Instance.ActualSaveSlot);
        Assert.Same(main.MainMenuInstance.BtnPlay.gameObject, Focus);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(0, "LevelTutorialJumping", true)]
    [InlineData(1, "LevelTutorialJumping", false)]
    [InlineData(1, "LevelMoonBossFight", true)]
    public void ASavedSlotAsksToContinueTheStoryAfterTheFirstLevelOnEasierModesOrAfterTheLast(int difficulty, string finished, bool asks)
    {
        // On difficulty 0, finishing the first level is enough to ask; on 1 only finishing
        // LevelMoonBossFight asks. When the dialog asks, the intro at index 0 stays loaded, and
        // otherwise LevelW1S2 at index 2 is played.
        Main main = Load("LevelW1S2", null, difficulty, Done(finished));
        Assert.Equal(asks, Dialog.gameObject.activeSelf && Dialog.ActualMenuId == MenuType.ID.ContinueStory);
        Assert.Equal(asks ? 0 : 2, main.ActualLevelId);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Only active buttons are read, in child order, so hidden buttons drop out of the list.
    /// </summary>
    static string[] Texts() => Dialog.Buttons.Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text).ToArray();

    [Theory]
    [InlineData("LevelIntro", 0, new[] { "Resume", "Settings", "Main menu" })]
    [InlineData("LevelW1S2", 0, new[] { "Resume", "Restart stage", "Stage select", "Difficulty", "Settings", "Main menu" })]
    [InlineData("LevelW1S2", 1, new[] { "Resume", "Difficulty", "Settings", "Main menu" })]
    public void PauseShowsItsButtonsByDifficultyAndLevelAndSettingsAndMainMenuDoWhatTheySay(string level, int difficulty, string[] texts)
    {
        Main main = Load(level, null, difficulty);
        Resume();
        Press(KeyCode.Escape, 5);
        Assert.Equal("Paused", Dialog.TextQuestion.text);
        Assert.Equal(texts, Texts());
        // texts.Length - 2 Downs from Resume land on Settings, the second-to-last button in every
        // case; six buttons need four Downs.
        Keys(Enumerable.Repeat(KeyCode.DownArrow, texts.Length - 2).ToArray());
        Press(KeyCode.Return, 5);
        Assert.True(main.SettingsInstance.gameObject.activeSelf);
        Assert.False(Dialog.gameObject.activeSelf);
        // Escape from settings reopens the pause dialog with the same buttons.
        Press(KeyCode.Escape, 5);
        Assert.Equal(MenuType.ID.GamePause, Dialog.ActualMenuId);
        Assert.Equal(texts, Texts());

        // One Up from there reaches Main menu, which reloads the intro at index 0, shows the main
        // menu and restores time scale 1.2.
        Keys(KeyCode.UpArrow);
        Press(KeyCode.Return, LevelLoad);
        Assert.Equal(0, main.ActualLevelId);
        Assert.Equal("LevelIntro(Clone)", Level);
        Assert.True(main.MainMenuInstance.gameObject.activeSelf);
        Assert.Equal(1.2f, Time.timeScale);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PauseRestartAndANewDifficultyReloadTheSameLevel()
    {
        Main main = Load("LevelW1S2");
        Press(KeyCode.Escape, 5);
        // The second button, Restart stage, reloads LevelW1S2 at index 2 and unpauses.
        Keys(KeyCode.DownArrow);
        Press(KeyCode.Return, LevelLoad);
        Assert.Equal(2, main.ActualLevelId);
        Assert.Equal("LevelW1S2(Clone)", Level);
        Assert.False(Dialog.gameObject.activeSelf);
        Assert.Equal(1.2f, Time.timeScale);

        Press(KeyCode.Escape, 5);
        // Three Downs reach Difficulty, which lists Casual, Normal and Back with Normal, the
        // current difficulty 0, focused.
        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
        Press(KeyCode.Return, 5);
        Assert.Equal(MenuType.ID.PickDifficulty, Dialog.ActualMenuId);
        Assert.Equal(new[] { "Casual", "Normal", "Back" }, Texts());
        Assert.Same(Dialog.Buttons[1].gameObject, Focus);
        // Back has an empty note and returns to the pause dialog with difficulty still 0.
        Keys(KeyCode.DownArrow);
        Assert.Equal("", Dialog.Note.text);
        Press(KeyCode.Return, 5);
        Assert.Equal(MenuType.ID.GamePause, Dialog.ActualMenuId);
        Assert.Equal(0, Slots[0].Difficulty);

        Keys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
        Press(KeyCode.Return, 5);
        // One Up from Normal picks Casual, which stores -1 and reloads the same level at index 2.
        Keys(KeyCode.UpArrow);
        Press(KeyCode.Return, LevelLoad);
        Assert.Equal(-1, Slots[0].Difficulty);
        Assert.Equal(2, main.ActualLevelId);
        Assert.Equal("LevelW1S2(Clone)", Level);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(KeyCode.UpArrow, -1, "Three hearts")]
    [InlineData(KeyCode.None, 0, "No hearts")]
    [InlineData(KeyCode.DownArrow, 1, "Seven hearts")]
    public void ANewSlotsDifficultyIsStoredThenTheIntroPlays(KeyCode move, int difficulty, string note)
    {
        Main main = Boot();
        // Return on Play and Return on the empty slot 0 open the difficulty dialog, whose third
        // choice here is Insane; Escape goes back to the slots.
        Keys(KeyCode.Return, KeyCode.Return);
        Assert.Equal(MenuType.ID.PickDifficulty, Dialog.ActualMenuId);
        Assert.Equal(new[] { "Casual", "Normal", "Insane" }, Texts());
        Press(KeyCode.Escape, 5);
        Assert.True(main.SaveSlotsInstance.gameObject.activeSelf);
        Assert.False(Dialog.gameObject.activeSelf);

        // The dialog reopens with Normal focused, so Up, no move and Down pick Casual, Normal and
        // Insane, stored as -1, 0 and 1, each with its own note.
        Keys(KeyCode.Return, move);
        Assert.StartsWith(note, Dialog.Note.text);
        Press(KeyCode.Return, 5);
        Assert.Equal(difficulty, Slots[0].Difficulty);
        Assert.False(Dialog.gameObject.activeSelf);
        Assert.False(main.IsInMainMenu);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ContinueStoryGoesBackToTheSlotsToTheRewardLevelSelectOrOn()
    {
        // A slot on difficulty 0 with the first level done asks to continue, offering Continue,
        // Stage select and Back.
        Main main = Load("LevelW1S2", null, 0, Done("LevelTutorialJumping"));
        Assert.Equal("Continue your story?", Dialog.TextQuestion.text);
        Assert.Equal(new[] { "Continue", "Stage select", "Back" }, Texts());
        Press(KeyCode.Escape, 5);
        Assert.True(main.SaveSlotsInstance.gameObject.activeSelf);
        Assert.False(Dialog.gameObject.activeSelf);

        // Stage select from this dialog opens level select with a Main menu cancel label, and
        // Escape there loads the intro with the main menu shown.
        Keys(KeyCode.Return, KeyCode.DownArrow);
        Press(KeyCode.Return, 5);
        Assert.True(main.LevelSelectInstance.gameObject.activeSelf);
        Assert.Equal("Main menu", main.LevelSelectInstance.ButtonCancelText.text);
        Press(KeyCode.Escape, LevelLoad);
        Assert.False(main.LevelSelectInstance.gameObject.activeSelf);
        Assert.Equal("LevelIntro(Clone)", Level);
        Assert.True(main.MainMenuInstance.gameObject.activeSelf);

        // Play and the slot reach the continue dialog again, and Continue loads the slot's
        // HighestLevel at index 2.
        Keys(KeyCode.Return, KeyCode.Return);
        Assert.Equal(MenuType.ID.ContinueStory, Dialog.ActualMenuId);
        Press(KeyCode.Return, LevelLoad);
        Assert.Equal(2, main.ActualLevelId);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void GameOverShowsTheRunWipesTheSlotAndGoesBackToTheMenu()
    {
        Main main = Boot();
        Slots[0].IsSaved = true;
        Slots[0].HighestLevel = "LevelW1S2";
        Slots[0].Difficulty = 1;
        Slots[0].KilledTimes = 6;
        Slots[0].PlayingTime = 125.7f;
        Slots[0].LevelStates.Add(Done("LevelW1S9", gold: true));
        Keys(KeyCode.Return);
        Press(KeyCode.Return, LevelLoad);
        // With this slot on difficulty 1, R in the loaded level leads to the game-over dialog,
        // which also wipes the slot.
        Press(KeyCode.R, 30);
        Assert.Equal(MenuType.ID.GameOver, Dialog.ActualMenuId);
        Assert.Equal(new[] { "Back to menu" }, Texts());
        // A PlayingTime of 125.7 seconds shows as whole minutes and seconds: 125 = 2 × 60 + 5,
        // with the fraction dropped.
        Assert.Equal("2 minutes and 5 seconds", Dialog.Timevalue.text);
        Assert.Equal("1%", Dialog.CompValue.text);
        Assert.Equal("120200", Dialog.ScoreValue.text);
        Assert.False(Slots[0].IsSaved);
        Assert.Empty(Slots[0].LevelStates);

        // The dialog's only button loads the intro and shows the main menu.
        Press(KeyCode.Return, LevelLoad);
        Assert.Equal("LevelIntro(Clone)", Level);
        Assert.True(main.MainMenuInstance.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void QuitFromInsideTheGameReturnsToThePauseOrQuits()
    {
        Boot();
        // The first button, No, switches to the pause dialog without quitting.
        Dialog.ShowDialog(MenuType.ID.QuitGameInside);
        Assert.Equal("Quit the game?", Dialog.TextQuestion.text);
        Assert.Equal(new[] { "No", "Yes" }, Texts());
        Press(KeyCode.Return, 5);
        Assert.Equal(MenuType.ID.GamePause, Dialog.ActualMenuId);
        Assert.True(Dialog.gameObject.activeSelf);
        Assert.False(Application.QuitRequested);

        Dialog.ShowDialog(MenuType.ID.QuitGameInside);
        // Down then Return picks Yes, which requests that the application quit.
        Keys(KeyCode.DownArrow);
        Press(KeyCode.Return, 5);
        Assert.True(Application.QuitRequested);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Passing true includes inactive buttons, so all 52 are counted even when a level's button is
    /// hidden.
    /// </summary>
    static Menu_LevelSelectButton[] LevelButtons(Menu_LevelSelect select) => select.ButtonsContainer.GetComponentsInChildren<Menu_LevelSelectButton>(true);

    /// <summary>
    /// In a running level Escape opens the pause dialog first, then two Downs from Resume reach
    /// Stage select; pass true when the pause dialog is already open.
    /// </summary>
    static Menu_LevelSelect OpenLevelSelect(bool paused = false)
    {
        if (!paused) Press(KeyCode.Escape, 5);
        Keys(KeyCode.DownArrow, KeyCode.DownArrow);
        Press(KeyCode.Return, 5);
        return Main.Get().LevelSelectInstance;
    }

    [Fact]
    public void LevelSelectLocksPastTheHighestLevelGoesBackToThePauseAndStartsTheChosenLevel()
    {
        Main main = Load("LevelW1S9");
        Resume();
        Menu_LevelSelect select = OpenLevelSelect();
        Assert.True(select.gameObject.activeSelf);
        Assert.False(Dialog.gameObject.activeSelf);
        Assert.Equal("Back", select.ButtonCancelText.text);
        Menu_LevelSelectButton[] buttons = LevelButtons(select);
        Assert.Equal(52, buttons.Length);
        // With LevelW1S9 as the highest level, buttons 0 to 2 are active and button 3 shows its
        // locked frame.
        Assert.Equal(new[] { true, true, true, false }, buttons.Take(4).Select(b => b.LevelButton.gameObject.activeSelf));
        Assert.True(buttons[3].LockedFrame.activeSelf);
        Assert.Same(buttons[2].LevelButton.gameObject, Focus);
        Assert.Equal("Test Chamber", select.TextLevelName.text);

        // Escape from level select returns to the pause dialog, not to the level.
        Press(KeyCode.Escape, 5);
        Assert.False(select.gameObject.activeSelf);
        Assert.True(Dialog.gameObject.activeSelf);
        Assert.Equal(MenuType.ID.GamePause, Dialog.ActualMenuId);

        OpenLevelSelect(true);
        // Left moves to button 1, LevelW1S2, and Return starts it at index 2 and unpauses.
        Keys(KeyCode.LeftArrow);
        Assert.Equal("Hop Along", select.TextLevelName.text);
        Press(KeyCode.Return, LevelLoad);
        Assert.Equal(2, main.ActualLevelId);
        Assert.Equal("LevelW1S2(Clone)", Level);
        Assert.False(select.gameObject.activeSelf);
        Assert.Equal(1.2f, Time.timeScale);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LevelSelectShowsTrophiesStageInfoTotalsAndCyclesItsPanels()
    {
        // Difficulty -1 with four finished records; setting ScrewGoals[4] to 5 leaves the level at
        // that index, whose record holds 3 screws, short of its goal.
        Main main = Load("LevelW1S4", null, -1, Done("LevelTutorialJumping", gold: true), Done("LevelW1S2", 70f, silver: true),
            Done("LevelW1S9", 50f), Done("LevelW1S3", 70f, 3));
        main.ScrewGoals[4] = 5;
        Press(KeyCode.Return, LevelLoad);
        Menu_LevelSelect select = OpenLevelSelect();
        Menu_LevelSelectButton[] buttons = LevelButtons(select);
        bool[] Trophies(Menu_LevelSelectButton b) => new[] { b.Flawless.gameObject.activeSelf, b.FlawlessSilver.activeSelf, b.TimeGoal.activeSelf, b.ScrewsGoal.activeSelf };
        // Gold for the tutorial, silver for LevelW1S2, time and screw goals for LevelW1S9 at 50
        // seconds with a screw goal of 0, and nothing for the button whose 3 screws miss the goal
        // of 5.
        Assert.Equal(new[] { true, false, false, false }, Trophies(buttons[0]));
        Assert.Equal(new[] { false, true, false, false }, Trophies(buttons[1]));
        Assert.Equal(new[] { false, false, true, true }, Trophies(buttons[2]));
        Assert.Equal(new[] { false, false, false, false }, Trophies(buttons[3]));
        Assert.Equal("02/52", select.TextTotalTime.text);
        Assert.Equal("01/52", select.TextTotalFlawless.text);
        Assert.Equal("01/52", select.TextTotalFlawlessSilver.text);
        Assert.True(select.TotalFlawlessSilverGroup.activeSelf);
        Assert.Equal("0003/0005", select.TextTotalScrews.text);
        Assert.Equal("05%", select.TextTotalProgress.text);

        // The focused button is the unplayed LevelW1S4, shown as -- screws of a goal of 00; each
        // Left moves one level back.
        Assert.Equal("<color=#2a354d>--/00", select.TextScrews.text);
        Keys(KeyCode.LeftArrow);
        Assert.Equal("<color=#DC4A65>03/05", select.TextScrews.text);
        Assert.False(select.TimeGoalDoneObject.activeSelf);
        Keys(KeyCode.LeftArrow);
        Assert.True(select.TimeGoalDoneObject.activeSelf);
        Assert.True(select.ScrewsGoalDoneObject.activeSelf);

        Assert.True(select.TrophiesCompletionHeader.activeSelf);
        // R cycles the stats panel: one press gives 2, and once leaderboards are initialised two
        // more presses give 1, which shows the leaderboards and hides the trophy header.
        Press(KeyCode.R, 3);
        Assert.Equal(2, Slots[0].DisplayedStats);
        main.LeaderboardsInstance.SystemInitialized = true;
        Keys(KeyCode.R, KeyCode.R);
        Assert.Equal(1, Slots[0].DisplayedStats);
        Assert.True(select.Leaderboards.activeSelf);
        Assert.False(select.TrophiesCompletionHeader.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LevelSelectWrapsAShortLastRowAndBearsLosingFocus()
    {
        Load("LevelW1S2");
        Resume();
        // With 51 levels the last row runs from index 39 to 50, one short of a full row, and Right
        // from its last button wraps to 39.
        Main.Get().LevelSelectInstance.MaxLevels = 51;
        Menu_LevelSelect select = OpenLevelSelect();
        select.UnlockAll();
        Frames(2);
        Menu_LevelSelectButton[] buttons = LevelButtons(select);
        Assert.Same(buttons[39].LevelButton, buttons[50].LevelButton.navigation.selectOnRight);
        // Clearing the selection must not throw on the frames that follow.
        EventSystem.current.SetSelectedGameObject(null);
        Frames(2);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void UnlockAllOpensEveryLevelAndAbility()
    {
        Main main = Load("LevelW1S2");
        Resume();
        Menu_LevelSelect select = OpenLevelSelect();
        // Unlocking sets HighestLevel to the final level with a 90-second record for it, enables
        // every ability, stores AbilityEnergy as a custom flag and focuses the first button, First
        // Steps.
        select.UnlockAll();
        Frames(2);
        Menu_LevelSelectButton[] buttons = LevelButtons(select);
        Assert.Equal(52, buttons.Length);
        Assert.All(buttons, b => Assert.True(b.LevelButton.gameObject.activeSelf));
        Assert.Equal("LevelMoonBossFight", Slots[0].HighestLevel);
        Assert.Equal(90f, Slots[0].LevelStates.Single(s => s.LevelName == "LevelMoonBossFight").FinishedTime);
        Player player = Player.Get();
        Assert.True(player.AbilityDoubleJump && player.AbilityDash && player.AbilityExtraJump && player.AbilityWallSlide && player.AbilityEnergy);
        Assert.True(SaveManager.Instance.GetCustomFlagBool("AbilityEnergy"));
        Assert.Same(buttons[0].LevelButton.gameObject, Focus);
        Assert.Equal("First Steps", select.TextLevelName.text);
        Assert.Empty(Host.Exceptions);
    }
}
