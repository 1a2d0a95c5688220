/*
 * Drives a settings panel. It builds a list of display resolutions from Screen.resolutions, fills
 * sliders and toggles from SaveSettingsManager's state, and applies changes live while the panel
 * is shown. ShowSettings activates the panel, calls LoadSettings, then sets showGUI, which lets
 * LateUpdate push the selected resolution to the screen and lets the guarded handlers act. Volumes
 * reach MusicJukebox at once, while resolution, fullscreen and FPS cap go through
 * SwitchResolution. ConfirmSettings and RedefineKeys write the values back and save;
 * CancelSettings reloads the saved state and reapplies it.
 */
using System.Collections.Generic;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Menu_Settings : MonoBehaviour
{
    public TextMeshProUGUI TextResolution;
    public Slider ResolutionSlider;
    public TextMeshProUGUI TextLanguage;
    public Slider LanguageSlider;
    public TextMeshProUGUI TextMusic;
    public Slider MusicSlider;
    public TextMeshProUGUI TextSound;
    public Slider SoundSlider;
    public Toggle FullScreenToggle;
    public Toggle FpsCapToggle;
    public Toggle VibrationToggle;
    public AudioSource[] TestSounds;
    private bool InitGUI;
    /// <summary>
    /// Index into Resolutions, not into Screen.resolutions; the resolution slider holds the same
    /// index.
    /// </summary>
    public int ResolutionID;
    private bool FullScreen;
    private bool FpsCap;
    private bool Vibration;
    public int MusicVolume;
    public int SoundVolume;
    /// <summary>
    /// False while the panel is hidden or its widgets are being filled; the handlers that switch
    /// the screen or play a test sound check it first.
    /// </summary>
    private bool showGUI;
    public int LanguageID;

    public List<Resolution> Resolutions;
    private MenuType.ID ActualMenuId;

    /// <summary>
    /// Last screen size seen by CheckResolutionChange; it starts at zero, so the first call with a
    /// real screen size reinitialises the camera.
    /// </summary>
    private Vector2 OldResolution = Vector2.zero;
    /// <summary>
    /// Refresh rate captured on the first SwitchResolution call; zero means it has not been
    /// captured yet.
    /// </summary>
    private int InitialFps = 0;
    private int IdealFPS = 60; // ako keď je 60
    /// <summary>
    /// Refresh rate above which fullscreen with the FPS cap on uses exclusive fullscreen.
    /// </summary>
    private int TopFps = 100; // ak Top nie je 4K

    /// <summary>
    /// Reinitialises the main camera only when the window size differs from the size seen on the
    /// previous call, so it can be polled cheaply.
    /// </summary>
    public void CheckResolutionChange()
    {
        Vector2 newRes = new Vector2(Screen.width, Screen.height);
        if (OldResolution != newRes)
        {
            Main.Get().MainCamera.InitCamera();
            OldResolution = newRes;
        }
    }

    void LateUpdate()
    {
        GetControls();
        if(showGUI)
        {
            // ResolutionSliderChange only stores the index, so the chosen resolution is applied
            // here on the next LateUpdate. This also pushes the screen back if something else
            // resizes it while the panel is open.
            if (Screen.width != Resolutions[ResolutionID].width || Screen.height != Resolutions[ResolutionID].height)
            {
                SwitchResolution(false);
                Debug.Log("Switching Resolution");
            }
        }
    }

    void ShowResolutionText(int id)
    {
        TextResolution.text = Resolutions[id].width.ToString() + "x" + Resolutions[id].height.ToString();
    }

  

    /// <summary>
    /// Matches on pixel area, not on exact width and height: 1280x800 and 1024x1000 both give
    /// 1024000 and count as the same entry. Returns the first match, or -1.
    /// </summary>
    int ResolutionIsInList(int width, int height)   // vráti index v Resolutions, ak nenájde -1
    {
        for(int i=0; i<Resolutions.Count; i++) 
            if (width*height == Resolutions[i].width*Resolutions[i].height)
                return i;
        return -1;

    }
    

    /// <summary>
    /// Rebuilds Resolutions by walking Screen.resolutions from the last element to the first. A
    /// mode with a new area is added only when width/height is at least minAspect. A mode whose
    /// area is already listed replaces that entry, whatever its aspect, if its refresh rate is
    /// closer to IdealFPS. For example, a 144 Hz entry is 84 away from 60, so a 60 Hz mode of the
    /// same area replaces it.
    /// </summary>
    void FeedResolutions(float minAspect)     // NAPLNI resolutions
	{
        Resolutions = new List<Resolution>();
        
        for (var i = Screen.resolutions.Length - 1; i >= 0; i--)
        {
            
            Helper.Log("Found Resolution: " + Screen.resolutions[i].ToString());

            var res=ResolutionIsInList(Screen.resolutions[i].width, Screen.resolutions[i].height);

            Resolution newResolution = new Resolution();

            newResolution.refreshRate = Screen.resolutions[i].refreshRate;
            newResolution.width = Screen.resolutions[i].width;
            newResolution.height = Screen.resolutions[i].height;


            // With minAspect 1.55, 1920x1080 (1.78) is kept and 1600x1200 (1.33) is skipped.
            if (res==-1 && (float)Screen.resolutions[i].width / Screen.resolutions[i].height >= minAspect )    // neni v liste
            {
                Resolutions.Add(newResolution);
            }

            if(res!=-1)
            { 
                float originalFps = Resolutions[res].refreshRate;     // tato resolution je už v liste
                float originalDistance = Mathf.Abs(IdealFPS - originalFps);     // o kolko je sucasny vo frekvencii od idealneho

                float newFps = Screen.resolutions[i].refreshRate;   // porovnavaci fps
                
                if (Mathf.Abs(IdealFPS - newFps) < originalDistance)    // ked novy 
                {
                    Resolutions[res] = newResolution;
                    Helper.Log("--- Replace Resolution - better frequency found --- : " + newResolution.ToString());
                }


            }

		}
    }

    /// <summary>
    /// Returns the index of the saved size if its area is listed. Otherwise it falls back in this
    /// order: the last entry when the first entry is at most 1050 wide, then 1920x1080, 1280x800,
    /// 1280x720, the desktop resolution, and finally index 0. Resolutions must be non-empty.
    /// </summary>
    int FindBestResolution(int width, int height)
    {
        int res = ResolutionIsInList(width, height);

        if (res == -1)  // tato res nie je v zozname, tak daj najlepšiu, inak -1
        {
 
            // Resolutions[0] is the first mode kept from the end of Screen.resolutions.
            if (Resolutions[0].width <= 1050)   // ak 800x50 rozlisenie 
                return Resolutions.Count - 1;  // posledne nad 1:3

            res = ResolutionIsInList(1920, 1080);

            if (res != -1)
                return res;

            res = ResolutionIsInList(1280, 800);

            if (res != -1)
                return res;

            res = ResolutionIsInList(1280, 720);

            if (res != -1)
                return res;

            res = ResolutionIsInList(Screen.currentResolution.width, Screen.currentResolution.height);

            if (res != -1)
                return res;

            return 0;
        }

        Helper.Log("--- Autodetected Best Resolution --- : " + Resolutions[res].ToString());
        return res;

      
    }

    /// <summary>
    /// Widens the aspect filter (1.55, 1.40, 1.20, then 0, which accepts every mode) until at least
    /// one resolution is kept. It then picks ResolutionID from the saved size, copies the saved
    /// values into fields, and shows them in the widgets.
    /// </summary>
    public void LoadSettings()
    {
        FeedResolutions(1.55f);     // najprv nad 3:2

        if (Resolutions.Count == 0)
            FeedResolutions(1.40f);     // nad 1600x1200

        if(Resolutions.Count == 0)
            FeedResolutions(1.20f);

        if(Resolutions.Count == 0)
            FeedResolutions(0f);        // udaj vsetky v screen.resolution

        if (SaveSettingsManager.Instance == null)
            Helper.Log("SaveSettingsManager not initialized");

        ResolutionID = FindBestResolution(SaveSettingsManager.Instance.State.Width, SaveSettingsManager.Instance.State.Height);

        FullScreen = SaveSettingsManager.Instance.State.FullScreen;
        Vibration = SaveSettingsManager.Instance.State.Vibration;
        MusicVolume = SaveSettingsManager.Instance.State.Music;
        SoundVolume = SaveSettingsManager.Instance.State.Sound;
        LanguageID = SaveSettingsManager.Instance.State.Language;
        FpsCap = SaveSettingsManager.Instance.State.FpsCap;

        // Show settings to UI

        FullScreenToggle.isOn = FullScreen;
        // Setting Toggle.isOn and Slider.value raises onValueChanged, so any handler wired to
        // these widgets runs with showGUI as it is now.
        FpsCapToggle.isOn = FpsCap;
        VibrationToggle.isOn = Vibration;

        ResolutionSlider.minValue = 0;
        // The range 0..Count-1 makes each rounded slider value an index into Resolutions.
        ResolutionSlider.maxValue = Resolutions.Count-1;
        ResolutionSlider.value = ResolutionID;
        ShowResolutionText(ResolutionID);

        MusicSlider.value = MusicVolume;
        TextMusic.text = MusicVolume.ToString();
        SoundSlider.value = SoundVolume;
        TextSound.text = SoundVolume.ToString();
        LanguageSlider.maxValue = Localization.Instance.LanguagesCount - 1;
        LanguageSlider.value = LanguageID;
    }

    /// <summary>
    /// Clears a pending cancel so an earlier Cancel press does not close the panel on its first
    /// LateUpdate. id records where CloseSettings returns.
    /// </summary>
    public void ShowSettings(MenuType.ID id)
    {
        
        Main.Get().IsInSubMenu = true;
        Main.Get().CancelWasPressed = false;
        gameObject.SetActive(true);
        ActualMenuId = id;
        Main.Get().SelectButton(ResolutionSlider.gameObject);
 
        // With a single language the slider is hidden, but LanguageID is still loaded and saved.
        if (Localization.Instance.LanguagesCount == 1)
        {
            LanguageSlider.gameObject.SetActive(false);
        }

        LoadSettings();
        showGUI = true;
    }

    /// <summary>
    /// Returns to the menu recorded in ActualMenuId: the main options menu, or the GamePause dialog
    /// when opened from the game. Any other id only hides the panel.
    /// </summary>
    void CloseSettings()
    {
        gameObject.SetActive(false);
 
        if(ActualMenuId == MenuType.ID.OptionsMainMenu)
        {
            Main.Get().MainMenuInstance.ShowMenu(MenuType.ID.OptionsMainMenu);
        } else if (ActualMenuId == MenuType.ID.OptionsGame)
        {
            Main.Get().ConfirmationDialogInstance.ShowDialog(MenuType.ID.GamePause);

        }
    }

    /// <summary>
    /// Copies the fields into SaveSettingsManager state, writes it with Save, and reinitialises the
    /// main camera's CameraMovement for a possibly new screen size.
    /// </summary>
    public void SaveSettings()
    {
        SaveSettingsManager.Instance.State.Width = Resolutions[ResolutionID].width;
        SaveSettingsManager.Instance.State.Height = Resolutions[ResolutionID].height;
        SaveSettingsManager.Instance.State.FullScreen = FullScreen;
        SaveSettingsManager.Instance.State.Vibration = Vibration;
        SaveSettingsManager.Instance.State.Music = MusicVolume;
        SaveSettingsManager.Instance.State.Sound = SoundVolume;
        SaveSettingsManager.Instance.State.Language = LanguageID;
        SaveSettingsManager.Instance.State.FpsCap = FpsCap;
        
        SaveSettingsManager.Instance.Save();

        Camera.main.GetComponent<CameraMovement>().InitCamera();

    }
    /// <summary>
    /// Cancel input also ends up here through GetControls, so leaving with Cancel keeps the edits.
    /// </summary>
    public void ConfirmSettings()
    {
        showGUI = false;
        SaveSettings();
        CloseSettings();

        Main.Get().CloseButtonSound();

    }

    /// <summary>
    /// Passes the same menu id so the key dialog can route back to where the panel came from.
    /// </summary>
    public void RedefineKeys()
    {
        showGUI = false;
        SaveSettings();
        gameObject.SetActive(false);
        Main.Get().RedefineKeysInstance.ShowDialog(ActualMenuId);

    }   

    public void CancelSettings()
    {
        // As in ShowSettings, the callbacks fired while the UI is filled apply nothing.
        showGUI = false;

        // Reloading from disk discards unsaved edits before the widgets are refilled.
        SaveSettingsManager.Instance.Load();
        LoadSettings();
        showGUI = true;

        // Slider handlers already pushed edited volumes to MusicJukebox, so the saved ones are
        // reapplied here. The screen returns to the saved resolution through LateUpdate now that
        // showGUI is set.
        MusicJukebox.Get().SetGlobalMusicVolume(MusicVolume);
        MusicJukebox.Get().SetGlobalSoundVolume(SoundVolume);


    }

    /// <summary>
    /// Applies Resolutions[ResolutionID] in a mode chosen from FullScreen and FpsCap. Windowed mode
    /// disables the FPS cap toggle. initCam reinitialises the camera right after the switch.
    /// </summary>
    public void SwitchResolution(bool initCam = false)
    {
        // Captured once, so later calls compare against the refresh rate in use at the first
        // switch.
        if (InitialFps == 0)
            InitialFps = Screen.currentResolution.refreshRate;

        Helper.Log("Initial FPS: " + InitialFps);

        FullScreenMode aMode;

        if(FullScreen)  
        {
            // Example: a 144 Hz display with the cap on gives 144 > 100, so exclusive fullscreen
            // is used; otherwise a borderless fullscreen window is used.
            if(Screen.currentResolution.refreshRate > TopFps && FpsCap)
            {
                FpsCapToggle.interactable = true;
                aMode = FullScreenMode.ExclusiveFullScreen;
            }
            else
            {
                aMode = FullScreenMode.FullScreenWindow;
            }
        }
        else
        {
            FpsCapToggle.interactable = false;
            aMode = FullScreenMode.Windowed;
        }

        Screen.SetResolution(Resolutions[ResolutionID].width, Resolutions[ResolutionID].height, aMode, Resolutions[ResolutionID].refreshRate);

        if (initCam)
            Camera.main.GetComponent<CameraMovement>().InitCamera();

        // In a fullscreen window the cap toggle is enabled only when the entry's refresh rate
        // differs from InitialFps: with InitialFps 144, an entry at 60 enables it and one at 144
        // disables it.
        if (aMode == FullScreenMode.FullScreenWindow)
        {
            if (InitialFps != Resolutions[ResolutionID].refreshRate)
            {
                FpsCapToggle.interactable = true;
            } else
            {
                FpsCapToggle.interactable = false;
            }
        }
    }

    public void ResolutionSliderChange()
    {
        ResolutionID = Mathf.RoundToInt(ResolutionSlider.value);
        ShowResolutionText(ResolutionID);
    }

    /// <summary>
    /// Calls UpdateText on every TextId under Main and under the current level definition, inactive
    /// ones included, so hidden menus refresh too.
    /// </summary>
    public void LanguageSliderChange()
    {
        LanguageID = Mathf.RoundToInt(LanguageSlider.value);

        TextId[] TextIdInMainMenu = Main.Get().GetComponentsInChildren<TextId>(true);
        
        foreach (TextId textid in TextIdInMainMenu)
        {
            textid.UpdateText();    // vsetkym zmen text podla ID
        }

        if (Player.Get().LevelDefinitionScript != null)
        {
            TextId[] TextIdInLevel = Player.Get().LevelDefinitionScript.GetComponentsInChildren<TextId>(true);

            foreach (TextId textid in TextIdInLevel)
            {
                textid.UpdateText();    // vsetkym zmen text podla ID
            }

        }
    }

    public void FullscreenToggle()
    {
        FullScreen = FullScreenToggle.isOn;
        if (showGUI)
        {
            SwitchResolution(false);
        }
    }

    public void FPSToggle()
    {
        {
            FpsCap = FpsCapToggle.isOn;
            if (showGUI)
                SwitchResolution(false);
        }
    }

    public void VibrationToggleSwitch()
    {
        Vibration = VibrationToggle.isOn;
        // Sends a zero-intensity vibration to the active InControl device.
        InputManager.ActiveDevice.Vibrate(0f);

    }

    public void SwitchMusicVolume()
    {
        MusicJukebox.Get().SetGlobalMusicVolume(MusicVolume);

    }

    public void SwitchSoundVolume()
    {
        MusicJukebox.Get().SetGlobalSoundVolume(SoundVolume);
    }

    public void MusicSliderChange()
    {
        // Rounds the slider to a whole volume and applies it at once; CancelSettings restores the
        // saved value.
        MusicVolume = Mathf.RoundToInt(MusicSlider.value);
        TextMusic.text = MusicVolume.ToString();
        SwitchMusicVolume();
    }

    public void SoundSliderChange()
    {
        SoundVolume = Mathf.RoundToInt(SoundSlider.value);
        TextSound.text = SoundVolume.ToString();
        SwitchSoundVolume();
        // The test sound plays only while showGUI is set, so refilling the slider in LoadSettings
        // stays silent.
        if (showGUI)
            MusicJukebox.Get().PlaySound(TestSounds, Vector3.zero);
    }

    /// <summary>
    /// Polled each LateUpdate; the flag is cleared first so one Cancel press confirms only once.
    /// </summary>
    void GetControls()
    {
        if (Main.Get().CancelWasPressed)
        {
            Main.Get().CancelWasPressed = false;
            Debug.Log("Closing Settings dialog");
            ConfirmSettings();
        }
    }
}
