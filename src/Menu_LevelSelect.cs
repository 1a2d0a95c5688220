using UnityEngine;
using UnityEngine.UI;
using InControl;
using TMPro;
using UnityEngine.EventSystems;

public class Menu_LevelSelect : MonoBehaviour
{
    /// <summary>
    /// Grid width used by GetRow, FindClosest and SetNavigation; with 13 columns, cell 27 sits in
    /// row 2, column 1.
    /// </summary>
    public int NumberOfColumns = 13;
    public int StatsCount = 3;
    public Button ButtonCancel;
    public Button ButtonUnlock;
    public TextMeshProUGUI ButtonCancelText;

    /// <summary>
    /// Records which menu opened this screen; it is set in ShowLevelSelect and read by CloseDialog
    /// and when choosing the cancel caption.
    /// </summary>
    private MenuType.ID ActualMenuId = MenuType.ID.levelSelectInGame;

    public Menu_LevelSelectButton LevelButtonPrefab;
    public Transform ButtonsContainer;
    Menu_LevelSelectButton[] LevelButtonInstances;

    public int MaxLevels = 0;

    /// <summary>
    /// Update compares the current selection with the last level cell whose info was drawn, so
    /// ShowLevelInfo runs only when the selection changes.
    /// </summary>
    GameObject CurrentSelected, LastSelected;

    public TextMeshProUGUI TextLevelName;
    public TextMeshProUGUI TextScrews;
    public TextMeshProUGUI TextTimeGoal;
    public TextMeshProUGUI TextPlayerTime;

    public GameObject ScrewsGoalDoneObject;
    public GameObject TimeGoalDoneObject;
    public GameObject ScrewsIcon;
    public GameObject ScrewsIconDisabled;

    public TextMeshProUGUI CaptionScrews;
    public TextMeshProUGUI TextTotalProgress;

    public TextMeshProUGUI TextTotalScrews;
    public TextMeshProUGUI TextTotalTime;
    public TextMeshProUGUI TextTotalFlawless;
    public TextMeshProUGUI TextTotalFlawlessSilver;
    public GameObject TotalFlawlessSilverGroup;
    public TextMeshProUGUI TextTrophiesCompletionCaption;

    public TextMeshProUGUI TextTotalScoreCaption;
    public TextMeshProUGUI TextStageScoreCaption;
    public TextMeshProUGUI TextTotalScore;
    public TextMeshProUGUI TextStageScore;

    public Color Highlighted;
    public Color Darker;
    public Color Disabled;
    public Color Background;

    public GameObject[] TrophiesStats;

    public GameObject TrophiesCompletionHeader;
    public GameObject Leaderboards;

    public GameObject LeaderboardGlobalSeparator;
    public GameObject LeaderboardFriendsSeparator;
    public LeaderboardRow[] LeaderboardGlobalInstances;
    public LeaderboardRow[] LeaderboardFriendsInstances;

    public Color LeaderboardNameOthers;
    public Color LeaderboardNamePlayer;
    public Color LeaderboardScoreOthers;
    public Color LeaderboardScorePlayer;

    public float LeaderboardUpdateTime = 3.0f;
    float ActualLeaderboardUpdateTime = 0.5f;

    /// <summary>
    /// Decides whether the cancel button and the first row link to ButtonUnlock; InitMenu resets it
    /// to false.
    /// </summary>
    bool CanUnlockAll = false;

    // Start is called before the first frame update
    void Start()
    {
        ActualLeaderboardUpdateTime = 0.5f;
        Main.Get().LeaderboardsInstance.UpdateLeaderboard();
    }

    /// <summary>
    /// Fills the detail panel for a LevelNames index. Stages whose name key is "lEmpty" get the
    /// Background and Disabled colors and the disabled screw icon. With a finished record, time and
    /// screws turn green when the goal is met (time at or below the goal, screws at or above it)
    /// and red otherwise; for example, 7 screws against a goal of 12 shows a red "07/12". Without a
    /// record, dashes are shown and both goal markers are hidden.
    /// </summary>
    void ShowLevelInfo(int level)
    {
        if (level > Main.Get().LevelNames.Count - 1)
        {
            return;
        }

        TextStageScore.text = string.Format("{0:00}", Helper.GetStageScore(level, -1, 0.0f, -1));
        if (Main.Get().StageLocalizedNames[level] == "lEmpty")
        {
            TextLevelName.color = Background;
            CaptionScrews.color = Disabled;
            TextPlayerTime.color = Disabled;
            TextTimeGoal.text = string.Format("{0}: {1}", Localization.Instance.GetText("ls_timetobeat"), Main.Get().IngameBarInstance.getTimeFormated(Main.Get().TimeGoals[level], false));
            TextTimeGoal.color = Disabled;
            ScrewsIconDisabled.SetActive(true);
            ScrewsIcon.SetActive(false);
        }
        else
        {
            TextLevelName.color = Darker;
            CaptionScrews.color = Highlighted;
            TextPlayerTime.color = Highlighted;
            TextTimeGoal.text = string.Format("{0}: <color=#FFDA45>{1}", Localization.Instance.GetText("ls_timetobeat"), Main.Get().IngameBarInstance.getTimeFormated(Main.Get().TimeGoals[level], false));
            TextTimeGoal.color = Highlighted;
            ScrewsIconDisabled.SetActive(false);
            ScrewsIcon.SetActive(true);
        }
        TextLevelName.text = Localization.Instance.GetText(Main.Get().StageLocalizedNames[level]);
        // An empty localized name is replaced by dashes so the label is not blank.
        if (TextLevelName.text == "")
        {
            TextLevelName.text = "---";
        }

        // A negative index means the active slot has no finished record for this stage.
        int Index = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[level]);
        if (Index >= 0)
        {
            string Screws = string.Format("{0:00}/{1:00}", SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Index].CollectedItems, Main.Get().ScrewGoals[level]);
            string Time = Main.Get().IngameBarInstance.getTimeFormated(SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Index].FinishedTime, true);
            if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Index].FinishedTime <= Main.Get().TimeGoals[level])
            {
                Time = "<color=#17FF22>" + Time;
                TimeGoalDoneObject.SetActive(true);
            }
            else
            {
                Time = "<color=#DC4A65>" + Time;
                TimeGoalDoneObject.SetActive(false);
            }

            if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Index].CollectedItems >= Main.Get().ScrewGoals[level])
            {
                Screws = "<color=#17FF22>" + Screws;
                ScrewsGoalDoneObject.SetActive(true);
            }
            else
            {
                Screws = "<color=#DC4A65>" + Screws;
                ScrewsGoalDoneObject.SetActive(false);
            }
            TextScrews.text = Screws;
            TextPlayerTime.text = string.Format("{0}: {1}", Localization.Instance.GetText("ls_playertime"), Time);
        }
        else
        {
            TextScrews.text = "<color=#2a354d>--/" + string.Format("{0:00}", Main.Get().ScrewGoals[level]);
            TextPlayerTime.text = string.Format("{0}: {1}", Localization.Instance.GetText("ls_playertime"), "<color=#2a354d>--:--.--");
            TimeGoalDoneObject.SetActive(false);
            ScrewsGoalDoneObject.SetActive(false);
        }
    }

    public void UpdateLeaderboard()
    {
    }

    // Update is called once per frame
    void Update()
    {
        UpdateLeaderboard();

        GetControls();

        // Only objects carrying Menu_LevelSelectButtonHighlight count as level cells, so selecting
        // the cancel or unlock button keeps the last level's info and leaves LastSelected
        // unchanged.
        CurrentSelected = EventSystem.current.currentSelectedGameObject;
        if (CurrentSelected != null && CurrentSelected != LastSelected)
        {
            Menu_LevelSelectButtonHighlight Highlighter = CurrentSelected.GetComponent<Menu_LevelSelectButtonHighlight>();
            if (Highlighter != null)
            {
                ShowLevelInfo(Highlighter.GetLevel());
                LastSelected = CurrentSelected;
            }
        }
    }

    /// <summary>
    /// Opens the screen for the given menu id. InitMenu must rebuild the grid before a cell is
    /// selected, because the old cells are replaced. The start cell is
    /// FindNextActiveLevel(ActualLevelId) - 1, clamped to valid LevelNames indexes. Cell
    /// HighestLevel shows stage HighestLevel + 1, which is why that value is passed to
    /// ShowLevelInfo.
    /// </summary>
    public void ShowLevelSelect(MenuType.ID id)
    {
        ActualMenuId = id;

        gameObject.SetActive(true);

        Main.Get().LeaderboardsInstance.UpdateScore(Mathf.FloorToInt(Helper.GetTotalScore()));
        ActualLeaderboardUpdateTime = LeaderboardUpdateTime;

        InitMenu();

        Main.Get().BubbleManagerInstance.EnableButtonInfoText(8, "hintButton_Statistics");

        //Set high light to highest level
        int HighestLevel = Main.Get().FindNextActiveLevel(Main.Get().ActualLevelId) - 1;
        if (HighestLevel < 0)
        {
            HighestLevel = 0;
        }
        if (HighestLevel > Main.Get().LevelNames.Count - 1)
        {
            HighestLevel = Main.Get().LevelNames.Count - 1;
        }

        Main.Get().SelectButton(LevelButtonInstances[HighestLevel].LevelButton.gameObject);
        // Setting both fields to the chosen cell keeps Update from redrawing the same info on the
        // next frame.
        CurrentSelected = LevelButtonInstances[HighestLevel].LevelButton.gameObject;
        LastSelected = LevelButtonInstances[HighestLevel].LevelButton.gameObject;

        ShowLevelInfo(HighestLevel + 1);

        // In reward mode, closing quits the level, so its cancel caption differs from the in-game
        // one, where closing returns to the pause dialog.
        if (ActualMenuId == MenuType.ID.levelSelectReward)
        {
            ButtonCancelText.text = Localization.Instance.GetText("conf7");
        }
        else
        {
            ButtonCancelText.text = Localization.Instance.GetText("o8");
        }

        // Show the total part
        string LevelCount = string.Format("{0:00}", Helper.GetAllLevelsCount());

        TextTotalScrews.text = Helper.GetScrewsFormated(Helper.GetCollectedScrews(SaveManager.Instance.ActualSaveSlot), Helper.GetAllScrews(SaveManager.Instance.ActualSaveSlot), "{0:0000}");
        // Counts are padded to two digits; for example, 5 time trophies out of 40 stages reads
        // "05/40".
        TextTotalTime.text = string.Format("{0:00}", Helper.GetTimeTrophies(SaveManager.Instance.ActualSaveSlot)) + "/" + LevelCount;
        TextTotalFlawless.text = string.Format("{0:00}", Helper.GetFlawlessRuns(SaveManager.Instance.ActualSaveSlot)) + "/" + LevelCount;
        TextTotalFlawlessSilver.text = string.Format("{0:00}", Helper.GetFlawlessSilver(SaveManager.Instance.ActualSaveSlot)) + "/" + LevelCount; 
        // The silver flawless total is shown only for slots whose Difficulty is -1.
        if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty == -1)
        {
            TotalFlawlessSilverGroup.SetActive(true);
        }
        else
        {
            TotalFlawlessSilverGroup.SetActive(false);
        }
        TextTotalProgress.text = string.Format("{0:00}", Helper.GetCompletion(SaveManager.Instance.ActualSaveSlot)) + "%";

        TextTrophiesCompletionCaption.text = Localization.Instance.GetText("ls_trophiescompletion") + ":";
        TextTotalScoreCaption.text = Localization.Instance.GetText("ls_totalscore") + ":";
        TextStageScoreCaption.text = Localization.Instance.GetText("ls_stagescore") + ":";

        TextTotalScore.text = string.Format("{0:00}", Helper.GetTotalScore());

        ResetLeaderboardsVisual();
        DisplayStats();
    }

    /// <summary>
    /// Resets every global and friends row to its rank (index + 1), "---" for name and score, and
    /// the colors used for other players.
    /// </summary>
    void ResetLeaderboardsVisual()
    {
        for (int I = 0; I < LeaderboardGlobalInstances.Length; I++)
        {
            LeaderboardGlobalInstances[I].SetIcon(I);
            LeaderboardGlobalInstances[I].SetRow(I + 1, "---", "---", true);
            LeaderboardGlobalInstances[I].SetRowColor(LeaderboardNameOthers, LeaderboardScoreOthers);
        }

        for (int I = 0; I < LeaderboardFriendsInstances.Length; I++)
        {
            LeaderboardFriendsInstances[I].SetIcon(I);
            LeaderboardFriendsInstances[I].SetRow(I + 1, "---", "---", true);
            LeaderboardFriendsInstances[I].SetRowColor(LeaderboardNameOthers, LeaderboardScoreOthers);
        }
    }

    void DestroyLevelButtons()
    {
        // Skipped on the first build, when the array is still null.
        if (LevelButtonInstances != null)
        {
            for (int I = 0; I < LevelButtonInstances.Length; I++)
            {
                Destroy(LevelButtonInstances[I].gameObject);
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole grid. State codes: 0 empty slot, 1 locked, 2 playable, 3 under
    /// construction. Slots at or past LevelNames.Count - 1 stay 0, and only slots below the id of
    /// the save's HighestLevel (past "Empty" entries) are unlocked: stages 1 to HighestLevel.
    /// </summary>
    void FeedLevelButtons()
    {
        DestroyLevelButtons();
        LevelButtonInstances = new Menu_LevelSelectButton[MaxLevels];

        // For example, if this yields 4, cells 0 to 3 (stages 1 to 4) become playable or under
        // construction, and later cells within the stage list stay locked.
        int HighestLevel = Main.Get().FindNextActiveLevel(Main.Get().GetLevelID(SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].HighestLevel));

        for (int I = 0; I < MaxLevels; I++)
        {
            LevelButtonInstances[I] = Instantiate(LevelButtonPrefab, ButtonsContainer);
            
            int State = 0;
            if (I < Main.Get().LevelNames.Count - 1)
            {
                State = 1;
                int Index = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[I + 1]);
                if (I < HighestLevel)
                {
                    if (Main.Get().LevelNames[I + 1] == "Empty")
                    {
                        State = 3;
                    }
                    else
                    {
                        State = 2;
                    }
                }
            }

            // The animation offset grows with distance from the first cell, counted in rows of 12.
            // Cell 25 gives row 2, column 1, a distance of about 2.24 and a shift of about -0.11,
            // so trophy loops ripple across the grid.
            float Row = Mathf.Floor(I / 12);
            Vector2 Pos = new Vector2(Row, I - (Row * 12));            

            LevelButtonInstances[I].InitButton(I + 1, State, -Pos.magnitude * 0.05f);
        }

        // Navigation is wired only after every cell has set its active state, because FindClosest
        // and the MaxRow scan read activeSelf.
        SetNavigation();
    }

    /// <summary>
    /// Builds explicit navigation. MaxRow is the row of the last cell whose button is active, and
    /// stays 0 if none is. The middle target column is NumberOfColumns / 2 - 1 in integer division,
    /// so column 5 for 13 columns; FindClosest then moves left from there to an active cell.
    /// </summary>
    void SetNavigation()
    {
        // Navigation is a struct, so Nav is reused and each assignment to a navigation property
        // stores the fields set at that moment.
        Navigation Nav = new Navigation();
        Nav.mode = Navigation.Mode.Explicit;
        int MaxRow = 0;
        for (int I = MaxLevels - 1; I >= 0; I--)
        {
            if (LevelButtonInstances[I].LevelButton.gameObject.activeSelf == true)
            {
                MaxRow = GetRow(I);
                break;
            }
        }
        Debug.Log("Found rows: " + MaxRow);

        if (CanUnlockAll == true)
        {
            //Requirements:
            //Exit button from the up must move to the unlock button & vice versa
            Nav.selectOnDown = LevelButtonInstances[FindClosest(NumberOfColumns / 2 - 1)].LevelButton;
            Nav.selectOnUp = ButtonCancel;
            ButtonUnlock.navigation = Nav;

            Nav.selectOnDown = ButtonUnlock;
            // Moving up from cancel lands on the middle of the bottom active row.
            Nav.selectOnUp = LevelButtonInstances[FindClosest(MaxRow * NumberOfColumns + (NumberOfColumns / 2 - 1))].LevelButton;
            ButtonCancel.navigation = Nav;
        }
        else
        {
            //Requirements:
            //Exit button from the up or down must move to the middle less one down
            Nav.selectOnDown = LevelButtonInstances[FindClosest(NumberOfColumns / 2 - 1)].LevelButton;
            Nav.selectOnUp = LevelButtonInstances[FindClosest(MaxRow * NumberOfColumns + (NumberOfColumns / 2 - 1))].LevelButton;
            ButtonCancel.navigation = Nav;
        }

        //Requirements:
        //Left / Right: go to next in the row
        //Down / Up: go to next in the column
        for (int I = 0; I < MaxLevels; I++)
        {
            //Right: see if the next level is still in the row
            if (I + 1 < MaxLevels && GetRow(I) == GetRow(I + 1) && LevelButtonInstances[I + 1].LevelButton.gameObject.activeSelf == true)
            {
                Nav.selectOnRight = LevelButtonInstances[I + 1].LevelButton;
            }
            else
            {
                // At the row's end, or before an inactive cell, Right wraps to the row's first
                // cell, index row * NumberOfColumns.
                Nav.selectOnRight = LevelButtonInstances[(GetRow(I) * NumberOfColumns)].LevelButton;
            }

            //Left: see if previous is still in the row. Escape if its a new level
            if (GetRow(I) == GetRow(I - 1) && LevelButtonInstances[I - 1].LevelButton.gameObject.activeSelf == true)
            {
                Nav.selectOnLeft = LevelButtonInstances[I - 1].LevelButton;
            }
            else
            {
                // The row test above also guards I = 0: GetRow(-1) is -1, so the test fails before
                // index -1 is read. Left then wraps to the closest active cell at or left of the
                // row's last column.
                Nav.selectOnLeft = LevelButtonInstances[(FindClosest((GetRow(I) + 1) * NumberOfColumns - 1))].LevelButton;
            }

            //Down: see if exists. Escape if not - last row
            Nav.selectOnDown = ButtonCancel;
            // If the row below lies past MaxRow, Down stays on ButtonCancel; otherwise it goes to
            // the closest active cell at or left of the same column.
            if (GetRow(I + NumberOfColumns) <= MaxRow)
            {
                Nav.selectOnDown = LevelButtonInstances[FindClosest(I + NumberOfColumns)].LevelButton;
            }

            //Up: see if exists. Escape if not - first row
            if (CanUnlockAll == true)
            {
                Nav.selectOnUp = ButtonUnlock;
            }
            else
            {
                Nav.selectOnUp = ButtonCancel;
            }
            // For first-row cells, I - NumberOfColumns falls in row -1 (for example, I = 5 gives
            // -8), so Up stays on the unlock or cancel button.
            if (GetRow(I - NumberOfColumns) >= 0)
            {
                Nav.selectOnUp = LevelButtonInstances[FindClosest(I - NumberOfColumns)].LevelButton;
            }

            LevelButtonInstances[I].LevelButton.navigation = Nav;
        }
    }

    /// <summary>
    /// Divides as floats and floors, so negative ids give negative rows; with 13 columns, -1 to -13
    /// all map to row -1 instead of truncating to 0.
    /// </summary>
    int GetRow(int id)
    {
        return Mathf.FloorToInt((float)id / (float)NumberOfColumns);
    }

    /// <summary>
    /// Scans from id leftward to the start of its row and returns the first index below MaxLevels
    /// whose button is active. It returns 0 when nothing qualifies, including rows lying wholly
    /// past MaxLevels. With 13 columns, id 31 checks 31 down to 26.
    /// </summary>
    int FindClosest(int id)
    {
        int Row = GetRow(id);
        int Collumn = id - (Row * NumberOfColumns);
        int NewID = 0;
        for (int I = (NumberOfColumns * Row) + Collumn; I >= (NumberOfColumns * Row); I--)
        {
            if (I < MaxLevels && LevelButtonInstances[I].LevelButton.gameObject.activeSelf == true)
            {
                NewID = I;
                break;
            }
        }

        return NewID;
    }

    /// <summary>
    /// Unlock mode is cleared and its button hidden before the rebuild, so SetNavigation links the
    /// grid only to ButtonCancel.
    /// </summary>
    public void InitMenu()
    {
        CanUnlockAll = false;
        ButtonUnlock.gameObject.SetActive(false);

        FeedLevelButtons();
    }

    public void CloseDialog()
    {
        // The hint bubble is cleared and the button sound plays on both paths.
        Main.Get().BubbleManagerInstance.DisableButtonInfo();

        if (ActualMenuId == MenuType.ID.levelSelectReward)
        {
            Main.Get().QuitLevel();
        }
        else
        {
            gameObject.SetActive(false);

            Main.Get().ConfirmationDialogInstance.ShowDialog(MenuType.ID.GamePause);
        }
        Main.Get().CloseButtonSound();
    }

    /// <summary>
    /// Marks the last stage as finished in the active slot, makes it the slot's HighestLevel, and
    /// grants five abilities, both as save flags and on the live Player. It then saves and rebuilds
    /// the grid. An existing record for that stage is replaced by a new one carrying its name,
    /// time, items and flawless flag; otherwise a record with time 90, no items and no flawless run
    /// is appended.
    /// </summary>
    public  void UnlockAll()
    {
        SaveState.LevelState state = new SaveState.LevelState();
        int Index = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[Main.Get().LevelNames.Count - 1]);
        if (Index >= 0)
        {
            state.LevelName = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Index].LevelName;
            state.FinishedTime = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Index].FinishedTime;
            state.CollectedItems = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Index].CollectedItems;
            state.FlawlessRun = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Index].FlawlessRun;

            SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Index] = state;
        }
        else
        {
            state.LevelName = Main.Get().LevelNames[Main.Get().LevelNames.Count - 1];
            state.FinishedTime = 90;
            state.CollectedItems = 0;
            state.FlawlessRun = false;
            SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates.Add(state);
        }
        // Pointing HighestLevel at the last name is what unlocks every cell on the following
        // FeedLevelButtons call.
        SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].HighestLevel = Main.Get().LevelNames[Main.Get().LevelNames.Count - 1];

        SaveManager.Instance.SetCustomFlag("AbilityDoubleJump", true);
        Player.Get().AbilityDoubleJump = true;

        SaveManager.Instance.SetCustomFlag("AbilityDash", true);
        Player.Get().AbilityDash = true;

        SaveManager.Instance.SetCustomFlag("AbilityExtraJump", true);
        Player.Get().AbilityExtraJump = true;

        SaveManager.Instance.SetCustomFlag("AbilityWallSlide", true);
        Player.Get().AbilityWallSlide = true;

        SaveManager.Instance.SetCustomFlag("AbilityEnergy", true);
        Player.Get().AbilityEnergy = true;

        SaveManager.Instance.Save(true);

        FeedLevelButtons();

        // Cell 0 holds stage 1, which matches ShowLevelInfo(1) below; setting both fields keeps
        // Update from redrawing it.
        CurrentSelected = LevelButtonInstances[0].LevelButton.gameObject;
        LastSelected = LevelButtonInstances[0].LevelButton.gameObject;

        ShowLevelInfo(1);

        if (gameObject.activeInHierarchy)
        {
            Main.Get().SelectButton(LevelButtonInstances[0].LevelButton.gameObject);
        }
    }

    void ShowTrophiesStats(bool show)
    {
        for (int I = 0; I < TrophiesStats.Length; I++)
        {
            TrophiesStats[I].SetActive(show);
        }
    }

    /// <summary>
    /// Picks the panel from the slot's DisplayedStats: 0 shows only the trophy header, 1 shows the
    /// leaderboards and completes their achievement each time, and 2 shows the header plus the stat
    /// objects. Other values leave the panel as it is.
    /// </summary>
    void DisplayStats()
    {
        switch (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].DisplayedStats)
        {
            case 0: //trophies
                ShowTrophiesStats(false);
                TrophiesCompletionHeader.SetActive(true);
                Leaderboards.SetActive(false);
                break;
            case 1: //leaderboards
                ShowTrophiesStats(false);
                TrophiesCompletionHeader.SetActive(false);
                Leaderboards.SetActive(true);
                Achievements.CompleteAchievement(Achievements.Stat.ACHIEVEMENT_LEADERBOARDS);
                break;
            case 2: //stats
                ShowTrophiesStats(true);
                TrophiesCompletionHeader.SetActive(true);
                Leaderboards.SetActive(false);
                break;
            default:
                break;
        }
    }

    void GetControls()
    {
        if (Main.Get().CancelWasPressed == true)
        {
            // The shared flag is cleared first so the press is handled only once.
            Main.Get().CancelWasPressed = false;
            CloseDialog();
        }

        if (Main.Get().InputAdapter.actions.RestartLevel.WasPressed)
        {
            Helper.Log("Stats Switched - Leaderboards Initialized:" + Main.Get().LeaderboardsInstance.SystemInitialized.ToString());
            // Without an initialized leaderboard system the step skips the leaderboard view. With
            // StatsCount 3, the view cycles 0, 1, 2, 0 when initialized, and 0, 2, 0 otherwise (2
            // + 2 = 4 wraps to 0). The value lives in the slot's state, so ShowLevelSelect reopens
            // on the same view.
            if (Main.Get().LeaderboardsInstance.SystemInitialized)
            {
                SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].DisplayedStats += 1;
            }
            else
            {
                SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].DisplayedStats += 2;
            }

            if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].DisplayedStats >= StatsCount)
            {
                SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].DisplayedStats = 0;
            }

            DisplayStats();
        }
    }


}
