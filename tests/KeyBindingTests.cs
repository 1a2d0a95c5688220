/*
 * Drives the key-redefinition screen and the default key map through simulated key presses, then
 * checks the bindings held on the input adapter's actions. OpenKeyScreen reaches the screen by
 * walking the menus with arrow and Return presses, so every test here depends on the order of the
 * main menu and settings entries. Changed bindings are checked again after Host.Reset,
 * PlayerPrefs.Reload and a fresh Boot, which shows whether they were stored and not only held in
 * memory.
 */
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

public class KeyBindingTests : GameTest
{
    const KeyCode Down = KeyCode.DownArrow, Enter = KeyCode.Return;

    static void Keys(params KeyCode[] keys) { foreach (KeyCode k in keys) Press(k, 10); }
    static InputModuleActionAdapter.InputModuleActions Actions => Main.Get().InputAdapter.actions;
    /// <summary>
    /// Keeps only keyboard bindings, in the order the action holds them, so the expected arrays
    /// below depend on order and include Key.None wherever the action holds one.
    /// </summary>
    static Key[] KeyboardKeys(PlayerAction action) => action.Bindings.OfType<KeyBindingSource>().Select(b => b.Control).ToArray();

    /// <summary>Boots and opens the key screen from the main menu's settings.</summary>
    Menu_RedefineKeys OpenKeyScreen()
    {
        Main main = Boot();
        // Down then Return opens settings from the main menu; six more Downs reach the
        // key-redefinition entry, which the last Return opens.
        Keys(Down, Enter, Down, Down, Down, Down, Down, Down, Enter);
        Assert.True(main.RedefineKeysInstance.gameObject.activeSelf);
        return main.RedefineKeysInstance;
    }

    [Fact]
    public void DefaultKeysDriveTheirActions()
    {
        Boot();
        var expected = new (KeyCode key, string actions)[] {
            (KeyCode.Return, "Jump"), (KeyCode.Space, "Jump"), (KeyCode.LeftAlt, "Dash"), (KeyCode.RightShift, "Dash"),
            (KeyCode.R, "RestartLevel"), (KeyCode.Escape, "Pause Back"), (KeyCode.Backspace, "Back"),
            (KeyCode.W, "Move Up"), (KeyCode.UpArrow, "Move Up"), (KeyCode.S, "Move Down"), (KeyCode.DownArrow, "Move Down"),
            (KeyCode.A, "Move Left"), (KeyCode.LeftArrow, "Move Left"), (KeyCode.D, "Move Right"), (KeyCode.RightArrow, "Move Right"),
            (KeyCode.F9, "Debug1"), (KeyCode.F5, "Debug2") };
        foreach (var (key, actions) in expected)
        {
            // Each key is held for one frame and the names of all pressed actions are joined with
            // spaces, so Escape must drive Pause and Back in that order and every other key
            // exactly its listed action.
            Input.Press(key);
            Host.Frame();
            Assert.Equal(actions, string.Join(" ", Actions.Actions.Where(a => a.IsPressed).Select(a => a.Name)));
            Input.Release(key);
            Host.Frames(2);
        }
        Assert.Empty(Host.Exceptions);
    }

    // GAPS 2.5: removing Jump's keys in ascending order left Return bound and then ran out of range.
    [Fact]
    public void NewKeyForJumpReplacesReturnAndSpaceAndDrivesItAfterANewBoot()
    {
        Menu_RedefineKeys keys = OpenKeyScreen();
        // Four Downs from the first row and Return select the Jump row, which opens the
        // press-a-key panel.
        Keys(Down, Down, Down, Down, Enter);
        Assert.True(keys.PressKeyPanel.activeSelf);
        // One new key replaces both defaults, Return and Space, leaving K as Jump's only keyboard
        // binding.
        Press(KeyCode.K, 10);
        Assert.False(keys.PressKeyPanel.activeSelf);
        Assert.Equal(new[] { Key.K }, KeyboardKeys(Actions.Jump));
        // The first Escape leaves the screen open; half a second later a second Escape closes it
        // to settings, and a third reaches the main menu.
        Press(KeyCode.Escape, 10);
        Assert.True(keys.gameObject.activeSelf);
        Seconds(0.5f);
        Press(KeyCode.Escape, 10);
        Assert.False(keys.gameObject.activeSelf);
        Assert.True(Main.Get().SettingsInstance.gameObject.activeSelf);
        Press(KeyCode.Escape, 10);
        Assert.True(Main.Get().MainMenuInstance.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);

        Host.Reset();
        PlayerPrefs.Reload();
        Main main = Boot();
        Assert.Equal(new[] { Key.K }, KeyboardKeys(Actions.Jump));
        // Once Jump is rebound, Return no longer opens the save slots but K does, so the stored
        // binding drives the menu after the reboot.
        Press(Enter);
        Assert.False(main.SaveSlotsInstance.gameObject.activeSelf);
        Press(KeyCode.K);
        Assert.True(main.SaveSlotsInstance.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void KeyOfAnotherActionIsRefusedWithTheWarningExceptBetweenBackAndPause()
    {
        Menu_RedefineKeys keys = OpenKeyScreen();
        Keys(Down, Down, Down, Down, Enter);
        // R already belongs to RestartLevel, so the warning animator and an animator under
        // ControlButtons[8] fire Show, while Jump keeps None, Return and Space and goes on
        // listening.
        Press(KeyCode.R, 10);
        Assert.Contains("Show", keys.WarningAnimator.FiredTriggers);
        Assert.Contains("Show", keys.ControlButtons[8].GetComponentsInChildren<Animator>().SelectMany(a => a.FiredTriggers));
        Assert.Equal(new[] { Key.None, Key.Return, Key.Space }, KeyboardKeys(Actions.Jump));
        Assert.True(Actions.Jump.IsListeningForBinding);
        // Return here ends the listening without binding anything and closes the panel.
        Press(Enter, 10);
        Assert.False(Actions.Jump.IsListeningForBinding);
        Assert.False(keys.PressKeyPanel.activeSelf);

        Seconds(0.5f);
        // Two Downs from Jump reach the Pause row; Backspace, already a Back key, is accepted
        // there, so Pause gets only Backspace while Back keeps Backspace and Escape.
        Keys(Down, Down, Enter);
        Press(KeyCode.Backspace, 10);
        Assert.Equal(new[] { Key.Backspace }, KeyboardKeys(Actions.Pause));
        Assert.Equal(new[] { Key.Backspace, Key.Escape }, KeyboardKeys(Actions.Back));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ResetRestoresAndStoresTheDefaults()
    {
        Menu_RedefineKeys keys = OpenKeyScreen();
        // Dash is rebound in code and saved, so the reset has a stored non-default binding to
        // overwrite.
        Actions.Dash.ClearBindings();
        Actions.Dash.AddBinding(new KeyBindingSource(Key.K));
        keys.SaveBindings();
        // Nine Downs and Return press the reset entry, which restores Dash to None, Alt and Shift.
        Keys(Down, Down, Down, Down, Down, Down, Down, Down, Down, Enter);
        Assert.Equal(new[] { Key.None, Key.Alt, Key.Shift }, KeyboardKeys(Actions.Dash));

        // A fresh boot from reloaded PlayerPrefs still shows the defaults, so the reset stored
        // them as well.
        Host.Reset();
        PlayerPrefs.Reload();
        Boot();
        Assert.Equal(new[] { Key.None, Key.Alt, Key.Shift }, KeyboardKeys(Actions.Dash));
        Assert.Empty(Host.Exceptions);
    }
}
