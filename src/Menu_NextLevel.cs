/*
 * Shows the end-of-level reward panel and turns its buttons into the next step: going on,
 * restarting, or opening level selection. ShowReward decides which buttons appear, based on the
 * save slot's difficulty, whether the last entry in Main's level list has a save id, and whether
 * the current level is the moon boss fight. Each exit path clears Main's IsInSubMenu and
 * CancelWasPressed and disables the buttons before handing control back to Main. Update polls for
 * cancel or restart input while the panel is active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Menu_NextLevel : MonoBehaviour
{

    public Button[] Buttons;
    public TextMeshProUGUI RestartText;
    public TextMeshProUGUI LevelsText;
    public TextMeshProUGUI NextText;
    Transform PlayerPosition;
    public void ShowReward(Transform where)
    {

        Main.Get().BubbleManagerInstance.DisableButtonInfo(); //Don't show icons when displaying rewards, it does not fit with the scene

        Main.Get().IsInSubMenu = true;
        this.gameObject.SetActive(true);

        // Non-negative means the last level in the list has a save id. That result, or a
        // difficulty below 1, unlocks the full button set here and the quick restart in
        // GetControls.
        int Level = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[Main.Get().LevelNames.Count - 1]);

        if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty < 1 || Level >= 0)
        {
            if (Main.Get().LevelNames[Main.Get().ActualLevelId] == "LevelMoonBossFight")
            {
                // Hides every button first, so only the first two come back on this level.
                ShowButtons(false);
                Buttons[0].gameObject.SetActive(true);
                Buttons[1].gameObject.SetActive(true);
                Buttons[0].interactable = true;
                Buttons[1].interactable = true;
            }
            else
            {
                ShowButtons(true);
                ActivateButtons(true);
            }

        }
        else
        {
            // Otherwise only Buttons[0] is offered.
            ShowButtons(false);
            Buttons[0].gameObject.SetActive(true);
            Buttons[0].interactable = true;
        }


        if (Main.Get().LevelNames[Main.Get().ActualLevelId] == "LevelMoonBossFight")
        {
            NextText.text = Localization.Instance.GetText("endlevel_end");
        }
        else
        {
            NextText.text = Localization.Instance.GetText("endlevel_next");
        }
        // Buttons[0] is active in every branch, so it is always a valid selection target.
        Main.Get().SelectButton(Buttons[0].gameObject);

        PlayerPosition = where;

    }

    void ActivateButtons(bool active)
    {

        for (int q = 0; q < Buttons.Length; q++)

        {
            Buttons[q].interactable = active;
        }
    }

    void ShowButtons(bool show)
    {
        for (int q = 0; q < Buttons.Length; q++)

        {
            Buttons[q].gameObject.SetActive(show);
        }
    }

    private void Update()
    {
        GetControls();
    }

    public void StartNextLevel()
    {
        // If the scene has an outro sequence, it takes over and no next level is loaded. The panel
        // and the in-game bar are just hidden.
        Sequence_Outro seq = FindObjectOfType<Sequence_Outro>();
        if (seq != null)
        {
            seq.LaunchOutro();
            Main.Get().IsInSubMenu = false;
            Main.Get().CancelWasPressed = false;
            ActivateButtons(false);
            this.gameObject.SetActive(false);
            Main.Get().IngameBarInstance.ShowBar(false);
            return;
        }

        Main.Get().LevelCutsceneWasPlayed = false;
        Main.Get().IsInSubMenu = false;
        Main.Get().CancelWasPressed = false;
        ActivateButtons(false);
        Main.Get().StartNextLevel(Main.Get().MainCamera.transform);
    }
    public void RestartLevel()
    {
        Main.Get().IsInSubMenu = false;
        Main.Get().CancelWasPressed = false;
        ActivateButtons(false);
        // Steps the id back before calling the same StartNextLevel path used for going on, so the
        // call lands on the current level again.
        Main.Get().ActualLevelId--;
        Main.Get().StartNextLevel(Main.Get().MainCamera.transform);
    }

    public void ShowLevelSelection()
    {
        Main.Get().IsInSubMenu = false;
        Main.Get().CancelWasPressed = false;
        ActivateButtons(false);
        this.gameObject.SetActive(false);
        Main.Get().LevelSelectInstance.ShowLevelSelect(MenuType.ID.levelSelectReward);
    }


    /// <summary>
    /// Cancel or the restart action restarts only under the same condition that enables the full
    /// menu in ShowReward. RestartLevel then clears CancelWasPressed.
    /// </summary>
    void GetControls()
    {
        //Restart from reward scene simply restarts the level
        if (Main.Get().CancelWasPressed || Main.Get().InputAdapter.actions.RestartLevel.WasPressed)
        {
            int Level = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[Main.Get().LevelNames.Count - 1]);
            if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].Difficulty < 1 || Level >= 0)
            { 
               
                Helper.Log("Quick restart from reward screen");
                RestartLevel();
            }

            
        }
    }
}
