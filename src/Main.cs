/*
 * Acts as the game's lasting controller: one instance, made on demand from a Resources prefab and
 * kept across scene loads, that boots input, settings, menus and player systems and then either
 * runs a level already placed in the scene or starts a new game. Levels are addressed by their
 * index in LevelNames, whose parallel lists of time goals, screw goals and stage names FeedLevels
 * fills from each level prefab. Each level change goes through StartNextLevel, whose coroutine
 * fades out, destroys the current level, steps ActualLevelId one ahead past any "Empty" entries
 * and spawns the next prefab, so callers first set the id one below the wanted stage. Per-frame
 * polling turns debug keys into VSync and debug-text changes and turns Back or Pause into the
 * CancelWasPressed flag, while device events keep a de-duplicated list of controller styles for
 * connection messages.
 */
using System.Collections;
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Main : MonoBehaviour
{
    public InputModuleActionAdapter InputAdapter;

    public bool FirstTime = true;

    /// <summary>
    /// Index into LevelNames of the level being played; PrepareNewGame sets it to -1, and
    /// GetLevelID gives -1 for a name not in the list.
    /// </summary>
    public int ActualLevelId = 0;
    /// <summary>
    /// The live level instance; Start runs Init only while this is null, and SwitchLevelAnimation
    /// destroys and replaces it.
    /// </summary>
    private LevelDefinition ActualLevel;

    public LevelTitleAnimation LevelTitle;
    public FadeScreen FadeScreenInstance;
    public RectTransform CanvasRect;

    public CanvasScaler BubbleCanvas;

    public BubbleManager BubbleManagerInstance;



    public Menu_MainMenu MainMenuInstance;
    public Menu_Settings SettingsInstance;
    public Menu_RedefineKeys RedefineKeysInstance;
    public SlotsMenu SaveSlotsInstance;
    public Menu_LevelSelect LevelSelectInstance;
    public Menu_ConfirmationDialog ConfirmationDialogInstance;
    public InfoMessageManager InfoMessageManagerInstance;
    public IngameBar IngameBarInstance;
    public Menu_NextLevel NextLevelInstance;
    public Menu_Credits CreditsInstance;

    public HealthBar HealthBarEnemyPrefab;
    public SupportersList Supporters;

    public Leaderboards LeaderboardsInstance;

    public bool Pause = false;

    public bool IsInMainMenu = false;
    public bool IsInSubMenu;

    /// <summary>
    /// Set by GetControls on Back inside a submenu or on Pause; cleared by ResetCancel, which every
    /// level switch calls.
    /// </summary>
    public bool CancelWasPressed = false;

    public bool GamepadChange = false;

    public EventSystem EventSystemInstance;

    /// <summary>
    /// Order sets the level ids: entry i loads from "Levels/" + name, and its goals sit at the same
    /// index in TimeGoals, ScrewGoals and StageLocalizedNames.
    /// </summary>
    public List<string> LevelNames;
    public List<float> TimeGoals;
    public List<int> ScrewGoals;
    public List<string> StageLocalizedNames;

    public bool ButtonClicked = false;

    public bool TestLevel = false;

    /// <summary>
    /// Distinct DeviceStyle names already present or announced, so the attach message appears once
    /// per style.
    /// </summary>
    public List<string> DeviceNames;

    /// <summary>
    /// Stepped 0 to 4 by the Debug1 action and written to QualitySettings.vSyncCount.
    /// </summary>
    public int VSync = 1;

    public string VersionNumber;
    public string VersionDate;

    public CameraMovement MainCamera;

    public InControlInputModule InputModule;

    public bool LevelCutsceneWasPlayed = false;

    public bool DebugInfo = false;

    public AudioSource[] DefaultButtonSwitchSound;
    public AudioSource[] DefaultButtonClickSound;
    public AudioSource[] DefaultDialogCloseSound;

    public GameObject LastSelectedGUIElement;

    private static Main instance;
    /// <summary>
    /// The first call builds the instance from the "MainScript" prefab, keeps it through scene
    /// loads with DontDestroyOnLoad and also spawns a SteamManager; later calls return the stored
    /// instance.
    /// </summary>
    public static Main Get()
    { 
        if (instance == null) {
            Helper.Log("Instancing Main Script");
            instance = Instantiate(Resources.Load("MainScript", typeof(Main))) as Main;
            DontDestroyOnLoad(instance.gameObject);
            Instantiate(Resources.Load("SteamManager", typeof(SteamManager)));
        }
        return instance;
    }

    void Start()
    {
        // A level already set means initialisation has run, so Init is not repeated.
        if (ActualLevel == null)
        {
            Helper.Log("Main Init");
            Init();
        }     
    }
    
    void Awake()
    {
        Helper.Log("Main Script Found");
        // A Main placed in the scene becomes the instance here, so Get returns it instead of
        // spawning another.
        instance = this;
		FadeScreenInstance.Show(true, transform);
    }

	public void ResetCancel()
	{
		CancelWasPressed = false; 
	}

    /// <summary>
    /// Order matters: FeedLevels must fill LevelNames before any level lookup, and settings,
    /// bindings, hidden menus and player states are all set up before a level is chosen below.
    /// </summary>
    void Init()
    {
        InputAdapter.Init();
        InfoMessageManagerInstance.Init();

        Achievements.InitAchievements();
        LeaderboardsInstance.Init();
        FeedLevels();

        InputManager.OnDeviceAttached += (inputDevice) => DeviceAttached(inputDevice);
        InputManager.OnDeviceDetached += (inputDevice) => DeviceDetached(inputDevice);

        // Records the styles connected at boot, so attach events for those styles show no message.
        ClearDeviceNamesList();

        var resources = Resources.LoadAll("");
        RedefineKeysInstance.LoadBindings();
        Cursor.visible = false;

        MusicJukebox.Get().PlayMusic(4);

        SettingsInstance.LoadSettings();
        SettingsInstance.SwitchResolution();
        SettingsInstance.SwitchMusicVolume();
        SettingsInstance.SwitchSoundVolume();

        MainMenuInstance.gameObject.SetActive(false);
        SettingsInstance.gameObject.SetActive(false);
        SaveSlotsInstance.gameObject.SetActive(false);
        ConfirmationDialogInstance.gameObject.SetActive(false);
        RedefineKeysInstance.gameObject.SetActive(false);
        LevelSelectInstance.gameObject.SetActive(false);
        NextLevelInstance.gameObject.SetActive(false);
        CreditsInstance.gameObject.SetActive(false);

        PlayerStates.Instance.Init();

        MainCamera = Camera.main.GetComponent<CameraMovement>();

        ShowDebug();

        // ---- At this point needs a level in scene!

        LevelDefinition testingLevel = null;
        // Searches the root objects, including inactive children, for a LevelDefinition; the first
        // root that has one wins and is run as a test level instead of the normal sequence.
        Scene scene = SceneManager.GetActiveScene();
        foreach (GameObject go in scene.GetRootGameObjects())
        {
            LevelDefinition[] scripts = go.GetComponentsInChildren<LevelDefinition>(true);

            if (scripts.Length > 0)
            {
                testingLevel = scripts[0];
                break;
            }
        }

        if (testingLevel != null)
        {
            TestLevel = true;
            ActualLevel = testingLevel;
            // The object's name must match a LevelNames entry: "LevelW1S3" gives 4, an unlisted
            // name gives -1.
            ActualLevelId = GetLevelID(ActualLevel.gameObject.name);
            Helper.Log("LAUNCHING TESTING LEVEL with ID:" + ActualLevelId);
            IngameBarInstance.ShowBar();
            ActualLevel.Init();
        }
        else
        {
            // No level in the scene: hide the bar, fade over the player and go through the normal
            // switch from the start of the list.
            IngameBarInstance.ShowBar(false); 
            FadeScreenInstance.Show(true, Player.Get().transform);
            PrepareNewGame();
            Helper.Log("LAUNCHING NEW GAME:" + ActualLevelId);
            StartNextLevel(Player.Get().transform);
        }

    }

    public int GetLevelID(string levelName)
    {
        // Linear search giving the first matching index, or -1 when the name is absent.
        int foundId=-1;
        for(int i=0; i< LevelNames.Count; i++)
        {
           if(LevelNames[i] == levelName)
           {
                foundId = i;
                break;
           }
        }
        return foundId;
    }

    void Update()
    {
        GetControls();
    }

    void LateUpdate()
    {
        SettingsInstance.CheckResolutionChange();
    }

    public void CloseButtonSound()
    {
        if (!ButtonClicked)
        {
            // Silent while a button click is being handled.
            MusicJukebox.Get().PlaySound(DefaultDialogCloseSound, transform.position);
        }
    }
    
    public void SelectButton(GameObject firstObject)
    {
        // Clearing first makes the EventSystem fire a fresh selection, since it ignores a request
        // to select the already selected object.
        LastSelectedGUIElement = firstObject;
        EventSystemInstance.SetSelectedGameObject(null);
        EventSystemInstance.SetSelectedGameObject(firstObject);
    }

    /// <summary>
    /// Highest LevelNames index among the current save slot's level states; it starts at 0, so an
    /// empty list or only unknown names give 0.
    /// </summary>
    int LastPlayed()
    {
        int max = 0;

        for (int i = 0; i < SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates.Count; i++)
        {
            int idAux = GetLevelID(SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[i].LevelName);
            if (idAux > max)
            {
                max = idAux;
            }
        }

        return max;
    }

    /// <summary>
    /// Turns a candidate index into a playable one: a negative value falls back to LastPlayed, then
    /// "Empty" entries are skipped forward. The result equals LevelNames.Count when only Empty
    /// entries remain, so callers must clamp it.
    /// </summary>
    public int FindNextActiveLevel(int levelId)
    {
        int foundId = levelId;

        if(foundId < 0) { foundId = LastPlayed(); }

        while((foundId < LevelNames.Count) && LevelNames[foundId] == "Empty") { foundId++; }

        return foundId;
    }


    /*************************Show Level Animations***************************/

    public IEnumerator SwitchLevelAnimation(Transform fadePosition)
    {
        Player.Get().InitLevel(Player.Get().LevelDefinitionScript);

        Player.Get().Cutscene = true;
        BubbleManagerInstance.CanBeSkipped = false;
        // The wait below is realtime so it still runs out when PauseGame has set timeScale to 0.
        FadeScreenInstance.Show(true, fadePosition, false);

        yield return new WaitForSecondsRealtime(1.0f); //Fade

        InputManager.ActiveDevice.StopVibration();

        // The player is switched off and unparented before the level is destroyed, because
        // destroying a Unity object also destroys its children.
        Player.Get().gameObject.SetActive(false);
        Player.Get().transform.parent = null;

        MusicJukebox.Get().StopAllSounds();
        
        Helper.Log("Switching Level - Destroying Old One");
        if (ActualLevel != null)
        {
            // DestroyImmediate removes it at once; the loop below depends on Unity's null check
            // treating a destroyed object as null.
            DestroyImmediate(ActualLevel.gameObject);
        }
        while (ActualLevel != null)
        {
            yield return null;
            Helper.Log("Waiting for Level Destroy");
        }

        // Steps one ahead of ActualLevelId; a level id of -2 (an unknown name in StartHighestLevel)
        // makes it resume at the highest stage in the save slot instead.
        ActualLevelId = FindNextActiveLevel(ActualLevelId + 1);

        // Clamp: with 53 names an id of 53 becomes 52, so running past the end replays the last
        // level.
        if (ActualLevelId >= LevelNames.Count)
        {
            ActualLevelId--;
        }

        // Restores the running time scale in case the switch began from a paused menu.
        PauseGame(false);

        SaveSlotsInstance.gameObject.SetActive(false);
        IsInMainMenu = false;
        IsInSubMenu = false;
        ResetCancel();
        CreditsInstance.gameObject.SetActive(false);
        ConfirmationDialogInstance.gameObject.SetActive(false);
        LevelSelectInstance.gameObject.SetActive(false);
        NextLevelInstance.gameObject.SetActive(false);

        BubbleManagerInstance.HideBubble();
        BubbleManagerInstance.CanSkip = true;
        BubbleManagerInstance.InitSkip(false);
        Get().BubbleManagerInstance.DisableButtonInfo();

        yield return null;

        //Cambiar si hay alguna otra forma en la que tiene que empezar
        PlayerStates.Instance.ActualForm = PlayerStates.Type.Robot;
        PlayerStates.Instance.ShowEffects(false);

        // Must follow the clamp above, or indexing LevelNames would fail at the end of the list.
        StartLevel(LevelNames[ActualLevelId]);
        ShowIngameGui();

        Player.Get().gameObject.SetActive(true);
        Player.Get().PlayerAnimator.gameObject.layer = (int)PhysicsLayer.PLAYER;
    }

    public void ShowIngameGui()
    {
        // Stage 0 runs without the in-game bar; every later stage shows it.
        if(ActualLevelId > 0)
        {
            IngameBarInstance.ShowBar();
        }
        else
        {
            IngameBarInstance.ShowBar(false);
        }
    }

    public void QuitLevel()
    {
        // Hides the energy display, turns off the reverb zone and resets the form to Robot, then
        // restarts the game from stage 0 with the fade centred on the camera.
        Camera.main.GetComponent<Animator>().SetTrigger("HideEnergy");
        PlayerStates.Instance.ReverbZone.gameObject.SetActive(false);
        PlayerStates.Instance.ActualForm = PlayerStates.Type.Robot;
        PrepareNewGame();
        StartNextLevel(MainCamera.transform);
    }

    public void StartNextLevel(Transform fadePosition)
    {
        // Runs on Main, which survives scene loads, so the coroutine is not stopped with the level
        // it destroys.
        StartCoroutine(SwitchLevelAnimation(fadePosition));
    }

    /*************************SAVE***************************/

    public void PrepareNewGame()
    {
        // -1 combined with the +1 step in SwitchLevelAnimation starts at stage 0.
        ActualLevelId = -1;
        FirstTime = true;  
    }

    public void StartHighestLevel()
    {
        int slot = SaveManager.Instance.ActualSaveSlot;
        // One below the saved highest level because the switch adds one back: "LevelW1S4" (id 5)
        // stores 4 and the switch plays 5.
        ActualLevelId = Get().GetLevelID(SaveManager.Instance.State.Slots[slot].HighestLevel)-1;
        Helper.Log("Loading level: " + SaveManager.Instance.State.Slots[slot].HighestLevel + " with save ID: " + Get().ActualLevelId);
        StartNextLevel(Player.Get().transform);
    }

    /*************************Level SCENE SPAWN***************************/

    public void StartLevel(string levelName)
    {
        // The name must match a prefab under Resources/Levels that carries a LevelDefinition.
        ActualLevel = Instantiate(Resources.Load("Levels/" + levelName, typeof(LevelDefinition))) as LevelDefinition;
        ActualLevel.Init();
        Helper.Log("Level Loaded: " + ActualLevel);
    }

    /**********************PAUSE GAME*************************/

    public void PauseGame(bool pause)
    {
        Pause = pause;

        if (Pause)
        {
            // At 0 all Time.deltaTime-driven motion stops; only realtime waits keep counting.
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1.2f; //VERY IMPORTANT!! EULER INTEGRATION WITH NORMAL TIME SCALE (1.0F) FAILS
        }
    }

    private void ShowDebug()
    {
        if (DebugInfo)
        {
            MainMenuInstance.ResolutionText.gameObject.SetActive(true);
        }
        else
        {
            MainMenuInstance.ResolutionText.gameObject.SetActive(false);
        }
    }
    
    private void GetControls()
    {
        if (InputAdapter.actions.Debug1.WasPressed)
        {
            // Cycle example: 1, 2, 3, 4, then back to 0.
            VSync++;
            if (VSync > 4)
            {
                VSync = 0;
            }
            QualitySettings.vSyncCount = VSync;

        }
        if (InputAdapter.actions.Debug2.WasPressed)
        {
            DebugInfo = !DebugInfo;
            ShowDebug();
        }

        // While a fade runs or a click is being handled, Back and Pause are ignored; the debug
        // keys above still work.
        if (FadeScreenInstance.Fading() || ButtonClicked)
        {
            return;
        }

        // Back counts only inside a submenu; Pause below raises the same flag anywhere.
        if (InputAdapter.actions.Back.WasPressed && IsInSubMenu)
        {
            CancelWasPressed = true;
            return;
        }

        if (InputAdapter.actions.Pause.WasPressed)
        {
            CancelWasPressed = true;
        }
    }

    //Gamepad info

    private bool isInDeviceList(string deviceToAdd)
    {
        bool exists = false;

        for (int i = 0; i < DeviceNames.Count; i++)
        {
            if (deviceToAdd == DeviceNames[i])
            {
                exists = true;
                break;
            }
        }

        return exists;
    }

    private void ShowAttachedControllerMessage(InputDevice device)
    {
        // The style is recorded after its message, so more devices of that style stay silent until
        // a detach rebuilds the list.
        if (!isInDeviceList(device.DeviceStyle.ToString()))
        {
            // The localized "gamepad1" text is a format string that takes the device style as its
            // first argument.
            string message = string.Format(Localization.Instance.GetText("gamepad1"), device.DeviceStyle);
            InfoMessageManagerInstance.ShowInfoMessage(0, message);
            DeviceNames.Add(device.DeviceStyle.ToString());
        }
    }

    void DeviceAttached(InputDevice device)
    {
        GamepadChange = true;
        Helper.Log("Attached gamepad: " + device.DeviceStyle);
        // Devices of Unknown style produce no message and are not recorded here.
        if (device.DeviceStyle != InputDeviceStyle.Unknown)
        {
            ShowAttachedControllerMessage(device);
        }
    }

    void DeviceDetached(InputDevice device)
    {
        GamepadChange = true;
        // Rebuilding from the connected devices drops styles no longer present, so attaching one
        // of them again shows the message again.
        ClearDeviceNamesList();
        Helper.Log("Detached gamepad: " + device.DeviceStyle);
    }

    private void ClearDeviceNamesList()
    {
        // A fresh list of the distinct connected styles; Unknown ones are included here, unlike in
        // DeviceAttached.
        DeviceNames = new List<string>();
        for (int i = 0; i < InputManager.Devices.Count; i++)
        {
            string deviceName = InputManager.Devices[i].DeviceStyle.ToString();

            if (!isInDeviceList(InputManager.Devices[i].DeviceStyle.ToString()))
            {
                Helper.Log("Gamepad init: " + deviceName);
                DeviceNames.Add(deviceName);
            }
        }
    }

    /*********************FEED LEVELS*********************/

    public void FeedLevels()
    {
        // This order is the play order and the id space used by GetLevelID, LastPlayed and the
        // save data.
        LevelNames = new List<string>();

        LevelNames.Add("LevelIntro");
        LevelNames.Add("LevelTutorialJumping");
        LevelNames.Add("LevelW1S2");
        LevelNames.Add("LevelW1S9");
        LevelNames.Add("LevelW1S3");
        LevelNames.Add("LevelW1S4");
        LevelNames.Add("LevelW1S5");
        LevelNames.Add("LevelPreciseJumping");
        LevelNames.Add("LevelTutorialDoubleJump2");
        LevelNames.Add("LevelSystemFailure");
        LevelNames.Add("LevelFirstAssault");
        LevelNames.Add("LevelBadbertIntroduction");
        LevelNames.Add("LevelShaftDoors");
        LevelNames.Add("LevelBossMCHammer");
        LevelNames.Add("LevelW1S7_B");
        LevelNames.Add("LevelW1S8_B");
        LevelNames.Add("LevelTutorialDash");
        LevelNames.Add("LevelW1S6_C");
        LevelNames.Add("LevelJumpingEnemies");
        LevelNames.Add("LevelFlames");
        LevelNames.Add("LevelMultidash2");
        LevelNames.Add("LevelUpAndDown_B");
        LevelNames.Add("LevelDashingMidair_B");
        LevelNames.Add("LevelLaserGoingUp");
        LevelNames.Add("LevelDashingTwoWays_B");
        LevelNames.Add("LevelCollectingScrewsB");
        LevelNames.Add("LevelRocket");
        LevelNames.Add("LevelJungleFirstSwim");
        LevelNames.Add("LevelJungleMagneticWalls");
        LevelNames.Add("LevelScannersSimple");
        LevelNames.Add("LevelJungleFirstBigScanner");
        LevelNames.Add("LevelScannersComplexB");
        LevelNames.Add("LevelTutorialExtraJumping");
        LevelNames.Add("LevelHorizontalPowerHammersB");
        LevelNames.Add("LevelExtraJumpingAndMagWallsB");
        LevelNames.Add("LevelExplodingLemmings");
        LevelNames.Add("LevelExtraJumpingLonger");
        LevelNames.Add("LevelAmbushWithMovingPlatform");
        LevelNames.Add("LevelThreeButtonsFast");
        LevelNames.Add("LevelBossSpeedB");
        LevelNames.Add("LevelMoonIntro");
        LevelNames.Add("LevelMoonForceFields_B");
        LevelNames.Add("LevelTutorialEnergy");
        LevelNames.Add("LevelMoonDashingDown");
        LevelNames.Add("LevelMoonEvilPlan");
        LevelNames.Add("LevelMoonEnergyLongB");
        LevelNames.Add("LevelMoonEnergyRigthLeft");
        LevelNames.Add("LevelMoonCrateTutorial");
        LevelNames.Add("LevelMoonTwoCratesAndEnergy");
        LevelNames.Add("LevelMoonMagBombAndEnemies");
        LevelNames.Add("LevelMoonExplosiveBoxes");
        LevelNames.Add("LevelMoonLasersChasingEnergyB");
        LevelNames.Add("LevelMoonBossFight");


        TimeGoals = new List<float>();
        ScrewGoals = new List<int>();
        StageLocalizedNames = new List<string>();

        // Each name adds exactly one entry to each parallel list, keeping indices aligned; "Empty"
        // gets zero goals and "lEmpty".
        for (int i = 0; i < LevelNames.Count; i++)
        {
            if (LevelNames[i] != "Empty")
            {
                LevelDefinition ld = Resources.Load("Levels/" + LevelNames[i], typeof(LevelDefinition)) as LevelDefinition;
                TimeGoals.Add(ld.TimeToFinish);
                // The screw goal counts every CollectibleScrew in the prefab, inactive ones
                // included.
                CollectibleScrew[] theArray = ld.GetComponentsInChildren<CollectibleScrew>(true);

                ScrewGoals.Add(theArray.Length);
                StageLocalizedNames.Add(ld.StageLocalizedName);
            }
            else
            {
                TimeGoals.Add(0);
                ScrewGoals.Add(0);
                StageLocalizedNames.Add("lEmpty");
            }

        }
    }
}
