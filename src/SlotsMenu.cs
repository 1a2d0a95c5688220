/*
 * Save slot menu that fills each slot's texts from SaveManager state and sends picks, deletes and
 * cancel either to confirmation dialogs or straight into the game. ShowSaveSlots is the entry
 * point, as it refreshes the texts and selects the current slot's button. Every frame the menu
 * polls for cancel and refreshes a controller hint.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SlotsMenu : MonoBehaviour
{
    /*
     * Object references - set in Unity
     */
    public TextMeshProUGUI[] TextTime;
    public TextMeshProUGUI[] Caption;
    public Button[] SlotButton;
    public Button[] DeleteButton;
    public Button ButtonCancel;
    public TextMeshProUGUI ControllerInfoText;
    public Animator InfoAnimator;

    private void UpdateControllerText()
    {
        // A device named "None" counts as no gamepad in use; the hint then names the single known
        // device, shows a general text for several, or another text for none.
        if(InControl.InputManager.ActiveDevice.Name == "None")
        {
            InfoAnimator.SetBool("Shown", true);
            if (Main.Get().DeviceNames.Count == 1)
            {
                ControllerInfoText.text = string.Format(Localization.Instance.GetText("gamepad1"), Main.Get().DeviceNames[0]);
            }
            else if(Main.Get().DeviceNames.Count > 1)
            {
                ControllerInfoText.text = Localization.Instance.GetText("gamepad2");
            }
            else
            {
                ControllerInfoText.text = Localization.Instance.GetText("gamepad3");
            }
        }
        else
        {
            InfoAnimator.SetBool("Shown", false);
        }
    }

    private void Update()
    {
        GetControls();
        UpdateControllerText();
    }

    public void ShowSaveSlots()
    {
        gameObject.SetActive(true);
        InitMenu();
        Main.Get().SelectButton(SlotButton[SaveManager.Instance.ActualSaveSlot].gameObject);
    }

    public void InitMenu()
    {
        for (int i = 0; i < SaveManager.Instance.State.Slots.Length; i++)
        {
            if(SaveManager.Instance.State.Slots[i].IsSaved)
            {
                // Shown level is the slot's highest one, or the next active one past "Empty" entries.
                int NumberOfNextLevelAfterHighest = Main.Get().FindNextActiveLevel(Main.Get().GetLevelID(SaveManager.Instance.State.Slots[i].HighestLevel));

                float Completion = Helper.GetCompletion(i);
                // The difficulty key is offset from 12: a slot with Difficulty 0 reads "conf13"
                // and Difficulty 1 reads "conf14".
                TextTime[i].text = Localization.Instance.GetText("conf15") + "-" + Localization.Instance.GetText("conf" + (12 + SaveManager.Instance.State.Slots[i].Difficulty + 1));
                // Clamps the shown level to the last index in LevelNames when the next level lies
                // past the end.
                if(NumberOfNextLevelAfterHighest > Main.Get().LevelNames.Count - 1)
                {
                    Caption[i].text = string.Format(Localization.Instance.GetText("save2"), Main.Get().LevelNames.Count - 1, Mathf.Round(Completion));
                }
                else
                {
                    Caption[i].text = string.Format(Localization.Instance.GetText("save2"), NumberOfNextLevelAfterHighest, Mathf.Round(Completion));
                }
                DeleteButton[i].gameObject.SetActive(true);
            }
            else
            {
                TextTime[i].text = "";
                Caption[i].text = Localization.Instance.GetText("save3");
                DeleteButton[i].gameObject.SetActive(false);
            }
        }
    }

    public void CloseSlotsMenu()
    {
        // Closing resets the chosen slot to 0 before returning to the main menu.
        SaveManager.Instance.ActualSaveSlot = 0;
        gameObject.SetActive(false);
        Main.Get().MainMenuInstance.ShowMenu(MenuType.ID.MainMenuDefault);
        Main.Get().CloseButtonSound();
    }

    public void DeleteSlot(int slot)
    {
        // The slot is stored before the ConfirmSlotDelete dialog opens; this method deletes
        // nothing itself.
        SaveManager.Instance.ActualSaveSlot = slot;
        gameObject.SetActive(false);

        Main.Get().ConfirmationDialogInstance.ShowDialog(MenuType.ID.ConfirmSlotDelete);
    }

    public void StartGame(int slot)
    {
        SaveManager.Instance.ActualSaveSlot = slot;

        // An empty slot asks for a difficulty first.
        if (!SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].IsSaved)
        {
            gameObject.SetActive(false);

            Main.Get().ConfirmationDialogInstance.ShowDialog(MenuType.ID.PickDifficulty);
        }
        else
        {
            int FirstLevelSaveId = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[1]);
            int LastLevelSaveId = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[Main.Get().LevelNames.Count - 1]);
            // && binds tighter than ||, so the story dialog opens when the first level has a
            // finished-level save ID at difficulty 0 or below, or when the last level has one at
            // any difficulty; otherwise the highest level starts directly.
            if (FirstLevelSaveId >= 0 && SaveManager.Instance.State.Slots[slot].Difficulty < 1 || LastLevelSaveId >= 0)
            {
                gameObject.SetActive(false);

                Main.Get().ConfirmationDialogInstance.ShowDialog(MenuType.ID.ContinueStory);
            }
            else
            {
                Main.Get().StartHighestLevel();
            }
        }
    }

    private void GetControls()
    {
        if (Main.Get().CancelWasPressed)
        {
            // The flag is cleared before closing so the same press is not handled again.
            Main.Get().CancelWasPressed = false;
            CloseSlotsMenu();
        }
    }
}
