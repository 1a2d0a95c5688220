/*
 * Builds a display model of the current InControl bindings for nine game actions, draws an icon
 * for each bound key or button under that action's row, and handles rebinding. FeedData rebuilds
 * gameActions as a tree: action, then one preset per binding, then one entry per connected device,
 * or a single entry for a keyboard binding. FilterData marks repeated entries unused, and
 * DisplayButton spawns each remaining icon and stores it back in its entry so BlinkObject can
 * animate it. RedefineKey listens for a press, checks for conflicts with AlreadyUsed, replaces the
 * action's bindings of that source type, and persists everything as one string in PlayerPrefs.
 * After a binding is handled, a half-second timer blocks new listens and closing.
 */
using InControl;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//Manages GamePad and Keyboard keys layout.

public class Menu_RedefineKeys : MonoBehaviour
{
    public Button[] ControlButtons;
    public TextMeshProUGUI[] ControlButtonTexts;
    public ButtonTextures ButtonTexturesInstance;
    public List<GameObject> VisualKeys;
    public GameObject PressKeyPanel;

    public TextMeshProUGUI PressKeyInfo;

    public Animator WarningAnimator;

    /// <summary>
    /// Indexed as [action 0–8][binding index][device index]. It is recreated from scratch on every
    /// FeedData call.
    /// </summary>
    public List<GameAction> gameActions; //Stores data for GameAction, ButtonPreset and AttachedDevicesButton

    public class GameAction
    {
        public List<ButtonPreset> buttonPresets;
    }

    public class ButtonPreset
    {
        public List<AttachedDeviceButton> attachedDevicesButtons;
    }

    public class AttachedDeviceButton
    {
        /// <summary>
        /// Either the keyboard binding name or the device control's handle. DisplayButton and
        /// BlinkObject match on this text.
        /// </summary>
        public string Name;
        /// <summary>
        /// Set by DisplayButton. It stays unassigned for entries that are skipped.
        /// </summary>
        public GameObject gameObject;
        public bool isUsed;
        public bool keyboard;
    }



    MenuType.ID ActualMenuId;

    /// <summary>
    /// The countdown uses unscaled time, so it still runs when the game's time scale is zero.
    /// </summary>
    private void Update()
    {

        actualProtectiveTime -= Time.unscaledDeltaTime;

        if (actualProtectiveTime <= 0)
        {
            actualProtectiveTime = 0;
        }

        GetControls();
    }
    public void ShowDialog(MenuType.ID id)
    {
        Main.Get().IsInSubMenu = true;
        Main.Get().CancelWasPressed = false;
        this.gameObject.SetActive(true);

        // Remembered so CloseDialog can reopen settings with the same menu id.
        ActualMenuId = id;
        Main.Get().SelectButton(ControlButtons[0].gameObject);
        PressKeyPanel.SetActive(false);
        ShowAllVisualButtons();
    }


    public void EraseAllVisualButtons()
    {
        if (VisualKeys != null)
        {
            for (int i = 0; i < VisualKeys.Count; i++)
            {
                Destroy(VisualKeys[i]);
            }
        }
        // Recreated even when it was null, so the instantiate helpers can always append.
        VisualKeys = new List<GameObject>();
    }

    //*******************************************************************

    //Shows all Key icons on the screen.
    public void ShowAllVisualButtons()
    {

        FeedData();

        for (int n = 0; n < gameActions.Count; n++)
        {
            Debug.Log("Game action " + n + " contains " + gameActions[n].buttonPresets.Count + "presets.");
            // Presets run from last to first, so the icon of binding 0 is the last child added
            // under the row.
            for (int i = gameActions[n].buttonPresets.Count - 1; i >= 0; i--)
            {
                Debug.Log("Game action " + n + " with preset " + i + " contains " + gameActions[n].buttonPresets[i].attachedDevicesButtons.Count + " connected devices.");
                for (int j = 0; j < gameActions[n].buttonPresets[i].attachedDevicesButtons.Count; j++)
                {
                    // ControlButtons needs an entry for each of the nine actions.
                    DisplayButton(n, i, j, ControlButtons[n].transform);
                }
            }
        }
    }


    //Delete all unused buttons
    public void FilterData()
    {
        // Within each preset, compares neighbouring device entries. When two in a row have the
        // same name and device kind, the later one is marked unused, so identical devices show one
        // icon. Only adjacent entries are compared: for "A", "A", "B", the second "A" is hidden,
        // but for "A", "B", "A" all three stay.
        for (int i = 0; i < gameActions.Count; i++)
        {
            for (int j = 0; j < gameActions[i].buttonPresets.Count; j++)
            {
                for (int k = 0; k < gameActions[i].buttonPresets[j].attachedDevicesButtons.Count - 1; k++)
                {

                    for (int z = k; z < gameActions[i].buttonPresets[j].attachedDevicesButtons.Count - 1; z++)
                    {
                        if (gameActions[i].buttonPresets[j].attachedDevicesButtons[z].Name == gameActions[i].buttonPresets[j].attachedDevicesButtons[z + 1].Name && gameActions[i].buttonPresets[j].attachedDevicesButtons[z].keyboard == gameActions[i].buttonPresets[j].attachedDevicesButtons[z + 1].keyboard)
                        {
                            gameActions[i].buttonPresets[j].attachedDevicesButtons[z + 1].isUsed = false;
                        }
                    }
                }
            }
        }



    }

    //Load all controller data from Prefs to structure independent of Input System logic
    public void FeedData()
    {
        EraseAllVisualButtons();
        Main.Get().BubbleManagerInstance.InfoKeyDisplayed = false;
        gameActions = new List<GameAction>();
        // Nine actions, matching cases 0–8 of GetActionFromButtonID.
        for (int i = 0; i <= 8; i++)
        {
            FeedGameAction(i);
        }

        FilterData();
    }

    public PlayerAction GetActionFromButtonID(int gameAction)
    {
        // Any id outside 0–8 falls through to Left.
        PlayerAction action = Main.Get().InputAdapter.actions.Left;

        switch (gameAction)
        {
            case 0:
                action = Main.Get().InputAdapter.actions.Left;
                break;

            case 1:
                action = Main.Get().InputAdapter.actions.Right;
                break;

            case 2:
                action = Main.Get().InputAdapter.actions.Up;
                break;

            case 3:
                action = Main.Get().InputAdapter.actions.Down;
                break;

            case 4:
                action = Main.Get().InputAdapter.actions.Jump;
                break;

            case 5:
                action = Main.Get().InputAdapter.actions.Back;
                break;

            case 6:
                action = Main.Get().InputAdapter.actions.Pause;
                break;

            case 7:
                action = Main.Get().InputAdapter.actions.Dash;
                break;

            case 8:
                action = Main.Get().InputAdapter.actions.RestartLevel;
                break;

        }

        return action;
    }

    void InstantiateGamepadKnownButton(Transform parent, int buttonIndex)
    {
        // Each helper appends exactly one object to VisualKeys. DisplayButton relies on this when
        // it takes the last element.
        TutorialElementImage el = Instantiate(ButtonTexturesInstance.ButtonImagePrefab, parent);
        el.SetVisual(buttonIndex);
        VisualKeys.Add(el.gameObject);
    }


    void InstantiateGamepadUnknownButton(Transform parent, string text)
    {
        TutorialElementText el = Instantiate(ButtonTexturesInstance.ButtonTextPrefab, parent);
        el.SetVisual(text);
        VisualKeys.Add(el.gameObject);
    }


    void InstantiateKeyboardButton(Transform parent, string text)
    {
        TutorialElementText el = Instantiate(ButtonTexturesInstance.KeyTextPrefab, parent);
        el.SetVisual(text);
        VisualKeys.Add(el.gameObject);
    }


    //Displays button icoh on the appropriate cell of the structure
    public void DisplayButton(int gameAction, int preset, int deviceId, Transform parent)
    {
        string Name = gameActions[gameAction].buttonPresets[preset].attachedDevicesButtons[deviceId].Name;
        bool keyboard = gameActions[gameAction].buttonPresets[preset].attachedDevicesButtons[deviceId].keyboard;
        // Unused entries and entries named like Key.None return here, before anything is spawned
        // or linked.
        if (!gameActions[gameAction].buttonPresets[preset].attachedDevicesButtons[deviceId].isUsed || Name == Key.None.ToString()) return;

        //if Gamepad
        if (!keyboard)
        {
            // Gamepad control names map to image indices in ButtonTextures. Different platform
            // names for the same role share an index (Start, Options and Menu use 33; Back, View
            // and Share use 34). Any name not listed is shown as text.
            if (Name == "Command") InstantiateGamepadKnownButton(parent, 28);
            else if (Name == "Right Trigger") InstantiateGamepadKnownButton(parent, 29);
            else if (Name == "Left Trigger") InstantiateGamepadKnownButton(parent, 31);
            else if (Name == "Right Bumper") InstantiateGamepadKnownButton(parent, 30);
            else if (Name == "Left Bumper") InstantiateGamepadKnownButton(parent, 32);
            else if (Name == "Cross") InstantiateGamepadKnownButton(parent, 8);
            else if (Name == "Circle") InstantiateGamepadKnownButton(parent, 25);
            else if (Name == "Square") InstantiateGamepadKnownButton(parent, 26);
            else if (Name == "Triangle") InstantiateGamepadKnownButton(parent, 27);
            else if (Name == "A") InstantiateGamepadKnownButton(parent, 9);
            else if (Name == "B") InstantiateGamepadKnownButton(parent, 22);
            else if (Name == "X") InstantiateGamepadKnownButton(parent, 23);
            else if (Name == "Y") InstantiateGamepadKnownButton(parent, 24);
            else if (Name == "Left Stick Left") InstantiateGamepadKnownButton(parent, 0);
            else if (Name == "Left Stick Right") InstantiateGamepadKnownButton(parent, 1);
            else if (Name == "Left Stick Up") InstantiateGamepadKnownButton(parent, 2);
            else if (Name == "Left Stick Down") InstantiateGamepadKnownButton(parent, 3);
            else if (Name == "Right Stick Left") InstantiateGamepadKnownButton(parent, 4);
            else if (Name == "Right Stick Right") InstantiateGamepadKnownButton(parent, 5);
            else if (Name == "Right Stick Up") InstantiateGamepadKnownButton(parent, 6);
            else if (Name == "Right Stick Down") InstantiateGamepadKnownButton(parent, 7);
            else if (Name == "DPad Left") InstantiateGamepadKnownButton(parent, 17);
            else if (Name == "DPad Right") InstantiateGamepadKnownButton(parent, 18);
            else if (Name == "DPad Up") InstantiateGamepadKnownButton(parent, 19);
            else if (Name == "DPad Down") InstantiateGamepadKnownButton(parent, 20);

            //ps5
            else if (Name == "Start") InstantiateGamepadKnownButton(parent, 33);

            //ps4
            else if (Name == "Options") InstantiateGamepadKnownButton(parent, 33);

            //Logitech F310
            else if (Name == "Menu") InstantiateGamepadKnownButton(parent, 33);

            else if (Name == "Back") InstantiateGamepadKnownButton(parent, 34);

            //ps5
            else if (Name == "View") InstantiateGamepadKnownButton(parent, 34);

            //ps4
            else if (Name == "Share") InstantiateGamepadKnownButton(parent, 34);




            else InstantiateGamepadUnknownButton(parent, Name);
        }
        else
        {
            //if Keyboard
            if (Name == "Left Arrow") InstantiateGamepadKnownButton(parent, 10);
            else if (Name == "Right Arrow") InstantiateGamepadKnownButton(parent, 11);
            else if (Name == "Up Arrow") InstantiateGamepadKnownButton(parent, 12);
            else if (Name == "Down Arrow") InstantiateGamepadKnownButton(parent, 13);
            else if (Name == "Space") InstantiateGamepadKnownButton(parent, 14);
            else if (Name == "Escape") InstantiateKeyboardButton(parent, "ESC");
            else if (Name == "Return") InstantiateGamepadKnownButton(parent, 15);
            else if (Name == "Backspace") InstantiateGamepadKnownButton(parent, 21);
            else if (Name == "Tab") InstantiateGamepadKnownButton(parent, 16);
            else InstantiateKeyboardButton(parent, Name);
        }
        // The object just instantiated is the last one in VisualKeys. It is linked to the entry so
        // BlinkObject can find it.
        gameActions[gameAction].buttonPresets[preset].attachedDevicesButtons[deviceId].gameObject = VisualKeys[VisualKeys.Count - 1];

    }
    void FeedAttachedDeviceButton(int gameAction, int preset, int deviceId, InputControlType buttonIndex)
    {

        InputDevice device = InputManager.Devices[deviceId];
        AttachedDeviceButton attachedDevicesButton = new AttachedDeviceButton();
        attachedDevicesButton.isUsed = true;
        attachedDevicesButton.keyboard = false;
        // Uses the handle this particular device reports for the control, so each connected device
        // gets its own name.
        attachedDevicesButton.Name = device.GetControl(buttonIndex).Handle;

        gameActions[gameAction].buttonPresets[preset].attachedDevicesButtons.Add(attachedDevicesButton);

    }

    void FeedGameAction(int gameAction)
    {
        PlayerAction action = GetActionFromButtonID(gameAction);
        GameAction myAction = new GameAction();
        myAction.buttonPresets = new List<ButtonPreset>();
        gameActions.Add(myAction);

        // Each feed call appends one preset in binding order, so preset index equals binding
        // index. The feed methods index buttonPresets[preset] right after adding it, and depend on
        // this.
        for (int i = 0; i < action.Bindings.Count; i++)
        {
            if (action.Bindings[i].BindingSourceType == BindingSourceType.DeviceBindingSource)
                FeedAttachedDevicesButtons(gameAction, i, action.Bindings[i]);
            else
                FeedKeyboard(gameAction, i, action.Bindings[i]);
        }
    }

    void FeedKeyboard(int gameAction, int preset, BindingSource bindingSource)
    {
        ButtonPreset buttonPreset = new ButtonPreset();
        buttonPreset.attachedDevicesButtons = new List<AttachedDeviceButton>();
        gameActions[gameAction].buttonPresets.Add(buttonPreset);
        AttachedDeviceButton attachedDevicesButton = new AttachedDeviceButton();
        attachedDevicesButton.isUsed = true;
        attachedDevicesButton.keyboard = true;
        attachedDevicesButton.Name = bindingSource.Name;
        gameActions[gameAction].buttonPresets[preset].attachedDevicesButtons.Add(attachedDevicesButton);

    }

    void FeedAttachedDevicesButtons(int gameAction, int preset, BindingSource bindingSource)
    {
        ButtonPreset buttonPreset = new ButtonPreset();
        buttonPreset.attachedDevicesButtons = new List<AttachedDeviceButton>();
        gameActions[gameAction].buttonPresets.Add(buttonPreset);
        // Bindings whose device class is Controller get one unused placeholder per connected
        // device. This keeps the device count per preset equal to InputManager.Devices.Count.
        if (GetActionFromButtonID(gameAction).Bindings[preset].DeviceClass == InputDeviceClass.Controller)
        {

            for (int i = 0; i < InputManager.Devices.Count; i++)
            {
                AttachedDeviceButton attachedDevicesButton = new AttachedDeviceButton();
                attachedDevicesButton.isUsed = false;
                attachedDevicesButton.Name = "None";
                Debug.Log("Gamepad: Empty button - " + attachedDevicesButton.Name + " in Preset " + preset);
                gameActions[gameAction].buttonPresets[preset].attachedDevicesButtons.Add(attachedDevicesButton);
            }
        }
        else
        {

            // The binding's hash code is cast to the control type. The same cast is used in
            // RedefineKey to look up the pressed control.
            InputControlType ButtonIndex = (InputControlType)bindingSource.GetHashCode();

            for (int i = 0; i < InputManager.Devices.Count; i++)
            {
                FeedAttachedDeviceButton(gameAction, preset, i, ButtonIndex);
            }
        }
    }

    public void CloseDialog()
    {
        this.gameObject.SetActive(false);
        Main.Get().SettingsInstance.ShowSettings(ActualMenuId);
        Main.Get().CloseButtonSound();
    }

    /// <summary>
    /// Returns 2 if the target action already has this binding, 1 if another action has it, and -1
    /// if it is free. Back and Pause may share a binding. Actions are scanned in list order and the
    /// first match decides: if Pause holds the key when rebinding Back, the result is -1.
    /// </summary>
    int AlreadyUsed(BindingSource newBinding, PlayerAction actionToSet)
    {
        int i = -1;
        if (actionToSet.Bindings.Contains(newBinding))
        {
            i = 2;
        }
        else
        {
            for (int j = 0; j < Main.Get().InputAdapter.actions.Actions.Count; j++)
            {
                if (actionToSet == Main.Get().InputAdapter.actions.Back && Main.Get().InputAdapter.actions.Actions[j] == Main.Get().InputAdapter.actions.Pause && Main.Get().InputAdapter.actions.Actions[j].Bindings.Contains(newBinding) ||
                    actionToSet == Main.Get().InputAdapter.actions.Pause && Main.Get().InputAdapter.actions.Actions[j] == Main.Get().InputAdapter.actions.Back && Main.Get().InputAdapter.actions.Actions[j].Bindings.Contains(newBinding))
                {
                    Debug.Log("Pause vs Back pressed the same button");
                    i = -1;
                    break;
                }
                if (Main.Get().InputAdapter.actions.Actions[j].Bindings.Contains(newBinding))
                {
                    i = 1;
                    break;
                }
            }
        }
        return i;
    }

    public void DeleteControllerTypeButtons(PlayerAction action, BindingSourceType type)
    {
        List<int> bindingsToDelete = new List<int>();
        for (int i = 0; i < action.Bindings.Count; i++)
        {
            // Collects every binding of the given source type, so a new keyboard key replaces all
            // of the action's keyboard bindings.
            if (action.Bindings[i].BindingSourceType == type) bindingsToDelete.Add(i);
        }
        // Removed from the highest index down, so each removal leaves the lower indices in place.
        for (int i = bindingsToDelete.Count - 1; i >= 0; i--)
            action.RemoveBindingAt(bindingsToDelete[i]);
    }


    void BlinkObject(bool keyboard, string text)
    {

        for (int q = 0; q < gameActions.Count; q++)
        {
            for (int z = gameActions[q].buttonPresets.Count - 1; z >= 0; z--)
            {
                for (int i = 0; i < gameActions[q].buttonPresets[z].attachedDevicesButtons.Count; i++)
                {
                    // Every used icon with a matching name and device kind gets the Show trigger.
                    // The spawned icon prefabs therefore need an Animator.
                    if (gameActions[q].buttonPresets[z].attachedDevicesButtons[i].keyboard == keyboard && gameActions[q].buttonPresets[z].attachedDevicesButtons[i].Name == text && gameActions[q].buttonPresets[z].attachedDevicesButtons[i].isUsed) gameActions[q].buttonPresets[z].attachedDevicesButtons[i].gameObject.GetComponent<Animator>().SetTrigger("Show");
                }
            }
        }
    }

    float actualProtectiveTime;
    /// <summary>
    /// Half a second, in unscaled time, during which PressRedefineButton ignores clicks and cancel
    /// does not close the dialog. This keeps the press just captured from acting on the menu too.
    /// </summary>
    float ProtectiveTime = 0.5f;

    void SetProtectiveTime()
    {
        actualProtectiveTime = ProtectiveTime;
    }
    public void RedefineKey(PlayerAction actionToSet)
    {
        // Modifier keys such as Shift count as bindable keys on their own.
        Main.Get().InputAdapter.actions.ListenOptions.IncludeModifiersAsFirstClassKeys = true;
        actionToSet.ListenForBinding();


        // ListenOptions is shared by all actions, so each call replaces the callback, which
        // captures the row's actionToSet.
        Main.Get().InputAdapter.actions.ListenOptions.OnBindingFound = delegate (PlayerAction action, BindingSource binding)
        {

            //Custom binding process

            if (AlreadyUsed(binding, actionToSet) == 1)
            {
                Debug.Log("Already used - bindings found: " + actionToSet.Bindings.Count);
                WarningAnimator.SetTrigger("Show");
                if (binding.BindingSourceType == BindingSourceType.KeyBindingSource) //Source is keyboard. Under this to successfully bind the key actionToSet.AddBinding must be used
                {
                    BlinkObject(true, binding.Name);
                }
                else //Source is gamepad
                {

                    BlinkObject(false, InputManager.ActiveDevice.GetControl((InputControlType)binding.GetHashCode()).Handle);
                }
                // Rejected without hiding the panel or stopping the listen, so the player can
                // press another key.
                return false;
            }
            else
              if (AlreadyUsed(binding, actionToSet) == 2)
            {
                Debug.Log("Same key pressed: " + actionToSet.Bindings.Count);
                // Pressing the key the action already has closes the prompt without changing
                // anything.
                action.StopListeningForBinding();

                PressKeyPanel.SetActive(false);
                Main.Get().CancelWasPressed = false;
                SetProtectiveTime();


                return false;
            }
            else
            {

                if (binding.BindingSourceType == BindingSourceType.KeyBindingSource)
                {
                    //Key pressed is keyboard!

                    Debug.Log("Keyboard pressed");


                    // Keyboard path: existing keyboard bindings are removed and the new key is
                    // appended. Gamepad bindings are kept.
                    DeleteControllerTypeButtons(action, BindingSourceType.KeyBindingSource);


                    actionToSet.AddBinding(binding);

                    // Saving and reloading routes the new state through the PlayerPrefs string
                    // before the icons are rebuilt.
                    SaveBindings();
                    LoadBindings();
                    ShowAllVisualButtons();
                    Main.Get().CancelWasPressed = false;
                    PressKeyPanel.SetActive(false);
                    SetProtectiveTime();
                    return true;
                }//Is it a gamepad press?
                else if (binding.BindingSourceType == BindingSourceType.DeviceBindingSource)
                {

                    Debug.Log("Gamepad pressed");

                    DeleteControllerTypeButtons(action, BindingSourceType.DeviceBindingSource);


                    // Gamepad path: existing device bindings are removed and the new one is placed
                    // at index 0, before the keyboard bindings.
                    actionToSet.InsertBindingAt(0, binding);
                    InputControlType buttonIndex = (InputControlType)binding.GetHashCode();
                    InputControl ic = InputManager.ActiveDevice.GetControl(buttonIndex);
                    SaveBindings();
                    LoadBindings();
                    ShowAllVisualButtons();
                    Main.Get().CancelWasPressed = false;
                    PressKeyPanel.SetActive(false);
                    SetProtectiveTime();
                    return true;

                }
            }


            return false;

        };


    }

    public void SaveBindings()
    {
        string data = Main.Get().InputAdapter.actions.Save();
        // The whole action set is stored as one serialized string under the "Bindings" key.
        PlayerPrefs.SetString("Bindings", data);
    }

    public void LoadBindings()
    {
        // With no saved key, the bindings currently in memory stay as they are.
        if (PlayerPrefs.HasKey("Bindings"))
        {
            string data = PlayerPrefs.GetString("Bindings");
            if (Main.Get().InputAdapter.actions == null) Helper.Log("InputManager not found!");
            Main.Get().InputAdapter.actions.Load(data);
        }
    }

    public void PressResetButton()
    {

        Debug.Log("Loading default keys");
        // Restores the default bindings and saves them, so the defaults also replace the stored
        // string.
        Main.Get().InputAdapter.actions.Reset();
        SaveBindings();
        ShowAllVisualButtons();

    }

    public void PressRedefineButton(int row)
    {

        if (actualProtectiveTime > 0) return;

        PressKeyPanel.SetActive(true);


        Debug.Log("Pressed redefine key row.");

        // The row index picks both the label and the action, so ControlButtonTexts must follow the
        // same 0–8 order as GetActionFromButtonID. The label is put after a line break and a white
        // color tag, then inserted into the localized "keys1" format text.
        string valueToInsert = "<br><color=#fff>" + ControlButtonTexts[row].text;

        PressKeyInfo.text = string.Format(Localization.Instance.GetText("keys1"), valueToInsert);

        RedefineKey(GetActionFromButtonID(row));


    }

    void GetControls()
    {
        if (Main.Get().CancelWasPressed)
        {
            // Cancel is consumed every frame. During the protective time it is simply dropped, not
            // deferred.
            Main.Get().CancelWasPressed = false;

            if (actualProtectiveTime <= 0)
            {
                Debug.Log("Closing redefine keys dialog");
                CloseDialog();
            }
        }

        if (Main.Get().GamepadChange)
        {
            // Entries are made per connected device, so a device change requires a full rebuild of
            // the model and icons.
            ShowAllVisualButtons();
            Main.Get().GamepadChange = false;
            Debug.Log("Changing Controlls - devices changed");
        }
    }
}
