// The host's part: what the Unity editor and engine would provide. Builds in code, blank where art
// would be, the prefabs that the game loads by name and the scene objects it dereferences, wires the
// listeners a scene wires, then brings the scene in. Tests boot the game through the same builder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Boot runs the builders in order: BuildPrefabs registers every asset loaded by name, and
/// BuildScene makes the camera, Localization and Cheats objects. Each builder sets by hand only the
/// fields whose values matter. Fill then gives every field still unset its inspector default, both
/// in Register for prefabs and directly for the scene objects.
/// </summary>
public static class GameBuilder
{
    /// <summary>
    /// Assembly of GameObject; FillObject searches it for a concrete type when a field's declared
    /// engine type is abstract.
    /// </summary>
    static readonly Assembly standIn = typeof(GameObject).Assembly;
    /// <summary>
    /// Assembly of Main. Serialized stops walking base types once a type leaves it, and Fill and
    /// FillObject only fill components and nested objects declared in it.
    /// </summary>
    static readonly Assembly game = typeof(Main).Assembly;

    /// <summary>Resets the stand-in as a new process would have it, builds the assets and the scene and calls Main.Get().</summary>
    public static Main Boot()
    {
        Host.Reset();
        PlayerPrefs.Reload();
        // AssetMode stays on only for the building steps; the finally clears it even when a
        // builder throws, so a failed Boot does not leave it set.
        GameObject.AssetMode = true;
        List<GameObject> scene;
        try
        {
            BuildPrefabs();
            scene = BuildScene();
        }
        finally { GameObject.AssetMode = false; }
        // The scene is loaded only after every prefab is registered and AssetMode is off, and
        // Main.Get() is called last, once the scene is in.
        Host.LoadIntoScene(scene.ToArray());
        return Main.Get();
    }

    /************************* generic inspector defaults *************************/

    static IEnumerable<FieldInfo> Serialized(Type type)
    {
        // Walks from the type up through its base types while they are in the game's assembly,
        // yielding the fields the inspector would show: public or marked [SerializeField], not
        // [NonSerialized], not readonly. DeclaredOnly keeps a base field from being yielded once
        // per derived level. For example, a private [SerializeField] field is yielded, and a
        // public readonly one is not.
        for (Type t = type; t != null && t.Assembly == game; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly)
                    yield return f;
    }

    /// <summary>Singletons and objects that the game itself creates or finds: never given a blank copy.</summary>
    static readonly Type[] shared = { typeof(Main), typeof(Player), typeof(PlayerStates), typeof(PlayerEnergyForm), typeof(MusicJukebox),
        typeof(SaveManager), typeof(SaveSettingsManager), typeof(Localization), typeof(CameraMovement), typeof(LevelDefinition) };

    /// <summary>
    /// Gives every still-unset serialized field of the game's components under root what the inspector
    /// would: "" for strings, empty arrays and lists, new serializable objects, a blank child object for
    /// a reference to a component or a GameObject (a separate blank asset for a field named as a prefab),
    /// and for the shared objects the one under root, if any.
    /// </summary>
    public static void Fill(GameObject root, int depth = 0)
    {
        // ToList takes a snapshot first, because FillObject adds children and components under
        // root while the loop runs; true includes inactive children. For example, a game component
        // with an unset Button field gets a child named after the field, carrying a new Button.
        foreach (Component c in root.GetComponentsInChildren<Component>(true).ToList())
            if (c.GetType().Assembly == game) FillObject(c, c.gameObject, root, depth);
    }

    /// <summary>
    /// Fills the fields of target, which is a component or a nested serializable object. Owner is
    /// the GameObject that receives the blank children, and root is searched for the shared
    /// objects. Depth limits how deep new game components are created and filled.
    /// </summary>
    static void FillObject(object target, GameObject owner, GameObject root, int depth)
    {
        foreach (FieldInfo f in Serialized(target.GetType()))
        {
            object value = f.GetValue(target);
            Type t = f.FieldType;
            // A field already set is kept. Value-type fields are boxed and never null, so ints,
            // floats and structs are always kept. A Unity object counts as unset when it compares
            // equal to null through UnityEngine.Object's operator.
            if (value is UnityEngine.Object o ? o != null : value != null) continue;
            if (t == typeof(string)) f.SetValue(target, "");
            else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
            else if (t == typeof(GameObject)) f.SetValue(target, Child(owner, f.Name));
            else if (typeof(Component).IsAssignableFrom(t))
            {
                // Shared types are matched by exact field type. The field gets the first instance
                // found under root, or stays null when root has none. For example, a Player field
                // on a menu stays null unless a Player sits under the same root.
                if (shared.Contains(t)) f.SetValue(target, root.GetComponentsInChildren(t).FirstOrDefault());
                else if (t.Assembly == game && !t.IsAbstract && depth < 3)
                {
                    // A field whose name contains Prefab gets a separate top-level object, so the
                    // prefab is not part of the owner's hierarchy. Starting from Fill at depth 0,
                    // new game components are made at depths 1 to 3. The game-component fields of
                    // those at depth 3 stay null.
                    GameObject made = f.Name.Contains("Prefab") ? new GameObject(f.Name) : Child(owner, f.Name);
                    f.SetValue(target, made.AddComponent(t));
                    Fill(made, depth + 1);
                }
                else if (t.Assembly == game) { }
                else if (t == typeof(Transform) || t == typeof(RectTransform)) f.SetValue(target, Child(owner, f.Name).transform);
                else
                {
                    // For an abstract engine type, this takes the first non-abstract type in the
                    // standIn assembly that derives from it, in GetTypes order; if there is none,
                    // the field stays null.
                    Type concrete = t.IsAbstract ? standIn.GetTypes().FirstOrDefault(x => t.IsAssignableFrom(x) && !x.IsAbstract) : t;
                    if (concrete != null) f.SetValue(target, Child(owner, f.Name).AddComponent(concrete));
                }
            }
            else if (typeof(UnityEngine.Object).IsAssignableFrom(t))
            {
                // Engine objects that are not components are created only when they have a
                // parameterless constructor, public or not, which Activator.CreateInstance(t,
                // true) can call; otherwise they stay null.
                if (!t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    f.SetValue(target, Activator.CreateInstance(t, true));
            }
            else if (t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                // A serializable class with a public parameterless constructor is created. If it
                // is the game's own type, its fields are filled in turn against the same owner, so
                // its blank children hang under the component's object.
                object inner = Activator.CreateInstance(t);
                f.SetValue(target, inner);
                if (t.Assembly == game) FillObject(inner, owner, root, depth);
            }
        }
    }

    /// <summary>
    /// Lookup by a runtime Type, used for the shared case; it includes inactive children and any
    /// subclass of t.
    /// </summary>
    static Component[] GetComponentsInChildren(this GameObject go, Type t) =>
        go.GetComponentsInChildren<Component>(true).Where(t.IsInstanceOfType).ToArray();

    /// <summary>
    /// SetParent with false keeps the new object's local transform, so positions set later through
    /// localPosition are relative to the parent.
    /// </summary>
    public static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static T Add<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

    /// <summary>
    /// Names are numbered from 1: Many(root, "SwitchSound", 1) gives one AudioSource on a child
    /// named SwitchSound1.
    /// </summary>
    static T[] Many<T>(GameObject parent, string name, int count) where T : Component =>
        Enumerable.Range(0, count).Select(i => Add<T>(parent, name + (i + 1))).ToArray();

    /// <summary>Wires a click as the scene does: through the button's DelayedOnClick where it has one.</summary>
    static void Wire(Button button, UnityEngine.Object target, string method, params object[] args)
    {
        // A button with DelayedOnClick gets the listener on that component's onClick, created if
        // still null, instead of on the Button's own. The args are stored with the persistent
        // listener, so Wire(slot, slots, "StartGame", 2) passes 2 to StartGame.
        DelayedOnClick delayed = button.GetComponent<DelayedOnClick>();
        if (delayed == null) button.onClick.AddPersistentListener(target, method, args);
        else (delayed.onClick ??= new UnityEngine.Events.UnityEvent()).AddPersistentListener(target, method, args);
    }

    /// <summary>Buttons stacked from the top, so navigation goes down the list in order.</summary>
    static Button[] Column(GameObject parent, string name, int count)
    {
        // Buttons step 40 units down, so button 0 is at y 0 and button 3 at y -120. Because Column
        // adds DelayedOnClick, Wire must be called after Column for the click to go through it.
        // The Text child added here is what Texts reads back.
        Button[] buttons = Many<Button>(parent, name, count);
        for (int i = 0; i < count; i++)
        {
            buttons[i].transform.localPosition = new Vector3(0f, -40f * i, 0f);
            buttons[i].gameObject.AddComponent<DelayedOnClick>();
            Add<TextMeshProUGUI>(buttons[i].gameObject, "Text");
        }
        return buttons;
    }

    /// <summary>
    /// Returns the labels in button order; a button without a TextMeshProUGUI gives null.
    /// </summary>
    static TextMeshProUGUI[] Texts(Button[] buttons) => buttons.Select(b => b.GetComponentInChildren<TextMeshProUGUI>(true)).ToArray();

    /************************* prefabs *************************/

    public static void Register(string path, GameObject prefab)
    {
        // Fill runs before registering and keeps the values a builder set by hand, so a path loads
        // a prefab whose other serialized fields already have their defaults.
        Fill(prefab);
        Resources.Register(path, prefab);
    }

    static void BuildPrefabs()
    {
        Register("MainScript", MainScript());
        Register("SteamManager", new GameObject("SteamManager", typeof(SteamManager)));
        Register("MusicJukebox", Jukebox());
        Register("Prefabs/Controllable/MainCharacter", Character());
        Register("Prefabs/Controllable/MainCharacterEnergy", EnergyCharacter());
        Register("CameraPixelated", new GameObject("CameraPixelated", typeof(Camera), typeof(PixelatedCamera)));
        Register("EndRegular", new GameObject("EndRegular", typeof(EndLevelDoorController)));
        // FeedLevels lists the names, then reads each level prefab, which does not exist yet.
        Main feeder = new GameObject("Feeder").AddComponent<Main>();
        try { feeder.FeedLevels(); } catch (NullReferenceException) { }
        // Distinct registers each name once, and the name "Empty" gets no level prefab.
        foreach (string level in feeder.LevelNames.Distinct().Where(n => n != "Empty")) Register("Levels/" + level, Level(level));
    }

    /// <summary>
    /// Builds the root that holds Main and its managers. Each menu sits on a child of the root, and
    /// references that the game reads from these objects are set by hand. Register's Fill supplies
    /// everything else.
    /// </summary>
    static GameObject MainScript()
    {
        var root = new GameObject("MainScript", typeof(Main), typeof(SaveManager), typeof(SaveSettingsManager), typeof(InputModuleActionAdapter),
            typeof(EventSystem), typeof(PlayerStates));
        Main main = root.GetComponent<Main>();
        main.InputAdapter = root.GetComponent<InputModuleActionAdapter>();
        main.InputModule = root.GetComponent<InControlInputModule>();
        main.EventSystemInstance = root.GetComponent<EventSystem>();
        main.VersionNumber = "1.0";
        main.VersionDate = "2026";
        // Each default sound is an array holding a single AudioSource.
        main.DefaultButtonSwitchSound = Many<AudioSource>(root, "SwitchSound", 1);
        main.DefaultButtonClickSound = Many<AudioSource>(root, "ClickSound", 1);
        main.DefaultDialogCloseSound = Many<AudioSource>(root, "CloseSound", 1);
        main.HealthBarEnemyPrefab = Asset<HealthBar>("HealthBar");

        var bubbles = main.BubbleManagerInstance = Add<BubbleManager>(root, "BubbleManager");
        bubbles.BubbleTextID = bubbles.gameObject.AddComponent<TextId>();
        bubbles.BubbleText = bubbles.gameObject.AddComponent<TextMeshProUGUI>();
        bubbles.InitialBubbleFontSize = 8;
        bubbles.OneCharacterDelay = 0.02f;
        bubbles.SkipTime = 1f;
        main.FadeScreenInstance = Add<FadeScreen>(root, "FadeScreen");
        main.LevelTitle = Add<LevelTitleAnimation>(root, "LevelTitle");
        main.LevelTitle.LetterPrefab = Asset<LetterAnimator>("Letter");
        main.InfoMessageManagerInstance = Add<InfoMessageManager>(root, "InfoMessages");
        main.InfoMessageManagerInstance.messagePrefab = Asset<InfoMessage>("InfoMessage");
        main.LeaderboardsInstance = Add<Leaderboards>(root, "Leaderboards");
        main.Supporters = Add<SupportersList>(root, "Supporters");

        var ingame = main.IngameBarInstance = Add<IngameBar>(root, "IngameBar");
        // The heart prefab is a separate top-level object, not a child of IngameBar.
        ingame.HeartPrefab = new GameObject("Heart", typeof(Animator)).GetComponent<Animator>();

        var menu = main.MainMenuInstance = Add<Menu_MainMenu>(root, "MainMenu");
        // There are five buttons; the third and fourth are wired to Credits and SupportUs but are
        // not stored in any of the menu's fields.
        Button[] mainButtons = Column(menu.gameObject, "Button", 5);
        menu.BtnPlay = mainButtons[0];
        menu.BtnOptions = mainButtons[1];
        menu.BtnQuit = mainButtons[4];
        Wire(mainButtons[0], menu, "PlayGame");
        Wire(mainButtons[1], menu, "ShowSettings");
        Wire(mainButtons[2], menu, "Credits");
        Wire(mainButtons[3], menu, "SupportUs");
        Wire(mainButtons[4], menu, "QuitGame");

        var slots = main.SaveSlotsInstance = Add<SlotsMenu>(root, "SaveSlots");
        slots.SlotButton = Column(slots.gameObject, "Slot", 3);
        slots.DeleteButton = Many<Button>(slots.gameObject, "Delete", 3);
        // Each Delete sits right of its slot, so Right from a saved slot reaches it.
        for (int i = 0; i < 3; i++) slots.DeleteButton[i].transform.localPosition = new Vector3(100f, -40f * i, 0f);
        // Caption i is the label inside slot button i, while the TextTime texts are separate
        // children of the menu, not of the buttons.
        slots.Caption = Texts(slots.SlotButton);
        slots.TextTime = Many<TextMeshProUGUI>(slots.gameObject, "Time", 3);
        slots.ButtonCancel = Add<Button>(slots.gameObject, "Cancel");
        for (int i = 0; i < 3; i++)
        {
            // The slot index is the listener's argument, so slot button 1 calls StartGame(1) and
            // its delete button calls DeleteSlot(1).
            Wire(slots.SlotButton[i], slots, "StartGame", i);
            Wire(slots.DeleteButton[i], slots, "DeleteSlot", i);
        }
        Wire(slots.ButtonCancel, slots, "CloseSlotsMenu");

        var dialog = main.ConfirmationDialogInstance = Add<Menu_ConfirmationDialog>(root, "ConfirmationDialog");
        dialog.Buttons = Column(dialog.gameObject, "Button", 6);
        dialog.ButtonTexts = Texts(dialog.Buttons);
        // Dialog button i calls PressButton(i), for i from 0 to 5.
        for (int i = 0; i < 6; i++) Wire(dialog.Buttons[i], dialog, "PressButton", i);

        var settings = main.SettingsInstance = Add<Menu_Settings>(root, "Settings");
        settings.ResolutionSlider = Add<Slider>(settings.gameObject, "Resolution");
        settings.LanguageSlider = Add<Slider>(settings.gameObject, "Language");
        settings.MusicSlider = Add<Slider>(settings.gameObject, "Music");
        settings.SoundSlider = Add<Slider>(settings.gameObject, "Sound");
        settings.FullScreenToggle = Add<Toggle>(settings.gameObject, "FullScreen");
        settings.FpsCapToggle = Add<Toggle>(settings.gameObject, "FpsCap");
        settings.VibrationToggle = Add<Toggle>(settings.gameObject, "Vibration");
        // This array, not the order of creation, sets the vertical order: Resolution at y 0 down
        // to Language at y -240.
        Selectable[] settingsOrder = { settings.ResolutionSlider, settings.FullScreenToggle, settings.FpsCapToggle, settings.VibrationToggle,
            settings.MusicSlider, settings.SoundSlider, settings.LanguageSlider };
        for (int i = 0; i < settingsOrder.Length; i++) settingsOrder[i].transform.localPosition = new Vector3(0f, -40f * i, 0f);
        // Music and sound range over whole numbers up to 10, and language up to 8.
        // ResolutionSlider keeps its default maxValue, and minValue is left unset on all four.
        foreach (Slider s in new[] { settings.ResolutionSlider, settings.LanguageSlider, settings.MusicSlider, settings.SoundSlider }) s.wholeNumbers = true;
        settings.MusicSlider.maxValue = settings.SoundSlider.maxValue = 10;
        settings.LanguageSlider.maxValue = 8;
        settings.ResolutionSlider.onValueChanged.AddPersistentListener(settings, "ResolutionSliderChange");
        settings.LanguageSlider.onValueChanged.AddPersistentListener(settings, "LanguageSliderChange");
        settings.MusicSlider.onValueChanged.AddPersistentListener(settings, "MusicSliderChange");
        settings.SoundSlider.onValueChanged.AddPersistentListener(settings, "SoundSliderChange");
        settings.FullScreenToggle.onValueChanged.AddPersistentListener(settings, "FullscreenToggle");
        settings.FpsCapToggle.onValueChanged.AddPersistentListener(settings, "FPSToggle");
        settings.VibrationToggle.onValueChanged.AddPersistentListener(settings, "VibrationToggleSwitch");
        Button[] settingsButtons = Column(settings.gameObject, "Button", 3);
        // Moves the three buttons below the seven settings, to y -280, -320 and -360, replacing
        // the positions Column gave them.
        for (int i = 0; i < 3; i++) settingsButtons[i].transform.localPosition = new Vector3(0f, -40f * (settingsOrder.Length + i), 0f);
        Wire(settingsButtons[0], settings, "RedefineKeys");
        Wire(settingsButtons[1], settings, "ConfirmSettings");
        Wire(settingsButtons[2], settings, "CancelSettings");

        var keys = main.RedefineKeysInstance = Add<Menu_RedefineKeys>(root, "RedefineKeys");
        // One row per action 0..8 of GetActionFromButtonID, then Reset and Back.
        Button[] keyButtons = Column(keys.gameObject, "Action", 11);
        // Only the first nine rows are action buttons; rows 9 and 10 (Reset and Back) are wired
        // below but left out of ControlButtons.
        keys.ControlButtons = keyButtons.Take(9).ToArray();
        keys.ControlButtonTexts = Texts(keys.ControlButtons);
        for (int i = 0; i < 9; i++) Wire(keyButtons[i], keys, "PressRedefineButton", i);
        Wire(keyButtons[9], keys, "PressResetButton");
        Wire(keyButtons[10], keys, "CloseDialog");
        var textures = keys.ButtonTexturesInstance = keys.gameObject.AddComponent<ButtonTextures>();
        // Thirty-five sprites, named Button0 to Button34.
        textures.Variants = Enumerable.Range(0, 35).Select(i => new Sprite { name = "Button" + i }).ToArray();
        // Key icons blink through their Animator when a key clashes (BlinkObject).
        textures.ButtonImagePrefab = Asset<TutorialElementImage>("ButtonImage");
        textures.KeyTextPrefab = Asset<TutorialElementText>("KeyText");
        textures.ButtonTextPrefab = Asset<TutorialElementText>("ButtonText");
        foreach (Component icon in new Component[] { textures.ButtonImagePrefab, textures.KeyTextPrefab, textures.ButtonTextPrefab }) icon.gameObject.AddComponent<Animator>();
        keys.WarningAnimator = keys.gameObject.AddComponent<Animator>();

        var select = main.LevelSelectInstance = Add<Menu_LevelSelect>(root, "LevelSelect");
        select.LevelButtonPrefab = LevelButton();
        // Four full rows of 13: one button per stage after LevelIntro.
        select.NumberOfColumns = 13;
        select.MaxLevels = 52;
        // Column puts Cancel at y 0 and Unlock at y -40; only Cancel's label is kept.
        Button[] selectButtons = Column(select.gameObject, "Button", 2);
        select.ButtonCancel = selectButtons[0];
        select.ButtonUnlock = selectButtons[1];
        select.ButtonCancelText = Texts(selectButtons)[0];
        Wire(select.ButtonCancel, select, "CloseDialog");
        Wire(select.ButtonUnlock, select, "UnlockAll");

        var next = main.NextLevelInstance = Add<Menu_NextLevel>(root, "NextLevel");
        next.Buttons = Column(next.gameObject, "Button", 3);
        TextMeshProUGUI[] nextTexts = Texts(next.Buttons);
        // The labels map in order: Next, Restart, Levels.
        next.NextText = nextTexts[0];
        next.RestartText = nextTexts[1];
        next.LevelsText = nextTexts[2];
        Wire(next.Buttons[0], next, "StartNextLevel");
        Wire(next.Buttons[1], next, "RestartLevel");
        Wire(next.Buttons[2], next, "ShowLevelSelection");
        main.CreditsInstance = Add<Menu_Credits>(root, "Credits");
        return root;
    }

    /// <summary>The level select's button: the focusable child carries the highlight and starts the button's level.</summary>
    static Menu_LevelSelectButton LevelButton()
    {
        // This object is not under MainScript, so Register's Fill of that root never reaches it,
        // and Fill is called here instead.
        var go = new GameObject("LevelButton");
        var levelButton = go.AddComponent<Menu_LevelSelectButton>();
        levelButton.LevelButton = Add<Button>(go, "Button");
        levelButton.LevelButton.gameObject.AddComponent<Menu_LevelSelectButtonHighlight>();
        levelButton.LevelButton.gameObject.AddComponent<DelayedOnClick>();
        Wire(levelButton.LevelButton, levelButton, "StartLevel");
        Fill(go);
        return levelButton;
    }

    /// <summary>A separate prefab asset holding one component of the game, filled with its defaults.</summary>
    public static T Asset<T>(string name) where T : Component
    {
        // The asset is a separate top-level object that the Fill of the object referencing it does
        // not reach, so it is filled here.
        var go = new GameObject(name);
        T c = go.AddComponent<T>();
        Fill(go);
        return c;
    }

    static GameObject Jukebox()
    {
        var root = new GameObject("MusicJukebox", typeof(MusicJukebox));
        var jukebox = root.GetComponent<MusicJukebox>();
        // Tracks 0..23, the highest id the code plays (20 is the credits' song, whose clip length times the scrolling).
        jukebox.MusicArray = Enumerable.Range(0, 24).Select(i => new GameObject("Track" + i, typeof(AudioSource)).GetComponent<AudioSource>()).ToArray();
        // Every clip is 120 seconds long, so anything timed by a clip's length gets that figure.
        foreach (AudioSource track in jukebox.MusicArray) track.clip = new AudioClip { name = track.name, length = 120f };
        jukebox.MainMixer = new AudioMixer();
        jukebox.TransitionSpeed = 1f;
        return root;
    }

    static GameObject Character()
    {
        var root = new GameObject("MainCharacter", typeof(Rigidbody2D), typeof(Player));
        root.layer = (int)PhysicsLayer.PLAYER;
        root.tag = "Player";
        // The robot's body, which contacts, scanners and triggers receive.
        root.AddComponent<BoxCollider2D>().size = new Vector2(8f, 16f);
        Player player = root.GetComponent<Player>();
        player.PlayerRB = root.GetComponent<Rigidbody2D>();
        player.PlayerAnimator = Add<Animator>(root, "Graphics");
        player.PlayerSprite = player.PlayerAnimator.gameObject.AddComponent<SpriteRenderer>();
        // A death throws the dead body's pieces and restarts at the first one.
        player.DeadBodyPrefab_Mechanic = Asset<DeadBodyAnimation>("DeadBody");
        // The dead body gets exactly one Rigidbody2D part, so its piece array has a first element.
        player.DeadBodyPrefab_Mechanic.RigidBodies = new[] { Add<Rigidbody2D>(player.DeadBodyPrefab_Mechanic.gameObject, "Part") };
        player.GroundContact = Contact(root, "GroundContact", player);
        player.LadderContact = Contact(root, "LadderContact", player);
        player.WatterContact = Contact(root, "WaterContact", player);
        player.WallContact = Contact(root, "WallContact", player);
        player.DoubleJumpContact = Contact(root, "DoubleJumpContact", player);
        return root;
    }

    /// <summary>
    /// Each contact is a child with its own trigger collider and a reference back to the player
    /// that owns it.
    /// </summary>
    static TriggerContact Contact(GameObject root, string name, Player player)
    {
        TriggerContact contact = Add<TriggerContact>(root, name);
        contact.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        contact.PlayerScript = player;
        return contact;
    }

    static GameObject EnergyCharacter()
    {
        var root = new GameObject("MainCharacterEnergy", typeof(Rigidbody2D), typeof(PlayerEnergyForm));
        root.layer = (int)PhysicsLayer.PLAYERDEBRIS;
        root.tag = "Energy";
        var energy = root.GetComponent<PlayerEnergyForm>();
        energy.PlayerRB = root.GetComponent<Rigidbody2D>();
        energy.MovementSpeed = 100f;
        // The energy form's collider keeps its default size, unlike the robot's 8 by 16 box.
        root.AddComponent<BoxCollider2D>();
        return root;
    }

    /// <summary>
    /// Every level has the same layout: a 400 by 200 camera box, a starting point at the origin and
    /// an end 20 units to the right. Only LevelIntro also gets the intro sequence.
    /// </summary>
    static GameObject Level(string name)
    {
        var root = new GameObject(name, typeof(LevelDefinition));
        var level = root.GetComponent<LevelDefinition>();
        // For example, LevelIntro gets the name stage_LevelIntro.
        level.StageLocalizedName = "stage_" + name;
        level.TimeToFinish = 60f;
        level.CameraBoundingBox = Add<BoxCollider2D>(root, "CameraBox");
        ((BoxCollider2D)level.CameraBoundingBox).size = new Vector2(400f, 200f);
        // Ignore Raycast: rays that start inside the camera box pass through it.
        level.CameraBoundingBox.gameObject.layer = 2;
        Add<StartingPoint>(root, "StartingPoint");
        Add<EndLevel>(root, "EndLevel").transform.localPosition = new Vector3(20f, 0f, 0f);
        if (name == "LevelIntro") root.AddComponent<Sequence_LevelIntro>();
        return root;
    }

    /************************* scene *************************/

    static List<GameObject> BuildScene()
    {
        var camera = new GameObject("Main Camera", typeof(Camera), typeof(Animator), typeof(CameraMovement)) { tag = "MainCamera" };
        // The screen edges sit on layer 28, the one the code reads as the screen edge.
        CameraMovement movement = camera.GetComponent<CameraMovement>();
        // Both edge colliders are children of the camera, so they move with it.
        movement.ScreenCollision = Add<BoxCollider2D>(camera, "ScreenCollision");
        movement.ScreenProjectilesCollision = Add<BoxCollider2D>(camera, "ScreenProjectilesCollision");
        movement.ScreenCollision.gameObject.layer = movement.ScreenProjectilesCollision.gameObject.layer = 28;
        var localization = new GameObject("Localization", typeof(Localization));
        // csvFile is read through Resources.Load by name rather than built here.
        localization.GetComponent<Localization>().csvFile = Resources.Load<TextAsset>("Localization");
        var cheats = new GameObject("Cheats", typeof(Cheats));
        // Fill runs after the hand-set fields and takes each object as its own root, so a shared
        // CameraMovement field on the camera resolves to the camera's own component.
        foreach (GameObject go in new[] { camera, localization, cheats }) Fill(go);
        return new List<GameObject> { camera, localization, cheats };
    }
}
