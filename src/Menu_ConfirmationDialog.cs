/*
 * One dialog object serves several menus: slot deletion, quitting, the pause menu, continuing the
 * story, choosing difficulty and the game-over summary. ShowDialog records the menu id in
 * ActualMenuId and hides the optional note and stats widgets. It then calls ShowButtons to
 * activate and link the needed number of buttons, and fills in localized texts. PressButton later
 * branches on the same ActualMenuId, and for the pause menu on the same difficulty and level
 * tests, so a button index means what ShowDialog labelled it. Update turns a pending cancel into a
 * button press through GetControls and, while choosing difficulty, keeps the note in step with the
 * focused button.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class Menu_ConfirmationDialog : MonoBehaviour
{
    /// <summary>
    /// Buttons and ButtonTexts are indexed together, and ShowButtons uses only the first count
    /// entries. The six-button pause layout reads index 5, so both arrays need at least six
    /// entries.
    /// </summary>
    public Button[] Buttons;
    public TextMeshProUGUI TextQuestion;
    public TextMeshProUGUI[] ButtonTexts;
    public TextMeshProUGUI Note;
    public GameObject NoteContainer;

    /// <summary>
    /// TimeCap, Timevalue, CompCap and CompValue are hidden on every ShowDialog call and shown
    /// again only by the GameOver branch.
    /// </summary>
    public TextMeshProUGUI TimeCap;
    public TextMeshProUGUI Timevalue;
    public TextMeshProUGUI CompCap;
    public TextMeshProUGUI CompValue;
    public TextMeshProUGUI ScoreValue;

    public GameObject GameOverContainer;

    /// <summary>
    /// ShowDialog sets this, and Update, PressButton and GetControls read it to decide what every
    /// button and cancel press does.
    /// </summary>
    public MenuType.ID ActualMenuId;

    void Start()
    {

    }

    void Update()
    {
        // Cancel is handled first. If it switches the dialog to the pause menu, ActualMenuId no
        // longer equals PickDifficulty, so the note refresh below is skipped for this frame.
        GetControls();
        if (ActualMenuId == MenuType.ID.PickDifficulty)
        {
            // The note follows whichever button currently has UI focus, read from the event system
            // each frame.
            string SelectedButtonName = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name;
            // Outside the main menu the third button leads back to the pause menu instead of
            // choosing a difficulty, so it gets no description.
            if (!Main.Get().IsInMainMenu && SelectedButtonName == "Button3")
            {
                Note.text = "";
            }
            else
            {
                // The text key is "diff" plus the last character of the focused button's name, so
                // "Button2" gives "diff2".
                Note.text = Localization.Instance.GetText("diff" + SelectedButtonName[SelectedButtonName.Length - 1]);
            }
        }
    }

    /// <summary>
    /// Activates the first count buttons and hides the rest, then links the first and last visible
    /// buttons so keyboard or pad navigation wraps around.
    /// </summary>
    void ShowButtons(int count)
    {
        // Visible buttons start with automatic navigation. Their CloseButton flag is reset so a
        // value set by an earlier layout does not carry over; ShowDialog sets it again where
        // needed.
        Navigation NoConnect = new Navigation();
        NoConnect.mode = Navigation.Mode.Automatic;
        for (int i = 0; i < count; i++)
        {
            Buttons[i].gameObject.SetActive(true);
            Buttons[i].navigation = NoConnect;
            Buttons[i].GetComponent<DelayedOnClick>().CloseButton = false;
        }
        for (int i = count; i < Buttons.Length; i++)
        {
            Buttons[i].gameObject.SetActive(false);
        }

        // Only the two end buttons get explicit links; middle buttons keep automatic navigation.
        // With count 3, button 0 goes up to button 2 and down to button 1, and button 2 goes up to
        // button 1 and down to button 0.
        if (count > 1)
        {
            Navigation Connect = new Navigation();
            Connect.mode = Navigation.Mode.Explicit;
            Connect.selectOnUp = Buttons[count - 1];
            Connect.selectOnDown = Buttons[1];
            Buttons[0].navigation = Connect;

            // Navigation is a struct, so Buttons[0] already holds its own copy and changing
            // Connect here affects only the last button. With count 2, both links of each button
            // point at the other one.
            Connect.selectOnUp = Buttons[count - 2];
            Connect.selectOnDown = Buttons[0];
            Buttons[count - 1].navigation = Connect;
        }
    }

    /// <summary>
    /// PressButton can call this while the dialog is already open, for example when moving between
    /// the pause and difficulty menus. Every call resets focus and the optional widgets before
    /// building the new layout.
    /// </summary>
    public void ShowDialog(MenuType.ID id)
    {
        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Main.Get().IsInSubMenu = true;

        Helper.Log("Showing Confirmation dialog: " + id);
        // Clears a pending cancel so the next Update does not treat a press made before opening as
        // a cancel of this dialog.
        Main.Get().CancelWasPressed = false;
        gameObject.SetActive(true);

        ActualMenuId = id;

        // Default focus; the PickDifficulty branch overrides it below.
        Main.Get().SelectButton(Buttons[0].gameObject);      //Selecting first button

        // The note, stats and game-over panel are hidden for every layout and re-enabled only by
        // the branches that use them.
        Note.gameObject.SetActive(false);
        NoteContainer.gameObject.SetActive(false);

        TimeCap.gameObject.SetActive(false);
        Timevalue.gameObject.SetActive(false);
        CompCap.gameObject.SetActive(false);
        CompValue.gameObject.SetActive(false);
        GameOverContainer.gameObject.SetActive(false);


        if (ActualMenuId == MenuType.ID.ConfirmSlotDelete)
        {
            ShowButtons(2);
            TextQuestion.text = Localization.Instance.GetText("conf1");
            ButtonTexts[0].text = Localization.Instance.GetText("conf2");
            ButtonTexts[1].text = Localization.Instance.GetText("conf3");
        }
        else if (ActualMenuId == MenuType.ID.QuitGame || ActualMenuId == MenuType.ID.QuitGameInside)
        {
            ShowButtons(2);
            TextQuestion.text = Localization.Instance.GetText("conf4");
            ButtonTexts[0].text = Localization.Instance.GetText("conf2");
            ButtonTexts[1].text = Localization.Instance.GetText("conf3");

            // The CloseButton flag goes on button 0 here, as in the pause and game-over layouts;
            // ContinueStory sets it on button 2 instead.
            Buttons[0].GetComponent<DelayedOnClick>().CloseButton = true;
        }
        else if (ActualMenuId == MenuType.ID.GamePause)
        {
            // There are three pause layouts. Six buttons appear when the slot's difficulty is
            // below 1 and the level id is above 0, three when the level id is 0 or less, and four
            // otherwise. PressButton repeats these exact tests, so changing one requires changing
            // the other.
            if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty < 1 && Main.Get().ActualLevelId > 0)
            {
                ShowButtons(6);
                TextQuestion.text = Localization.Instance.GetText("conf5");
                ButtonTexts[0].text = Localization.Instance.GetText("conf6");
                ButtonTexts[1].text = Localization.Instance.GetText("conf16");
                ButtonTexts[2].text = Localization.Instance.GetText("conf8");
                ButtonTexts[3].text = Localization.Instance.GetText("conf11b");
                ButtonTexts[4].text = Localization.Instance.GetText("m2");
                ButtonTexts[5].text = Localization.Instance.GetText("conf7");

                Buttons[0].GetComponent<DelayedOnClick>().CloseButton = true;
            }
            else if (Main.Get().ActualLevelId <= 0)
            {
                ShowButtons(3);
                TextQuestion.text = Localization.Instance.GetText("conf5");
                ButtonTexts[0].text = Localization.Instance.GetText("conf6");
                ButtonTexts[1].text = Localization.Instance.GetText("m2");
                ButtonTexts[2].text = Localization.Instance.GetText("conf7");

                Buttons[0].GetComponent<DelayedOnClick>().CloseButton = true;
            }
            else
            {
                // Reached only when the difficulty is 1 or more and the level id is positive; this
                // layout lacks the second and third buttons of the six-button one.
                ShowButtons(4);
                TextQuestion.text = Localization.Instance.GetText("conf5");
                ButtonTexts[0].text = Localization.Instance.GetText("conf6");
                ButtonTexts[1].text = Localization.Instance.GetText("conf11b");
                ButtonTexts[2].text = Localization.Instance.GetText("m2");
                ButtonTexts[3].text = Localization.Instance.GetText("conf7");

                Buttons[0].GetComponent<DelayedOnClick>().CloseButton = true;
            }
        }
        else if (ActualMenuId == MenuType.ID.ContinueStory)
        {
            ShowButtons(3);
            TextQuestion.text = Localization.Instance.GetText("conf9");
            ButtonTexts[0].text = Localization.Instance.GetText("conf10");
            ButtonTexts[1].text = Localization.Instance.GetText("conf8");
            ButtonTexts[2].text = Localization.Instance.GetText("o8");

            Buttons[2].GetComponent<DelayedOnClick>().CloseButton = true;
        }
        else if (ActualMenuId == MenuType.ID.PickDifficulty)
        {
            ShowButtons(3);
            TextQuestion.text = Localization.Instance.GetText("conf11");
            ButtonTexts[0].text = Localization.Instance.GetText("conf12");
            ButtonTexts[1].text = Localization.Instance.GetText("conf13");
            // In the main menu the third button stores a third difficulty; elsewhere PressButton
            // treats it as a back button.
            if (Main.Get().IsInMainMenu)
            {
                ButtonTexts[2].text = Localization.Instance.GetText("conf14");
            }
            else
            {
                ButtonTexts[2].text = Localization.Instance.GetText("o8");
            }

            Note.gameObject.SetActive(true);
            NoteContainer.gameObject.SetActive(true);
            // Focus starts on the slot's current choice: a difficulty below 0 selects button 0,
            // anything else selects button 1. The note text set here is replaced on the next
            // Update by the text for the focused button.
            if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty < 0)
            {
                Note.text = Localization.Instance.GetText("diff1");
                Main.Get().SelectButton(Buttons[0].gameObject);
            }
            else
            {
                Note.text = Localization.Instance.GetText("diff2");
                Main.Get().SelectButton(Buttons[1].gameObject);
            }
        }
        else if (ActualMenuId == MenuType.ID.GameOver)
        {
            ShowButtons(1);
            TextQuestion.text = Localization.Instance.GetText("gameover1");
            ButtonTexts[0].text = Localization.Instance.GetText("backmenu");
            Buttons[0].GetComponent<DelayedOnClick>().CloseButton = true;

            Note.gameObject.SetActive(true);
            NoteContainer.gameObject.SetActive(true);
            Note.text = Localization.Instance.GetText("gameover4");

            TimeCap.gameObject.SetActive(true);
            Timevalue.gameObject.SetActive(true);
            CompCap.gameObject.SetActive(true);
            CompValue.gameObject.SetActive(true);
            GameOverContainer.gameObject.SetActive(true);
            TimeCap.text = Localization.Instance.GetText("gameover2");
            CompCap.text = Localization.Instance.GetText("gameover3");
            ScoreValue.text = Helper.GetTotalScore() + "";
            // Completion and playing time are read before ResetSlot at the end of this branch, so
            // the summary shows the finished run.
            int Compl = Helper.GetCompletion(SaveManager.Instance.ActualSaveSlot);
            CompValue.text = Compl + "%";
            float time = SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].PlayingTime;
            // For example, 125.7 seconds gives minutes 2 and seconds floor(5.7) = 5, each with the
            // plural word; the singular word is used only for exactly 1.
            int minutes = Mathf.FloorToInt(time / 60F);
            int seconds = Mathf.FloorToInt(time - minutes * 60);
            string MinuteText;
            if (minutes == 1)
            {
                MinuteText = Localization.Instance.GetText("minute");
            }
            else
            {
                MinuteText = Localization.Instance.GetText("minutes");
            }
            string SecondText;
            if (seconds == 1)
            {
                SecondText = Localization.Instance.GetText("second");
            }
            else
            {
                SecondText = Localization.Instance.GetText("seconds");
            }
            Timevalue.text = minutes + " " + MinuteText + " " + Localization.Instance.GetText("and") + " " + seconds + " " + SecondText;

            // The save slot is cleared as soon as the game-over screen is shown, before any button
            // is pressed.
            SaveManager.Instance.ResetSlot(SaveManager.Instance.ActualSaveSlot);
        }
    }

    /// <summary>
    /// Button indices count from the top of the current layout, so they must match the order of
    /// texts ShowDialog set for ActualMenuId.
    /// </summary>
    public void PressButton(int buttonOrder)
    {
        Main.Get().CancelWasPressed = false;

        if (ActualMenuId == MenuType.ID.ConfirmSlotDelete)
        {
            if (buttonOrder == 0)
            {
                // Button 0 returns to the slot list without changes; only button 1 resets the
                // slot.
                Main.Get().SaveSlotsInstance.ShowSaveSlots();
                gameObject.SetActive(false);
            }
            else if (buttonOrder == 1)
            {
                SaveManager.Instance.ResetSlot(SaveManager.Instance.ActualSaveSlot);

                Main.Get().SaveSlotsInstance.ShowSaveSlots();
                gameObject.SetActive(false);
            }
        }
        else if (ActualMenuId == MenuType.ID.QuitGame)
        {
            if (buttonOrder == 0)
            {
                Main.Get().MainMenuInstance.ShowMenu(MenuType.ID.MainMenu);
                gameObject.SetActive(false);
				Main.Get ().CloseButtonSound ();
            }
            else if (buttonOrder == 1)
            {
                Application.Quit();
            }
        }
        else if (ActualMenuId == MenuType.ID.QuitGameInside)
        {
            if (buttonOrder == 0)
            {
                // This dialog is reused for the pause menu, so it is closed before it reopens.
                gameObject.SetActive(false);
                Main.Get().ConfirmationDialogInstance.ShowDialog(MenuType.ID.GamePause);
				Main.Get ().CloseButtonSound ();
            }
            else if (buttonOrder == 1)
            {
                Application.Quit();
            }
        }
        else if (ActualMenuId == MenuType.ID.GamePause)
        {
            // These are the same tests as in ShowDialog, so each index here matches the label
            // shown there.
            if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty < 1 && Main.Get().ActualLevelId > 0)
            {
                if (buttonOrder == 0)
                {
                    Main.Get().PauseGame(false);
                    Main.Get().IsInSubMenu = false;
                    gameObject.SetActive(false);
					Main.Get ().CloseButtonSound ();
                }
                else if (buttonOrder == 1)
                {
                    // The level id is stepped back by one before StartNextLevel is called; the
                    // in-game difficulty path below does the same.
                    Main.Get().ActualLevelId--;
                    Main.Get().StartNextLevel(Main.Get().MainCamera.transform);
                }
                else if (buttonOrder == 2)
                {
                    Main.Get().LevelSelectInstance.ShowLevelSelect(MenuType.ID.levelSelectInGame);
                    gameObject.SetActive(false);
                }
                else if (buttonOrder == 3)
                {
                    // Reopens this same dialog as the difficulty picker, whose back button returns
                    // here through ShowDialog(GamePause).
                    ShowDialog(MenuType.ID.PickDifficulty);
                }
                else if (buttonOrder == 4)
                {
                    Main.Get().SettingsInstance.ShowSettings(MenuType.ID.OptionsGame);
                    gameObject.SetActive(false);
                }
                else if (buttonOrder == 5)
                {
                    Main.Get().QuitLevel();
                }
            }
            else if (Main.Get().ActualLevelId <= 0)
            {
                if (buttonOrder == 0)
                {
                    Main.Get().PauseGame(false);
                    Main.Get().IsInSubMenu = false;
                    gameObject.SetActive(false);
					Main.Get ().CloseButtonSound ();
                }
                else if (buttonOrder == 1)
                {
                    Main.Get().SettingsInstance.ShowSettings(MenuType.ID.OptionsGame);
                    gameObject.SetActive(false);
                }
                else if (buttonOrder == 2)
                {
                    Main.Get().QuitLevel();
                }
            }
            else
            {
                if (buttonOrder == 0)
                {
                    Main.Get().PauseGame(false);
                    Main.Get().IsInSubMenu = false;
                    gameObject.SetActive(false);
					Main.Get ().CloseButtonSound ();
                }
                else if (buttonOrder == 1)
                {
                    ShowDialog(MenuType.ID.PickDifficulty);
                }
                else if (buttonOrder == 2)
                {
                    Main.Get().SettingsInstance.ShowSettings(MenuType.ID.OptionsGame);
                    gameObject.SetActive(false);
                }
                else if (buttonOrder == 3)
                {
                    Main.Get().QuitLevel();
                }
            }
        }
        else if (ActualMenuId == MenuType.ID.ContinueStory)
        {
            if (buttonOrder == 0)
            {
                // Both story choices submit the floored total score to the leaderboard before
                // moving on.
                Main.Get().LeaderboardsInstance.UpdateScore(Mathf.FloorToInt(Helper.GetTotalScore()));
                Main.Get().StartHighestLevel();
            }
            else if (buttonOrder == 1)
            {
                Main.Get().LeaderboardsInstance.UpdateScore(Mathf.FloorToInt(Helper.GetTotalScore()));
                Main.Get().LevelSelectInstance.ShowLevelSelect(MenuType.ID.levelSelectReward);
                gameObject.SetActive(false);
            }
            else if (buttonOrder == 2)
            {
                Main.Get().SaveSlotsInstance.ShowSaveSlots();
                gameObject.SetActive(false);
				Main.Get ().CloseButtonSound ();
            }
        }
        else if (ActualMenuId == MenuType.ID.PickDifficulty)
        {
            // Button 0 stores difficulty -1 and button 1 stores 0; button 2 stores 1 only in the
            // main menu.
            int SlotId = SaveManager.Instance.ActualSaveSlot;

            if (buttonOrder == 0)
            {
                SaveManager.Instance.State.Slots[SlotId].Difficulty = -1;
            }
            else if (buttonOrder == 1)
            {
                SaveManager.Instance.State.Slots[SlotId].Difficulty = 0;
            }
            else if (buttonOrder == 2 && Main.Get().IsInMainMenu)
            {
                SaveManager.Instance.State.Slots[SlotId].Difficulty = 1;
            }

            // Outside the main menu, button 2 is the back button: the stored difficulty stays as
            // it was and the pause menu returns.
            if (buttonOrder == 2 && !Main.Get().IsInMainMenu)
            {
                ShowDialog(MenuType.ID.GamePause);
                return;
            }

            // In the main menu a choice starts the level intro. In game, it runs the same
            // decrement and StartNextLevel steps as the pause menu.
            if (Main.Get().IsInMainMenu)
            {
                gameObject.SetActive(false);
                Player.Get().LevelDefinitionScript.GetComponent<Sequence_LevelIntro>().PlayIntro();
            }
            else
            {
                Main.Get().ActualLevelId--;
                Main.Get().StartNextLevel(Main.Get().MainCamera.transform);
            }
        }
        else if (ActualMenuId == MenuType.ID.GameOver)
        {
            if (buttonOrder == 0)
            {
                Main.Get().QuitLevel();
            }
        }
    }

    /// <summary>
    /// Maps a cancel press to the button that backs out of the current layout.
    /// </summary>
    void GetControls()
    {
        if (Main.Get().CancelWasPressed)
        {
            // The flag is consumed before acting, so one press is handled only once.
            Main.Get().CancelWasPressed = false;
            if (ActualMenuId == MenuType.ID.ContinueStory)
            {
                PressButton(2);
            }
            else if (ActualMenuId == MenuType.ID.PickDifficulty)
            {
                // In the main menu, cancel returns straight to the slot list without storing a
                // difficulty, because button 2 there would store difficulty 1.
                if (Main.Get().IsInMainMenu)
                {
                    Main.Get().CancelWasPressed = false;

                    Main.Get().SaveSlotsInstance.ShowSaveSlots();
                    gameObject.SetActive(false);
                }
                else
                {
                    PressButton(2);
                }
            }
            else
            {
                // Every other menu treats cancel as button 0. That resumes from pause, goes back
                // from either quit prompt, keeps the slot when asked to delete it, and leaves the
                // game-over screen.
                PressButton(0);
            }
        }
    }
}
