/*
 * Tests of the in-game bar, the end-of-stage reward screen, the credits and controller messages.
 * HudStage.Play loads the first stage after setting its time goal, adding screw collectibles,
 * writing the slot's death count and seeding finished-level records, then answers any dialog and
 * resumes. Pick, Hit and Finish imitate the physics contacts for collecting, taking damage and
 * reaching the end door. Tests then step frames or seconds and compare the bar's texts, active
 * objects and fired animator triggers, or boot to the main menu and drive credits and messages
 * with key presses and attached devices.
 */
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Plays the first stage; its prefab holds the screws and time goal a scene would.</summary>
public abstract class HudStage : GameTest
{
    protected const string Stage = "LevelTutorialJumping";
    /// <summary>
    /// Set by Play or Boot; Bar reads through it, so Bar throws NullReferenceException if neither
    /// has run.
    /// </summary>
    protected Main main;
    protected IngameBar Bar => main.IngameBarInstance;
    protected static SaveState.Slot Slot => SaveManager.Instance.State.Slots[0];
    /// <summary>
    /// Filled from the live level after Resume, in GetComponentsInChildren order, which Pick
    /// indexes.
    /// </summary>
    protected CollectibleScrew[] Screws;
    /// <summary>
    /// The player's collider, captured before Resume; Pick, Hit and Finish pass it as the other
    /// side of each trigger message.
    /// </summary>
    protected Collider2D Body;

    /// <summary>
    /// done entries become the slot's finished-level records, and killed becomes the slot's death
    /// count.
    /// </summary>
    protected void Play(int screws = 0, float goal = 60f, int difficulty = 0, int killed = 0, params SaveState.LevelState[] done)
    {
        main = Load(Stage, level =>
        {
            level.GetComponent<LevelDefinition>().TimeToFinish = goal;
            // Each screw is a new child named Screw; Fill then runs over the whole level.
            for (int i = 0; i < screws; i++) GameBuilder.Child(level, "Screw").AddComponent<CollectibleScrew>();
            GameBuilder.Fill(level);
            // The death count is written inside the builder callback, before play starts; the
            // hearts test shows the bar's hearts depending on it.
            SaveManager.Instance.State.Slots[0].KilledTimes = killed;
        }, difficulty, done);
        // Loading may leave a confirmation dialog open; Return answers it before play resumes.
        if (main.ConfirmationDialogInstance.gameObject.activeSelf) Press(KeyCode.Return, 0);
        Body = P.GetComponent<Collider2D>();
        Resume();
        Screws = P.LevelDefinitionScript.GetComponentsInChildren<CollectibleScrew>();
    }

    /// <summary>
    /// Sending the same screw twice counts it once, as BarCountsTimeScrewsAndHearts checks.
    /// </summary>
    protected void Pick(int screw) => Screws[screw].SendMessage("OnTriggerEnter2D", Body);

    /// <summary>
    /// Each call creates another enemy object and gives it a stay contact with the player.
    /// </summary>
    protected void Hit() => new GameObject("Enemy", typeof(EnemyContact)).SendMessage("OnTriggerStay2D", Body);

    /// <summary>Reaches the end door standing on ground, as the engine reports it.</summary>
    protected void Finish(float seconds = 5f)
    {
        Frames(6);
        Transform door = P.LevelDefinitionScript.EndLevel.DoorController.transform;
        // The player is moved onto the end door and reported to it, then a ground contact is
        // reported under the level, and the given seconds are waited.
        P.transform.position = door.position;
        door.SendMessage("OnTriggerEnter2D", Body);
        var ground = new GameObject("Ground", typeof(BoxCollider2D));
        // Parenting the ground to the level makes it go away with that level when the level is
        // destroyed.
        ground.transform.SetParent(P.LevelDefinitionScript.transform);
        P.GroundContact.SendMessage("OnTriggerEnter2D", ground.GetComponent<Collider2D>());
        Seconds(seconds);
    }
}

public class HudTests : HudStage
{
    [Fact]
    public void BarCountsTimeScrewsAndHearts()
    {
        // A 2 s goal with two screws; difficulty -1 gives three hearts.
        Play(screws: 2, goal: 2f, difficulty: -1);
        Assert.True(Bar.gameObject.activeInHierarchy);
        Assert.Equal("00/02", Bar.ScrewsText.text);
        Animator[] hearts = Bar.HeartsLayout.GetComponentsInChildren<Animator>();
        Assert.Equal(3, hearts.Length);
        float start = Bar.ActualTime;
        Frames(30);
        // Thirty frames must add 0.5 s to the timer to three decimals, so the test expects 1/60 s
        // per frame.
        Assert.Equal(start + 0.5f, Bar.ActualTime, 3);
        Assert.Equal(Bar.getTimeFormated(Bar.GetRoundedActualTime(), true), Bar.TimeText.text);
        Assert.False(Bar.TimerSpriteKo.gameObject.activeSelf);

        Pick(0);
        // The repeated pick shows a screw is counted only once.
        Pick(0);
        Assert.Equal("01/02", Bar.ScrewsText.text);
        Assert.False(Bar.ScrewsOk.activeSelf);
        Pick(1);
        Assert.Equal("02/02", Bar.ScrewsText.text);
        Assert.True(Bar.ScrewsOk.activeSelf);

        P.FreezedTimer = true;
        start = Bar.ActualTime;
        Frames(30);
        Assert.Equal(start, Bar.ActualTime);
        Assert.True(Bar.PauseSign.activeSelf);
        P.FreezedTimer = false;
        // Two more seconds take the total past the 2 s goal, which turns the failed-timer sprite
        // on.
        Seconds(2f);
        Assert.True(Bar.TimerSpriteKo.gameObject.activeSelf);

        Hit();
        // Losing one of three hearts hides the third heart's animator and re-shows the second
        // instantly.
        Assert.Equal(2, Bar.GetHeats());
        Assert.Equal("Hide", hearts[2].FiredTriggers.Last());
        Assert.Equal("ShowInstant", hearts[1].FiredTriggers.Last());

        // Escape opens pause; Up while paused must leave the time unchanged, and Return held for
        // 120 frames leaves the game at level id 0 with the bar inactive.
        Press(KeyCode.Escape);
        start = Bar.ActualTime;
        Press(KeyCode.UpArrow);
        Assert.Equal(start, Bar.ActualTime);
        Press(KeyCode.Return, 120);
        Assert.Equal(0, main.ActualLevelId);
        Assert.False(Bar.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(-1, 2, 3, 3)]
    [InlineData(1, 2, 7, 5)]
    [InlineData(0, 0, 0, 0)]
    public void HeartsFollowTheDifficultyAndTheSlotsDeaths(int difficulty, int killed, int total, int shown)
    {
        Play(difficulty: difficulty, killed: killed);
        // Passing true includes inactive hearts, so the count covers every heart built, shown or
        // not.
        Animator[] hearts = Bar.HeartsLayout.GetComponentsInChildren<Animator>(true);
        // Rows: difficulty -1 with 2 deaths builds and shows 3; difficulty 1 with 2 deaths builds
        // 7 and shows 5; difficulty 0 builds none and hides the layout.
        Assert.Equal(total > 0, Bar.HeartsLayout.activeSelf);
        Assert.Equal(total, hearts.Length);
        // A heart counts as shown when its last fired trigger is ShowInstant.
        Assert.Equal(shown, hearts.Count(h => h.FiredTriggers.Last() == "ShowInstant"));
        Assert.Equal(shown, Bar.GetHeats());
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(1.5f, 2, true)]
    [InlineData(2.5f, 1, false)]
    public void GoalsTheSlotAlreadyReachedShowAsDone(float time, int screws, bool done)
    {
        // Against a 2 s goal and two screws, a record of 1.5 s and 2 screws marks both goals done
        // from the start, while 2.5 s and 1 screw marks neither; the counter starts at 00/02
        // either way.
        Play(screws: 2, goal: 2f, done: new SaveState.LevelState { LevelName = Stage, FinishedTime = time, CollectedItems = screws });
        Assert.Equal(done, Bar.TimeGoalOk.activeSelf);
        Assert.Equal(done, Bar.ScrewsOk.activeSelf);
        Assert.Equal("00/02", Bar.ScrewsText.text);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void RewardCountsUpWithMedalsAndNextStartsTheNextStage()
    {
        Play(screws: 1);
        Pick(0);
        Finish(1.5f);
        var totals = new List<string>();
        // Samples the total score text for 240 frames, keeping each nonempty value that differs
        // from the last kept one.
        for (int i = 0; i < 240; i++)
        {
            Frames(1);
            if (Bar.TextScoreTotal.text != "" && totals.LastOrDefault() != Bar.TextScoreTotal.text) totals.Add(Bar.TextScoreTotal.text);
        }
        int total = Helper.GetTotalScore();
        Assert.True(total > 0);
        Assert.Equal("+" + total, Bar.TextScoreTotalIncrement.text);
        // The final total is the score padded to six digits, e.g. 42 becomes 000042; the stage
        // score uses five digits.
        Assert.Equal(total.ToString("000000"), totals.Last());
        // More than three distinct values show the total counted up in steps instead of jumping.
        Assert.True(totals.Count > 3);
        // OrderBy(int.Parse) sorts numerically, so equality with the sampled list proves the total
        // never went down.
        Assert.Equal(totals.OrderBy(int.Parse), totals);
        Assert.Equal(total.ToString("00000"), Bar.TextScoreStage.text);
        Assert.Equal("Flawless run!", Bar.CompletedText.text);
        Assert.True(Bar.Flawless1.gameObject.activeSelf);
        Assert.True(Bar.NewRecord.activeSelf);

        Menu_NextLevel next = main.NextLevelInstance;
        Assert.True(next.gameObject.activeSelf);
        Assert.All(next.Buttons, b => Assert.True(b.gameObject.activeSelf));
        // The first button must hold UI selection, so Return acts on it.
        Assert.Same(next.Buttons[0].gameObject, EventSystem.current.currentSelectedGameObject);
        Press(KeyCode.Return, 0);
        Resume();
        // Return on the first button starts level id 2; the restart test shows the first stage is
        // id 1.
        Assert.Equal(2, main.ActualLevelId);
        Assert.False(next.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void RewardRestartQuickRestartAndLevelSelectDoWhatTheySay()
    {
        Play();
        Finish();
        LevelDefinition level = P.LevelDefinitionScript;
        // One Down then Return restarts: the id stays 1 and a new LevelDefinition replaces the old
        // one.
        Press(KeyCode.DownArrow);
        Press(KeyCode.Return, 0);
        Resume();
        Assert.Equal(1, main.ActualLevelId);
        Assert.NotSame(level, P.LevelDefinitionScript);
        Assert.False(main.NextLevelInstance.gameObject.activeSelf);

        Finish();
        level = P.LevelDefinitionScript;
        // R restarts straight from the reward screen.
        Press(KeyCode.R, 0);
        Resume();
        Assert.Equal(1, main.ActualLevelId);
        Assert.NotSame(level, P.LevelDefinitionScript);

        Finish();
        // Two Downs reach the third button, which opens level select.
        Press(KeyCode.DownArrow);
        Press(KeyCode.DownArrow);
        Press(KeyCode.Return);
        Assert.True(main.LevelSelectInstance.gameObject.activeSelf);
        Assert.False(main.NextLevelInstance.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void OnInsaneTheRewardOffersOnlyNextAndIgnoresQuickRestart()
    {
        Play(difficulty: 1);
        Finish();
        UnityEngine.UI.Button[] buttons = main.NextLevelInstance.Buttons;
        // On difficulty 1 only the first of the three buttons is active, and R held for 90 frames
        // keeps the same level.
        Assert.Equal(new[] { true, false, false }, buttons.Select(b => b.gameObject.activeSelf));
        LevelDefinition level = P.LevelDefinitionScript;
        Press(KeyCode.R, 90);
        Assert.Same(level, P.LevelDefinitionScript);
        Assert.True(main.NextLevelInstance.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(1, true, 0f, "Flawless run! Silver trophy!")]
    [InlineData(0, false, 0f, "Finished in time!")]
    [InlineData(1, false, 2.5f, "Stage complete")]
    public void RewardNamesTheMedalEarned(int picked, bool hit, float late, string text)
    {
        // One screw with a 2 s goal on difficulty -1; each row varies the pick, a hit and a wait
        // before the door.
        Play(screws: 1, goal: 2f, difficulty: -1);
        if (picked > 0) Pick(0);
        if (hit) Hit();
        Seconds(late);
        Finish();
        Assert.Equal(text, Bar.CompletedText.text);
        Assert.Equal(hit, Bar.FlawlessSilver1.activeSelf);
        Assert.Equal(hit, Bar.IconSilver.activeSelf);
        Assert.False(Bar.Flawless1.gameObject.activeSelf);
        // Only the rows that reach the door without the extra 2.5 s wait set a new record.
        Assert.Equal(late == 0f, Bar.NewRecord.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void CreditsShowTheSupportersScrollAndEndAtTheMainMenu()
    {
        main = Boot();
        // Replaces the supporters list with one group of two names, so the end of the credits text
        // is known.
        main.Supporters.Credits = new[] { new SupportersList.CreditsGroup { GroupStringID = "conf15", Names = new[] { "Ann", "Bob" } } };
        Press(KeyCode.DownArrow);
        Press(KeyCode.DownArrow);
        // Two Downs and Return from the main menu open the credits.
        Press(KeyCode.Return, 90);
        Menu_Credits credits = main.CreditsInstance;
        Assert.True(credits.gameObject.activeSelf);
        Assert.False(main.MainMenuInstance.gameObject.activeSelf);
        // Each name is followed by a line break tag in the built text.
        Assert.EndsWith("Mode<br><color=#FFFFFF>Ann<br>Bob<br>", credits.Subtitles.text);
        RectTransform text = credits.Subtitles.GetComponent<RectTransform>();
        float y = text.anchoredPosition.y;
        Frames(60);
        // slow is the scroll over 60 frames with no input; holding Backspace must make a later 60
        // frames scroll more than ten times as far.
        float slow = text.anchoredPosition.y - y;
        Assert.True(slow > 0f);
        Input.Press(KeyCode.Backspace);
        Frames(120);
        y = text.anchoredPosition.y;
        Frames(60);
        Assert.True(text.anchoredPosition.y - y > 10 * slow);
        // Waits up to 1200 frames for the credits to close while Backspace stays held.
        for (int i = 0; i < 1200 && credits.gameObject.activeSelf; i++) Frames(1);
        Input.Release(KeyCode.Backspace);
        Frames(60);
        Assert.False(credits.gameObject.activeSelf);
        Assert.True(main.MainMenuInstance.gameObject.activeSelf);
        Assert.Equal(0, main.ActualLevelId);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AttachedControllerIsAnnouncedOnceAndTheMessageGoes()
    {
        main = Boot();
        InfoMessageManager infos = main.InfoMessageManagerInstance;
        // A 2 s lifetime means the message is gone after the 2.1 s waited.
        infos.messagePrefab.TimeToDestroy = 2f;
        InputManager.AttachDevice(new InputDevice("Pad", InputDeviceStyle.Xbox360));
        InputManager.AttachDevice(new InputDevice("Pad 2", InputDeviceStyle.Xbox360));
        // Single throws if the second pad of the same style also announced itself, so one message
        // per style is checked here.
        InfoMessage shown = infos.GetComponentsInChildren<InfoMessage>().Single();
        Assert.Equal("Xbox360 controller connected", shown.InfoText.text);
        Frames(2);
        Assert.Equal("Show", shown.MessageAnimator.FiredTriggers.Single());
        Seconds(2.1f);
        Assert.Empty(infos.GetComponentsInChildren<InfoMessage>());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void MessagesQueueStackAndADetachLetsAStyleBeAnnouncedAgain()
    {
        main = Boot();
        InfoMessageManager infos = main.InfoMessageManagerInstance;
        // A 1 s protected time spaces the messages out, and each message sits 30 below the one
        // before.
        infos.ProtectedTime = 1f;
        infos.PositionDeltaBetweenMessages = -30f;
        infos.messagePrefab.TimeToDestroy = 2f;
        var xbox = new InputDevice("Pad", InputDeviceStyle.Xbox360);
        InputManager.AttachDevice(new InputDevice("Wheel"));
        InputManager.AttachDevice(xbox);
        InputManager.AttachDevice(new InputDevice("Pad 2", InputDeviceStyle.PlayStation4));
        InfoMessage[] queued = infos.GetComponentsInChildren<InfoMessage>();
        // Three attaches yield two messages: the device with no style announces nothing, and the
        // second message sits at -30.
        Assert.Equal(new[] { 0f, -30f }, queued.Select(m => m.PositionTransform.anchoredPosition.y));
        Assert.EndsWith("PlayStation4 controller connected", queued[1].InfoText.text);
        Frames(30);
        Assert.NotEmpty(queued[0].MessageAnimator.FiredTriggers);
        Assert.Empty(queued[1].MessageAnimator.FiredTriggers);
        Frames(40);
        // The second message has no trigger at frame 30 and fires Show by frame 70, after the
        // first one's protected second.
        Assert.Equal("Show", queued[1].MessageAnimator.FiredTriggers.Single());

        InputManager.AttachDevice(new InputDevice("Pad 3", InputDeviceStyle.Xbox360));
        InputManager.DetachDevice(xbox);
        Seconds(4f);
        Assert.Empty(infos.GetComponentsInChildren<InfoMessage>());
        InputManager.AttachDevice(new InputDevice("Pad 4", InputDeviceStyle.Xbox360));
        // Another pad of an announced style adds nothing while a pad of that style is still
        // attached.
        Assert.Empty(infos.GetComponentsInChildren<InfoMessage>());
        InputManager.DetachDevice(InputManager.Devices.Last());
        InputManager.DetachDevice(InputManager.Devices.Last());
        InputManager.AttachDevice(xbox);
        // With the last two devices detached, re-attaching the first pad announces its style
        // again, at y 0 since no other message is showing.
        InfoMessage again = infos.GetComponentsInChildren<InfoMessage>().Single();
        Assert.Equal("Xbox360 controller connected", again.InfoText.text);
        Assert.Equal(0f, again.PositionTransform.anchoredPosition.y);
        Assert.Empty(Host.Exceptions);
    }
}
