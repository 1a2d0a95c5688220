/*
 * Drives the settings menu by key presses and checks what it stores under "BzzztSettings", what it
 * applies to the screen and audio mixer, and where focus goes on closing. Keys presses each key
 * for 10 frames in turn. Stored rereads the saved settings, Mixer reads a mixer parameter, and Db
 * turns a 0–10 volume into the decibels the mixer is expected to hold. Two tests reboot after
 * Host.Reset and PlayerPrefs.Reload to prove values come back from storage.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class SettingsTests : GameTest
{
    const KeyCode Down = KeyCode.DownArrow, Left = KeyCode.LeftArrow, Right = KeyCode.RightArrow, Enter = KeyCode.Return;

    static void Keys(params KeyCode[] keys) { foreach (KeyCode k in keys) Press(k, 10); }
    static SaveSettingsState Stored => Helper.Deserialize<SaveSettingsState>(PlayerPrefs.GetString("BzzztSettings"));
    static float Mixer(string name) { MusicJukebox.Get().MainMixer.GetFloat(name, out float v); return v; }
    /// <summary>
    /// Volume is mapped linearly from 0.0001 to 1 and then to decibels: 10 gives 0 dB, 0 gives −80
    /// dB, and 9 gives 20 × log10(0.90001) ≈ −0.92 dB.
    /// </summary>
    static float Db(int volume) => Mathf.Log10(Mathf.Lerp(0.0001f, 1f, volume / 10f)) * 20f;

    [Fact]
    public void ChoicesConfirmedFromTheMainMenuAreStoredAndBackAfterANewBoot()
    {
        Main main = Boot();
        // Defaults on first start: 1920 × 1080, both volumes 10, full screen.
        Assert.Equal((1920, 1080, 10, 10, true), (Stored.Width, Stored.Height, Stored.Music, Stored.Sound, Stored.FullScreen));
        // Down then Return opens settings from the main menu.
        Keys(Down, Enter);
        Menu_Settings settings = main.SettingsInstance;
        Assert.True(settings.gameObject.activeSelf);
        // resolution, fullscreen, vibration (the fps cap is not offered at 60 Hz), music, sound, language
        Keys(Right, Down, Enter, Down, Enter, Down, Left, Down, Left, Left, Down, Right);
        Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
        Assert.Equal((Db(9), Db(8)), (Mixer("MusicVol"), Mixer("SoundVol")));
        Assert.Equal(1, settings.LanguageID);
        // The FPS cap is set on its toggle directly; the reboot check expects it still on.
        settings.FpsCapToggle.isOn = true;
        // Down twice from language reaches the confirm button. The menu closes and focus returns
        // to the Options button.
        Keys(Down, Down, Enter);
        Assert.False(settings.gameObject.activeSelf);
        Assert.Same(main.MainMenuInstance.BtnOptions.gameObject, EventSystem.current.currentSelectedGameObject);

        Host.Reset();
        PlayerPrefs.Reload();
        // The screen is forced back to full-screen 1920 × 1080 before rebooting, so 1280 × 720
        // windowed can only come from stored settings.
        Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
        settings = Boot().SettingsInstance;
        Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
        Assert.Equal((Db(9), Db(8)), (Mixer("MusicVol"), Mixer("SoundVol")));
        Assert.Equal((false, false, true, 1), (settings.FullScreenToggle.isOn, settings.VibrationToggle.isOn, settings.FpsCapToggle.isOn, settings.LanguageID));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void OpenedFromThePauseDialogItClosesBackToIt()
    {
        Main main = Boot();
        // Slot 0 is marked saved with level 2 as highest. Up to 600 frames are then stepped until
        // that level is loaded and its cutscene has ended.
        SaveManager.Instance.State.Slots[0].IsSaved = true;
        SaveManager.Instance.State.Slots[0].HighestLevel = main.LevelNames[2];
        Keys(Enter, Enter);
        for (int f = 0; f < 600 && (main.ActualLevelId != 2 || Player.Get().Cutscene); f++) Frames(1);
        // Escape opens the pause dialog, and Down four times then Return opens settings over it.
        Press(KeyCode.Escape, 10);
        Keys(Down, Down, Down, Down, Enter);
        Assert.True(main.SettingsInstance.gameObject.activeSelf);
        Assert.False(main.ConfirmationDialogInstance.gameObject.activeSelf);
        // Escape in settings closes them and shows the pause dialog again, still of type GamePause
        // with the game paused.
        Press(KeyCode.Escape, 10);
        Assert.False(main.SettingsInstance.gameObject.activeSelf);
        Assert.True(main.ConfirmationDialogInstance.gameObject.activeSelf);
        Assert.Equal(MenuType.ID.GamePause, main.ConfirmationDialogInstance.ActualMenuId);
        Assert.True(main.Pause);
        Assert.Empty(Host.Exceptions);
    }

    // GAPS 2.4: Cancel used to delete the stored settings first and so brought back the defaults.
    [Fact]
    public void CancelBringsBackTheConfirmedValueNotTheDefault()
    {
        Main main = Boot();
        // Music is lowered to 9 and confirmed, so storage holds 9.
        Keys(Down, Enter, Down, Down, Down, Left, Down, Down, Down, Down, Enter);
        Assert.Equal(9, Stored.Music);
        // Return reopens settings from the Options button, and Left previews music 8 in the mixer
        // without storing it.
        Keys(Enter, Down, Down, Down, Left);
        Assert.Equal(Db(8), Mixer("MusicVol"));
        // Five Downs land one past confirm. Return there puts slider, field and mixer back at the
        // confirmed 9.
        Keys(Down, Down, Down, Down, Down, Enter);
        Menu_Settings settings = main.SettingsInstance;
        Assert.Equal((9, 9f, 9), (settings.MusicVolume, settings.MusicSlider.value, Stored.Music));
        Assert.Equal(Db(9), Mixer("MusicVol"));
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(2560, 1440, 2560, 1440)]
    [InlineData(1440, 2560, 2560, 1440)]
    [InlineData(800, 600, 1920, 1080)]
    public void StoredSizeIsUsedWhenScreenListsItsPixelCountElseFullHd(int width, int height, int expectedWidth, int expectedHeight)
    {
        PlayerPrefs.SetString("BzzztSettings", Helper.Serialize(new SaveSettingsState { Width = width, Height = height }));
        // The screen is set to 1280 × 720 before booting, so the asserted size comes from boot.
        Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
        Boot();
        Assert.Equal((expectedWidth, expectedHeight), (Screen.width, Screen.height));
        Assert.Empty(Host.Exceptions);
    }
}
