/*
 * Plays the story cutscenes of several levels. Each Load callback fills the sequence component's
 * references with Part, Actor, Spot, Sensor and Many and then calls GameBuilder.Fill, and Live
 * returns the running sequence. Talk, given seconds and optionally a stop condition, yields the
 * dialogue ids the tests compare. WalkInto trips a named sensor, and HoldToSkip skips the scene.
 * Assertions then check animator triggers, actor positions, camera target, music, player freedom
 * and save state. For the skippable scenes, a shared end check proves playing and skipping finish
 * in the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class StoryTests : CutsceneTest
{
    /// <summary>
    /// Prefixes each name, so ("ambush", "1-norbert") gives "ambush1-norbert".
    /// </summary>
    static string[] Ids(string prefix, params string[] names) => names.Select(n => prefix + n).ToArray();

    /// <summary>
    /// A queued next track wins over the current one, so the music check sees the new track even
    /// before it starts.
    /// </summary>
    static string Music => (MusicJukebox.Get().NextMusicInstance != null ? MusicJukebox.Get().NextMusicInstance : MusicJukebox.Get().CurrentMusicInstance).name;

    /// <summary>
    /// The two actors start at 10 and 20, the room trigger starts off, and Main's supporters list
    /// is given one credits group of two names.
    /// </summary>
    static void FirstAmbush(GameObject level)
    {
        var s = Part<Sequence_FirstAmbush>(level, "Ambush");
        s.Norbert = Actor(level, "Norbert", 10f);
        s.Emily = Actor(level, "Emily", 20f);
        s.NorbertPosIntro1 = Spot(level, "N1", 30f);
        s.NorbertPosIntro2 = Spot(level, "N2", 40f);
        s.EmilyPosIntro2 = Spot(level, "E2", 35f);
        s.NorbertPosIntro3 = Spot(level, "N3", 60f);
        s.EmilyPosIntro3 = Spot(level, "E3", 55f);
        s.TriggerShield = Sensor(level, "Shield");
        s.TriggerEnterRoom = Spot(level, "RoomTrigger", 70f);
        s.TriggerEnterRoom.SetActive(false);
        GameBuilder.Fill(level);
        Main.Get().Supporters.Credits = new[] { new SupportersList.CreditsGroup { Names = new[] { "Ann", "Bob" } } };
    }

    [Fact]
    public void FirstAmbushPlaysTheSurpriseThenTheAlarmOnceThePlayerPassesTheShield()
    {
        Load("LevelFirstAssault", FirstAmbush);
        var ambush = Live<Sequence_FirstAmbush>();
        // The first part plays five lines in 30 s with the timer frozen and confetti shown. The
        // credits text is the names joined with ", ", and the actors end on their second spots at
        // 30 and 35.
        Assert.Equal(Ids("ambush", "1-norbert", "2-emily", "3-norbert", "3b-norbert", "4-emily"), Talk(30f));
        Assert.True(P.FreezedTimer);
        Assert.True(ambush.Confetti.activeSelf);
        Assert.Equal("Ann, Bob", ambush.Credits.text);
        Assert.Equal((30f, 35f), (ambush.Norbert.transform.position.x, ambush.Emily.transform.position.x));

        // Entering the shield plays the four alarm lines and unfreezes the timer. It enables the
        // room trigger, disables the force field and steps the TV phase four times.
        WalkInto("Shield");
        Assert.Equal(Ids("ambush", "5-norbert", "6-emilyTV", "7-emilyTV", "8-emilyTV"), Talk(16f));
        Assert.False(Bubble.TextShown);
        Assert.False(P.FreezedTimer);
        Assert.True(ambush.TriggerEnterRoom.activeSelf);
        Assert.Equal("Disable", ambush.ForceField.FiredTriggers.Last());
        Assert.Equal(4, ambush.TvAnimator.FiredTriggers.Count(t => t == "NextPhaseAmbush"));
        // The actors end on their third spots at 60 and 55, and the camera follows the sequence's
        // own object.
        Assert.Equal((60f, 55f), (ambush.Norbert.transform.position.x, ambush.Emily.transform.position.x));
        Assert.Same(ambush.CameraFollowObject, Main.Get().MainCamera.ObjectToFollow);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PassingTheShieldMidSurpriseCutsTheSurpriseShortForTheAlarm()
    {
        Load("LevelFirstAssault", FirstAmbush);
        // After 8 s only two lines have played; entering the shield then jumps straight to the
        // alarm lines.
        Assert.Equal(Ids("ambush", "1-norbert", "2-emily"), Talk(8f));
        Assert.True(P.FreezedTimer);
        WalkInto("Shield");
        Assert.Equal(Ids("ambush", "5-norbert", "6-emilyTV", "7-emilyTV", "8-emilyTV"), Talk(20f));
        Assert.False(P.FreezedTimer);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AmbushWithMovingPlatformArmsItsTriggerOnceThePlatformRunsPastTheNewLimit()
    {
        Load("LevelAmbushWithMovingPlatform", level =>
        {
            var s = Part<Sequence_AmbushWithMovingPlatform>(level, "Ambush");
            var path = s.PathToCheck = Part<PathMovement>(level, "Platform");
            // The path runs from x = 0 to 10 once, not looped. Its time is cropped to 0–0.25 until
            // the limits object applies 0.75–1.
            path.Positions = new[] { new PathMovement.IntPosition { x = 0 }, new PathMovement.IntPosition { x = 10 } };
            path.Looped = false;
            path.CropActualTime = true;
            path.CropTimeMinMax = new Vector2(0f, 0.25f);
            path.EnemyInstance = Spot(path.gameObject, "Body", 0f);
            s.Limits = Part<LimitPathMovement>(level, "Limits");
            s.Limits.PathToSet = path;
            s.Limits.NewLimitMinMax = new Vector2(0.75f, 1f);
            s.Limits.gameObject.SetActive(false);
            // The step sensor shows the limits object when its value reaches 1.
            TriggerOutput step = Sensor(level, "Step");
            step.ObjectToShow = s.Limits.gameObject;
            step.TriggerValueToShowObject = 1;
            s.TriggerToEnable = Spot(level, "Enemies", 40f);
        });
        var ambush = Live<Sequence_AmbushWithMovingPlatform>();
        // Before the step, the ambush trigger stays off and the path's body sits between 9 and 10.
        Seconds(2f);
        Assert.False(ambush.TriggerToEnable.activeSelf);
        Assert.InRange(ambush.PathToCheck.EnemyInstance.transform.position.x, 9f, 10f);

        WalkInto("Step");
        // Right after the step the trigger is on and the limits object is off again. A second
        // later the body is between 39 and 40.
        Assert.True(ambush.TriggerToEnable.activeSelf);
        Assert.False(ambush.Limits.gameObject.activeSelf);
        Seconds(1f);
        Assert.True(ambush.TriggerToEnable.activeSelf);
        Assert.InRange(ambush.PathToCheck.EnemyInstance.transform.position.x, 39f, 40f);
        Assert.Empty(Host.Exceptions);
    }

    static Sequence_BadbertIntroduction Badbert(GameObject level)
    {
        // The teleport intro is turned off so the cutscene starts at once.
        level.GetComponent<LevelDefinition>().ShowIntroTeleportAnimation = false;
        var s = Part<Sequence_BadbertIntroduction>(level, "Badbert");
        s.Norbert = Actor(level, "Norbert", 0f);
        s.Emily = Actor(level, "Emily", 5f);
        s.NorbertPos2 = Spot(level, "N2", 20f);
        s.EmilyPos2 = Spot(level, "E2", 25f);
        s.NorbertPosTeleport = Spot(level, "NT", 40f);
        s.EmilyPosTeleport = Spot(level, "ET", 45f);
        s.EmilyPosTeleport2 = Spot(level, "ET2", 30f);
        s.PlayerPosStart = Spot(level, "Start", 50f);
        s.ElectricityAtStartOn = Many<TimedAnimTwoStates>(level, "Electricity", 2);
        s.DrillAnimators = Many<Animator>(level, "Drill", 3);
        s.EnemyCrabs = Many<Animator>(level, "Crab", 3);
        s.StartEnemyAtStartVelocity = Spot(level, "Enemy", 60f);
        // The start enemy stays off until the scene ends, which the end check requires.
        s.StartEnemyAtStartVelocity.SetActive(false);
        GameBuilder.Fill(level);
        return s;
    }

    /// <summary>
    /// After 2.5 s the player is free and no bubble is shown. The start enemy and electricity
    /// timing are on, and each initial electricity piece is off and not visible for the robot.
    /// </summary>
    static void AssertBadbertEnd(Sequence_BadbertIntroduction s)
    {
        Seconds(2.5f);
        Assert.False(P.Cutscene || P.FreezedTimer || Bubble.CanBeSkipped || Bubble.TextShown);
        Assert.True(s.StartEnemyAtStartVelocity.activeSelf && s.ElectricityAtStartTiming.activeSelf);
        Assert.All(s.ElectricityAtStartOn, e => Assert.False(e.VisibleForRobot || e.gameObject.activeSelf));
        // Both actors face the player, the camera follows the player again, and the queued or
        // current music is the cloned Track13.
        Assert.True(s.Norbert.LookingAtPlayer && s.Emily.LookingAtPlayer);
        Assert.Same(P.CameraFollowPlayer, Main.Get().MainCamera.ObjectToFollow);
        Assert.Equal("Track13(Clone)", Music);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void BadbertIntroductionPlaysTheVillainsArrivalAndReleasesThePlayer()
    {
        // Badbert returns its sequence, so it is wrapped in a lambda to fit the Action<GameObject>
        // callback.
        Load("LevelBadbertIntroduction", level => Badbert(level));
        var s = Live<Sequence_BadbertIntroduction>();
        // The arrival and follow-up conversations play in order until the cutscene ends, capped at
        // 120 s.
        Assert.Equal(Ids("ba", "1-Badbert", "2-Emily", "3-Norbert", "3b-Norbert", "4-Badbert", "5-Badbert", "6-Badbert", "7-Emily", "8-Norbert",
            "9-Badbert", "10-Badbert", "11-Emily", "12-Norbert", "13-Badbert", "14-Badbert", "15-Badbert")
            .Concat(Ids("postba", "1-Emily", "1b-Emily", "2-Norbert", "3-Emily", "4-Emily", "5-Norbert")), Talk(120f, () => !P.Cutscene));
        // When played in full, the ship flies in and out, every crab ends on JumpIn, and the
        // actors stop at 40 and 30.
        Assert.Equal(new[] { "FlyIn", "FlyOut" }, s.BadbertShip.FiredTriggers);
        Assert.All(s.EnemyCrabs, c => Assert.Equal("JumpIn", c.FiredTriggers.Last()));
        Assert.Equal((40f, 30f), (s.Norbert.transform.position.x, s.Emily.transform.position.x));
        AssertBadbertEnd(s);
    }

    [Fact]
    public void HoldingJumpSkipsBadbertsArrivalToTheSameEnd()
    {
        Load("LevelBadbertIntroduction", level => Badbert(level));
        var s = Live<Sequence_BadbertIntroduction>();
        // Up to 20 s are waited for the first bubble, then the scene is skipped. The skip ends the
        // ship on FlyOutEnd, the crabs on Idle and the drills on AfterFall, and then reaches the
        // same end state.
        Talk(20f, () => Bubble.TextShown);
        HoldToSkip();
        Assert.Equal("FlyOutEnd", s.BadbertShip.FiredTriggers.Last());
        Assert.All(s.EnemyCrabs, c => Assert.Equal("Idle", c.FiredTriggers.Last()));
        Assert.All(s.DrillAnimators, d => Assert.Equal("AfterFall", d.FiredTriggers.Last()));
        AssertBadbertEnd(s);
    }

    [Fact]
    public void CollectingScrewsEndsTheLevelWithTheRobotFallingIntoTheNewRegion()
    {
        Load("LevelCollectingScrewsB", level =>
        {
            var s = Part<Sequence_CollectingScrews>(level, "Outro");
            s.ExitTrigger = Sensor(level, "Exit");
            s.PlayerOutroAnimator = Part<Animator>(level, "FallingRobot");
            // The new region camera sits 200 below the origin and is off until the exit.
            s.NewRegionCamera = Spot(level, "NewRegion", 0f, -200f);
            s.NewRegionCamera.SetActive(false);
            GameBuilder.Fill(level);
        });
        var s = Live<Sequence_CollectingScrews>();
        // Two seconds in, the falling-robot animator is still off; the player animator's position
        // is kept as the fall's start.
        Seconds(2f);
        Assert.False(s.PlayerOutroAnimator.gameObject.activeSelf);
        Vector3 at = P.PlayerAnimator.transform.position;

        // The exit hides the player sprite, fires FreeFall once, and switches the camera to the
        // new region and the falling robot.
        WalkInto("Exit");
        Assert.True(P.Cutscene);
        Assert.Equal(0f, P.PlayerSprite.color.a);
        Assert.Equal(new[] { "FreeFall" }, s.PlayerOutroAnimator.FiredTriggers);
        Assert.True(s.NewRegionCamera.activeSelf);
        Assert.Same(s.PlayerOutroAnimator.gameObject, Main.Get().MainCamera.ObjectToFollow);
        // One second later the robot has dropped 120 to 160 units straight down. LevelRocket is
        // recorded as the highest level, and the next-level screen is up.
        Seconds(1f);
        Assert.Equal(at.x, s.PlayerOutroAnimator.transform.position.x);
        Assert.InRange(at.y - s.PlayerOutroAnimator.transform.position.y, 120f, 160f);
        Assert.Equal("LevelRocket", SaveManager.Instance.State.Slots[0].HighestLevel);
        Assert.True(Main.Get().NextLevelInstance.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void EndLevelRunAwayEndsTheLevelAndRunsTheRobotOff()
    {
        Load("LevelExplodingLemmings", level =>
        {
            var s = Part<Sequence_EndLevelRunAway>(level, "RunAway");
            s.ExitTrigger = Sensor(level, "Exit");
            s.GameobjectRunTo = Spot(level, "Away", 80f);
            GameBuilder.Fill(level);
        });
        Seconds(2f);
        WalkInto("Exit");
        // The player stays visible here, unlike the falling exit.
        Assert.True(P.Cutscene);
        Assert.Equal(1f, P.PlayerSprite.color.a);
        // Talk serves as a 5 s wait until the player's go-to target is cleared. The player then
        // stands on the run-to spot at 80.
        Talk(5f, () => !P.GoToPositionIsSet());
        Assert.Equal(80f, P.transform.position.x);
        // LevelExtraJumpingLonger is recorded as the highest level, and the next-level screen is
        // up.
        Assert.Equal("LevelExtraJumpingLonger", SaveManager.Instance.State.Slots[0].HighestLevel);
        Assert.True(Main.Get().NextLevelInstance.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// The broadcast sensor starts the scene, and twelve TV animators are supplied. The ground
    /// collider is what Land touches down on.
    /// </summary>
    static void EvilPlan(GameObject level)
    {
        var s = Part<Sequence_EvilPlan>(level, "EvilPlan");
        s.CutsceneTrigger = Sensor(level, "Broadcast");
        s.PlayerPos2 = Spot(level, "PlayerPos2", 30f);
        s.TVAnimators = Many<Animator>(level, "TV", 12);
        Part<BoxCollider2D>(level, "Ground");
        GameBuilder.Fill(level);
    }

    /// <summary>
    /// A downward velocity plus an OnTriggerEnter2D on the ground contact simulates landing on
    /// Ground; three frames let it settle.
    /// </summary>
    static void Land()
    {
        P.PlayerRB.velocity = Vector2.down * 40f;
        P.GroundContact.SendMessage("OnTriggerEnter2D", Live<BoxCollider2D>("Ground"));
        Frames(3);
    }

    /// <summary>
    /// Every TV fired ShowNoise at some point, the camera is back on the player, and Main marks the
    /// level cutscene as played.
    /// </summary>
    static void AssertEvilPlanEnd(Sequence_EvilPlan s)
    {
        Assert.False(P.Cutscene || P.FreezedTimer || Bubble.CanBeSkipped);
        Assert.All(s.TVAnimators, tv => Assert.Contains("ShowNoise", tv.FiredTriggers));
        Assert.Same(P.CameraFollowPlayer, Main.Get().MainCamera.ObjectToFollow);
        Assert.True(Main.Get().LevelCutsceneWasPlayed);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void EvilPlanWalksTheRobotToTheScreensAndPlaysTheBroadcast()
    {
        Load("LevelMoonEvilPlan", EvilPlan);
        var s = Live<Sequence_EvilPlan>();
        Seconds(2f);
        Land();
        WalkInto("Broadcast");
        Assert.True(P.Cutscene);
        // Sixteen lines play until the cutscene ends, capped at 90 s. The player is walked to 30
        // and TV 10 ends on ShowNoise.
        Assert.Equal(Ids("Plan", "1-Norbert", "2-Emily", "3-Emily", "4-Badbert", "5-Avatari", "6-Avatari", "7-Avatari", "8-Avatari", "8b-Avatari",
            "9-Avatari", "9b-Avatari", "10-Avatari", "11-Emily", "12-Emily", "13-Emily"), Talk(90f, () => !P.Cutscene));
        Assert.Equal(30f, P.transform.position.x);
        Assert.Equal("Hide", s.AvatariTVAnimator.FiredTriggers.Last());
        Assert.Equal("ShowNoise", s.TVAnimators[10].FiredTriggers.Last());
        AssertEvilPlanEnd(s);
    }

    [Fact]
    public void HoldingJumpSkipsTheEvilPlanToTheSameEnd()
    {
        Load("LevelMoonEvilPlan", EvilPlan);
        var s = Live<Sequence_EvilPlan>();
        Seconds(2f);
        Land();
        WalkInto("Broadcast");
        // Skipping after the first bubble ends the broadcast TV on Hidden and the static noise on
        // HideAll instead.
        Talk(20f, () => Bubble.TextShown);
        HoldToSkip();
        Assert.False(Bubble.TextShown);
        Assert.Equal("Hidden", s.AvatariTVAnimator.FiredTriggers.Last());
        Assert.Equal("HideAll", s.StaticNoise.FiredTriggers.Last());
        AssertEvilPlanEnd(s);
    }

    /// <summary>
    /// The teleport intro is turned off; the enemies stay off until the scene ends.
    /// </summary>
    static void MoonIntro(GameObject level)
    {
        level.GetComponent<LevelDefinition>().ShowIntroTeleportAnimation = false;
        var s = Part<Sequence_MoonIntro>(level, "MoonIntro");
        s.Badbert = Actor(level, "Badbert", 80f);
        s.PlayerPosStart = Spot(level, "PlayerStart", -20f);
        s.PlayerPosB = Spot(level, "PlayerB", 0f);
        s.PlayerPosEnd = Spot(level, "PlayerEnd", 10f);
        s.BadbertWalkPosStart = Spot(level, "BStart", 60f);
        s.BadbertWalkPosConsole = Spot(level, "BConsole", 70f);
        s.BadbertWalkPosEnd = Spot(level, "BEnd", 100f);
        s.EnemiesToShow = Spot(level, "Enemies", 50f);
        s.EnemiesToShow.SetActive(false);
        GameBuilder.Fill(level);
    }

    /// <summary>
    /// After 1.5 s the player is free and fully visible, and the enemies are shown. The camera uses
    /// its bounding box, not an exact position, follows the player and plays the cloned Track23.
    /// </summary>
    static void AssertMoonEnd(Sequence_MoonIntro s)
    {
        Seconds(1.5f);
        Assert.False(P.Cutscene || P.FreezedTimer || Bubble.CanBeSkipped || Bubble.TextShown);
        Assert.Equal(1f, P.PlayerSprite.color.a);
        Assert.True(s.EnemiesToShow.activeSelf);
        CameraMovement camera = Main.Get().MainCamera;
        Assert.True(camera.UseCameraBoundingBox && !camera.ExactPosition);
        Assert.Same(P.CameraFollowPlayer, camera.ObjectToFollow);
        Assert.Equal("Track23(Clone)", Music);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void MoonIntroPlaysBadbertsWelcomeAndTeleportsTheRobotIn()
    {
        Load("LevelMoonIntro", MoonIntro);
        var s = Live<Sequence_MoonIntro>();
        // Lines play until the enemies appear, capped at 90 s. The villain then stands on his end
        // spot at 100, the console is shown, and the teleport ends on Out.
        Assert.Equal(Ids("moonintro", "1-Norbert", "2-Emily", "3-Babert", "4-Badbert", "5-Badbert", "6-Norbert", "7-Emily", "8-Badbert",
            "9-Norbert", "10-Badbert", "11-Badbert", "12-Emily", "13-Emily"), Talk(90f, () => s.EnemiesToShow.activeSelf));
        Assert.Equal(100f, s.Badbert.transform.position.x);
        Assert.True(s.ConsoleMoon.activeSelf);
        Assert.Equal("Out", s.ZXTeleport.FiredTriggers.Last());
        AssertMoonEnd(s);
    }

    [Fact]
    public void HoldingJumpSkipsTheMoonIntroToTheSameEnd()
    {
        Load("LevelMoonIntro", MoonIntro);
        var s = Live<Sequence_MoonIntro>();
        // Up to 10 s are waited for the first bubble, then the skip must reach the same end.
        Talk(10f, () => Bubble.TextShown);
        HoldToSkip();
        AssertMoonEnd(s);
    }

    [Fact]
    public void ShutDownSystemTalksThroughThePowerFailureThatStopsTheMachines()
    {
        Load("LevelSystemFailure", level =>
        {
            var s = Part<Sequence_ShutDownSystem>(level, "Failure");
            s.Norbert = Actor(level, "Norbert", 0f);
            s.Emily = Actor(level, "Emily", -10f);
            s.NorbertPosIntro2 = Spot(level, "N2", 20f);
            s.NorbertPosIntro3 = Spot(level, "N3", 40f);
            s.EmilyPosIntro3 = Spot(level, "E3", 30f);
            s.Rotators = Many<RotateInTime>(level, "Rotator", 2);
            // One animator is added on each rotator's own object, so the two arrays line up by
            // index.
            s.RotatorAnimators = s.Rotators.Select(r => r.gameObject.AddComponent<Animator>()).ToArray();
            s.TwoStatesScripts = Many<TimedAnimTwoStates>(level, "Toggle", 2);
            s.BigLasers = Many<Animator>(level, "Laser", 2);
            GameBuilder.Fill(level);
        });
        var s = Live<Sequence_ShutDownSystem>();
        // The scene waits for a key: after 2.5 s, a one-frame Space press brings up the first
        // bubble.
        Seconds(2.5f);
        Press(KeyCode.Space, 1);
        Assert.True(Bubble.TextShown);
        // Four lines play within 12 s, and then no bubble remains.
        Assert.Equal(Ids("failure", "1-norbert", "2-norbert", "3-emily", "4-norbert"), Talk(12f));
        Assert.False(Bubble.TextShown);
        // Each laser fires exactly Shown then Hide, and each toggle script is disabled with its
        // sprite ending on Hide.
        Assert.All(s.BigLasers, l => Assert.Equal(new[] { "Shown", "Hide" }, l.FiredTriggers));
        Assert.All(s.TwoStatesScripts, t => Assert.False(t.enabled));
        Assert.All(s.TwoStatesScripts, t => Assert.Equal("Hide", t.spriteAnimator.FiredTriggers.Last()));
        // The rotators stop with zero speed and their animators' Speed at 0. The force field fires
        // Disable then Deffect, and the actors stop at 40 and 30.
        Assert.All(s.Rotators, r => Assert.Equal(Vector3.zero, r.RotationSpeed));
        Assert.All(s.RotatorAnimators, a => Assert.Equal(0f, a.GetFloat("Speed")));
        Assert.Equal(new[] { "Disable", "Deffect" }, s.ForceFieldAnimator.FiredTriggers);
        Assert.Equal((40f, 30f), (s.Norbert.transform.position.x, s.Emily.transform.position.x));
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(false, "WithTutorial")]
    [InlineData(true, "WithoutTutorial")]
    public void TutorialTeleportPlaysTheTutorialOnlyToARobotWithoutTheEnergyForm(bool energy, string played)
    {
        Load("LevelTutorialEnergy", level =>
        {
            var s = Part<Sequence_TutorialTeleport>(level, "Teleport");
            s.SequenceWithTutorial = Spot(level, "WithTutorial", 0f);
            s.SequenceWithoutTutorial = Spot(level, "WithoutTutorial", 0f);
            s.SequenceWithTutorial.SetActive(false);
            s.SequenceWithoutTutorial.SetActive(false);
            // The energy flag is set inside the callback, before the sequence first runs.
            if (energy) SaveManager.Instance.SetCustomFlag("AbilityEnergy", true);
        });
        var s = Live<Sequence_TutorialTeleport>();
        // Neither branch is active at first; after 1.2 s exactly the one named by played is on.
        Assert.False(s.SequenceWithTutorial.activeSelf || s.SequenceWithoutTutorial.activeSelf);
        Seconds(1.2f);
        Assert.Equal(new[] { played }, new[] { s.SequenceWithTutorial, s.SequenceWithoutTutorial }.Where(g => g.activeSelf).Select(g => g.name));
        Assert.Empty(Host.Exceptions);
    }

    static void TVDead(GameObject level)
    {
        var s = Part<Sequence_TVDead>(level, "TVDead");
        // The talking TV gets a follow script and a Rigidbody2D on its own object and a flipping
        // child. The four objects the ending switches on start off, except the dead TV.
        s.TalkativeTV = Part<TalkativeActor>(level, "TV", 10f, 20f);
        s.FollowScript = s.TalkativeTV.gameObject.AddComponent<FollowPlayerFromDistance>();
        s.TalkativeTV.gameObject.AddComponent<Rigidbody2D>();
        s.FlippingScript = Part<FlippingToPlayer>(s.TalkativeTV.gameObject, "Look");
        s.MoveToDeadPos = Spot(level, "MoveToDeadPos", 0f);
        s.MoveToDeadPos.SetActive(false);
        s.DeadTV = Spot(level, "DeadTV", 30f);
        s.Explosion = Spot(level, "Explosion", 30f);
        s.Explosion.SetActive(false);
        s.CameraShakeObject = Spot(level, "Shake", 0f);
        s.CameraShakeObject.SetActive(false);
        GameBuilder.Fill(level);
    }

    [Fact]
    public void TVDeadPlaysTheCompanionsLastWordsAndLeavesTheDeadTV()
    {
        Load("LevelScannersComplexB", TVDead);
        var s = Live<Sequence_TVDead>();
        Assert.False(s.DeadTV.activeSelf);
        // Twelve lines play within 50 s, and no bubble is left afterwards.
        Assert.Equal(new[] { "BigTVEmily1", "BigTVEmily2", "BigTVEmily3", "BigTVEmily3", "BigTVEmily4", "BigTVEmily3", "BigTVEmily5", "BigTVEmily3",
            "BigTVEmily6", "BigTVEmily3", "BigTVEmily3", "BigTVEmily3" }, Talk(50f));
        Assert.False(Bubble.TextShown);
        // The dead TV, explosion, camera shake and move to the dead position are all on. The
        // follow object is off, and flipping is disabled with the scale left at x = −1.
        Assert.True(s.DeadTV.activeSelf && s.Explosion.activeSelf && s.CameraShakeObject.activeSelf && s.MoveToDeadPos.activeSelf);
        Assert.False(s.FollowScript.gameObject.activeSelf);
        Assert.False(s.FlippingScript.enabled);
        Assert.Equal(-1f, s.FlippingScript.transform.localScale.x);
        Assert.True(Main.Get().LevelCutsceneWasPlayed);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void UndergroundIntroTalksThenMovesTheTVToTheEndAndSpeaksAtTheExit()
    {
        Load("LevelJungleFirstSwim", level =>
        {
            var s = Part<Sequence_UndergroundIntro>(level, "Underground");
            s.TalkativeTV = Part<TalkativeActor>(level, "TV", 10f, 20f);
            s.FollowScript = s.TalkativeTV.gameObject.AddComponent<FollowPlayerFromDistance>();
            s.TalkativeTV.gameObject.AddComponent<Rigidbody2D>();
            s.MoveToEnd = Spot(level, "MoveToEnd", 0f);
            s.MoveToEnd.SetActive(false);
            s.TriggerEnd = Sensor(level, "End");
            s.TriggerExit = Sensor(level, "Exit");
            GameBuilder.Fill(level);
        });
        var s = Live<Sequence_UndergroundIntro>();
        // Three lines play within 14 s, after which the TV follows at radius 120 and speed 0.3.
        Assert.Equal(Ids("UndergroundIntroEmily", "1", "2", "3"), Talk(14f));
        Assert.Equal((120f, 0.3f), (s.FollowScript.RadiusFromPlayer, s.FollowScript.Speed));

        // The End sensor starts the move to the end, disables following and sets speed 1. The Exit
        // sensor plays one closing line.
        WalkInto("End");
        Assert.True(s.MoveToEnd.activeSelf);
        Assert.False(s.FollowScript.enabled);
        Assert.Equal(1f, s.FollowScript.Speed);
        WalkInto("Exit");
        Assert.Equal(new[] { "UndergroundIntroEmilyEnd" }, Talk(6f));
        Assert.False(Bubble.TextShown);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Maps each level to its builder for the restart test. Badbert is wrapped because it returns a
    /// value.
    /// </summary>
    static readonly Dictionary<string, Action<GameObject>> Scenes = new Dictionary<string, Action<GameObject>>
    {
        ["LevelBadbertIntroduction"] = level => Badbert(level), ["LevelMoonIntro"] = MoonIntro, ["LevelMoonEvilPlan"] = EvilPlan, ["LevelScannersComplexB"] = TVDead,
    };

    [Theory]
    [InlineData("LevelBadbertIntroduction")]
    [InlineData("LevelMoonIntro")]
    [InlineData("LevelMoonEvilPlan")]
    [InlineData("LevelScannersComplexB")]
    public void RestartingTheStageAfterItsCutsceneDoesNotReplayIt(string level)
    {
        // Only the TV scene plays on its own; the others are skipped, and the evil plan needs a
        // landing and the broadcast sensor each run.
        bool tv = level == "LevelScannersComplexB", evil = level == "LevelMoonEvilPlan";
        Load(level, Scenes[level]);
        for (int run = 0; run < 2; run++)
        {
            Seconds(2f);
            if (evil) { Land(); WalkInto("Broadcast"); }
            // The second run stops here, after re-entering the stage, so whatever plays next is
            // checked.
            if (run == 1) break;
            // The TV scene is left to run for 8 s; the others wait for a bubble, skip, and wait 2
            // s more.
            if (tv) Seconds(8f);
            else { Talk(20f, () => Bubble.TextShown); HoldToSkip(); Seconds(2f); }
            // Escape opens the pause dialog, and Down then Return, held 150 frames, restart the
            // stage.
            Press(KeyCode.Escape, 5);
            Press(KeyCode.DownArrow, 3);
            Press(KeyCode.Return, 150);
        }
        // Within 6 s only "BigTVEmily3" lines may appear, and none at all passes. On the TV stage
        // the dead TV is already there, and no cutscene is running.
        Assert.All(Talk(6f), id => Assert.Equal("BigTVEmily3", id));
        if (tv) Assert.True(Live<Sequence_TVDead>().DeadTV.activeSelf);
        Assert.False(P.Cutscene);
        Assert.Empty(Host.Exceptions);
    }
}
