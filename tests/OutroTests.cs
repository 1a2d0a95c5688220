/*
 * Drives the final moon boss fight and its outro through built level objects and simulated player
 * contacts. Final wires a Sequence_Outro to its six button platforms, defenders, energy paths,
 * bottom platforms, danger and laser zones, phase-two trigger and fill trigger, then fills the
 * level; each test loads the level with it before taking Live references. Touch sends a contact
 * from whichever body the player currently uses, and Step presses and releases buttons in the
 * given order. Between those, timed Run calls advance the fight, and Paths reads the path
 * animators so the tests can see which paths follow which buttons.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class OutroTests : BossTest
{
    /// <summary>A pressure button: stays pressed for two seconds after the player steps off.</summary>
    static TriggerOutput Button(GameObject level, string name)
    {
        TriggerOutput button = Sensor(level, name);
        TriggerEnter enter = button.GetComponent<TriggerEnter>();
        // With OnlyOnce off the same button can fire again in later phases; the full-fight test
        // presses button 0 in the first and the third phase.
        enter.OnlyOnce = false;
        enter.TriggerTimeOut = 2f;
        return button;
    }

    static FinalBossDangerZones Zones(GameObject parent, string name)
    {
        var zones = Part<FinalBossDangerZones>(parent, name);
        // Each zone group gets exactly two Zone children, and the danger zone test compares
        // against a two-element visibility array, so this count and that test change together.
        Many<TimedAnimTwoStates>(zones.gameObject, "Zone", 2);
        return zones;
    }

    static void Final(GameObject level)
    {
        level.GetComponent<LevelDefinition>().ShowIntroTeleportAnimation = false;
        var s = Part<Sequence_Outro>(level, "Final");
        // The intro spot at x 50 is where the full-fight test expects the player to stand, within
        // one unit, once the intro is over.
        s.ZXIntroPos = Spot(level, "ZXIntro", 50f);
        s.CutsceneATrigger = Sensor(level, "A");
        s.CutsceneBTrigger = Sensor(level, "B");
        s.CutsceneCTrigger = Sensor(level, "C");
        s.BossPlatforms = Many<FinalBossPlatformsWithButtons>(level, "Platform", 6);
        // Button i belongs to platform i, so Step(i) lights the path at index i of Paths.
        for (int i = 0; i < 6; i++) s.BossPlatforms[i].ButtonTrigger = Button(level, "Button" + i);
        s.BossDeffenders = Many<FinalBossDefender>(level, "Defender", 6);
        s.EnergyPathsBackground = Many<Animator>(level, "Path", 6);
        s.EnergyPathsActivation = Many<Animator>(level, "Active", 6);
        // Five bottom platforms, each with a show spot and a hide spot.
        s.BottomPlatforms = Enumerable.Range(0, 5).Select(i => new Sequence_Outro.BottomPlatform { ShowAnimation = Spot(level, "BShow" + i, 0f), HideAnimation = Spot(level, "BHide" + i, 0f) }).ToArray();
        // Both spots start inactive so that activeSelf shows which one the sequence turned on,
        // such as the hide spot of platform 2 after the first phase.
        foreach (var b in s.BottomPlatforms) { b.ShowAnimation.SetActive(false); b.HideAnimation.SetActive(false); }
        s.AttackingCrystals = Many<Animator>(level, "Crystal", 2);
        s.CrystalHits = Many<Animator>(level, "Hit", 2);
        s.DangerZones = new[] { Zones(level, "Danger") };
        s.LaserPhasesParent = Spot(level, "Lasers", 0f);
        // Both laser groups are children of the LaserPhasesParent spot, so showing or hiding that
        // one parent in phase two covers every laser zone.
        s.LaserPhases = new[] { Zones(s.LaserPhasesParent, "Laser0"), Zones(s.LaserPhasesParent, "Laser1") };
        s.StartPhase2 = Sensor(level, "Phase2");
        // The phase-two trigger starts at state 1 and can fire repeatedly; the test expects
        // entering it to hide the machine guns and lasers and leaving it to show them again.
        s.StartPhase2.TriggerState = 1;
        s.StartPhase2.GetComponent<TriggerEnter>().OnlyOnce = false;
        var filler = Part<TriggerStayFiller>(level, "Filler");
        filler.TriggerToCheck = Sensor(level, "Fill");
        // The test touches Fill and then waits 9.3 seconds and up to 3.7 more, which together pass
        // this 9.5-second fill.
        filler.TimeToFill = 9.5f;
        s.TriggersToFill = new[] { filler };
        // Fill runs last so that it sees every part set above.
        GameBuilder.Fill(level);
    }

    /// <summary>Sends the contact of the player's current form with the trigger, entering or leaving it.</summary>
    static void Touch(string trigger, string message = "OnTriggerEnter2D")
    {
        // After the catch the player is in energy form, and its contact comes from the energy
        // object rather than from P.
        Component who = PlayerStates.Instance.ActualForm == PlayerStates.Type.Energy ? PlayerStates.Instance.GetEnergyObject() : P;
        Live<TriggerEnter>(trigger).SendMessage(message, who.GetComponent<Collider2D>());
        // Two frames let the trigger react before the next message is sent.
        Frames(2);
    }

    static void Step(params int[] buttons)
    {
        // Each button is entered and left at once, so it stays down only for its two-second
        // timeout; buttons passed in one call are therefore held at the same time.
        foreach (int b in buttons) { Touch("Button" + b); Touch("Button" + b, "OnTriggerExit2D"); }
    }

    /// <summary>
    /// One State per path in platform order; the asserts read 1 as lit and 0 as unlit.
    /// </summary>
    static int[] Paths(Sequence_Outro s) => s.EnergyPathsActivation.Select(a => a.GetInteger("State")).ToArray();

    [Fact]
    public void FinalBossFightsThroughTheButtonPhasesTheCatchAndTheLasersToTheLevelEnd()
    {
        Load("LevelMoonBossFight", Final);
        var s = Live<Sequence_Outro>();
        // Run returns the IDs of the bubble texts shown while it ran; 6.2 seconds covers the two
        // intro lines.
        Assert.Equal(new[] { "FF1-Avatari", "FF2-Avatari" }, Run(6.2f));
        Assert.False(P.Cutscene);
        Assert.Equal(50f, P.transform.position.x, 1f);
        Assert.Equal(new[] { "Show" }, s.BossDeffenders[0].DefennderAnimator.FiredTriggers);
        Assert.Equal(1, s.EnergyPathsBackground[3].GetInteger("State"));

        // The three phases here need buttons 0 and 3, then 1, 2, 4 and 5, then all six.
        Step(0, 3);
        Run(16.2f);
        Assert.Equal(new[] { "Hit" }, s.AvatariPhaseA.FiredTriggers);
        Assert.Equal(9, s.BossDeffenders[3].FiringGunAnimator.FiredTriggers.Count);
        Assert.True(s.BottomPlatforms[2].HideAnimation.activeSelf);

        // The 2.1-second wait lets the buttons of the last phase time out before the next phase's
        // buttons are pressed.
        Run(2.1f);
        Step(1, 2, 4, 5);
        Run(20.6f);
        Assert.Equal(10, s.BossDeffenders.Sum(d => d.FiringGunAnimatorAtPlayer.FiredTriggers.Count));
        Assert.True(s.JumpPointsSideUp.activeSelf);

        Run(1.1f);
        Step(0, 1, 2, 3, 4, 5);
        Run(31f);
        Assert.Equal(PlayerStates.Type.Energy, PlayerStates.Instance.ActualForm);
        Assert.True(s.BossStageTwoObjects.activeSelf && !s.BossStageOneObjects.activeSelf);
        Assert.Equal("Dead", s.ZXCatched.FiredTriggers.Last());

        Touch("Phase2");
        Assert.False(s.MachineGuns.activeSelf || s.LaserPhasesParent.activeSelf);
        Touch("Phase2", "OnTriggerExit2D");
        Assert.True(s.MachineGuns.activeSelf && s.LaserPhasesParent.activeSelf);
        // Run with a condition stops early once the bubble shows text.
        Run(5f, () => Bubble.TextShown);
        Assert.Equal("FF4-Emily", Bubble.BubbleTextID.Id);
        Run(1f);
        Touch("Fill");
        Run(9.3f);
        Assert.True(s.LaserPhases[1].DangerZones.All(z => z.VisibleForEnergy));
        Run(3.7f, () => Main.Get().NextLevelInstance.gameObject.activeSelf);
        Assert.False(s.BossStageTwoObjects.activeSelf || s.MachineGuns.activeSelf);
        Assert.Contains(SaveManager.Instance.State.Slots[0].LevelStates, l => l.LevelName == "LevelMoonBossFight");
        Assert.Equal(Localization.Instance.GetText("endlevel_end"), Main.Get().NextLevelInstance.NextText.text);

        // Return held for five frames closes the end screen, and the outro cutscene follows with a
        // skippable bubble.
        Press(KeyCode.Return, 5);
        Assert.False(Main.Get().NextLevelInstance.gameObject.activeSelf);
        Assert.True(s.Distortion.activeSelf && P.Cutscene && Bubble.CanBeSkipped);
        HoldToSkip();
        Assert.Equal("Opened", s.BigDoorAnimator.FiredTriggers.Last());
        AssertOutroEnd(s);
    }

    static void AssertOutroEnd(Sequence_Outro s)
    {
        // The outro end state is the same whether the dialogue is skipped or played through, so
        // both tests share these checks.
        Assert.True(Main.Get().CreditsInstance.gameObject.activeSelf);
        Assert.True(s.StarsParticle.activeSelf && s.MoveCameraScript.activeSelf);
        Assert.False(s.Distortion.activeSelf || s.EnergyAnimator.gameObject.activeSelf);
        Assert.False(Bubble.TextShown || Bubble.CanBeSkipped || Bubble.ButtonInfoDisplayed);
        // The music may still be switching, so the incoming instance is checked when there is one,
        // otherwise the current one.
        Assert.Equal("Track17(Clone)", (MusicJukebox.Get().NextMusicInstance ?? MusicJukebox.Get().CurrentMusicInstance).name);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void OutroFromItsTriggerPlaysTheEndingDialogueAndTheCreditsReturnToTheLevelSelect()
    {
        Load("LevelMoonBossFight", Final);
        var s = Live<Sequence_Outro>();
        Run(6.2f);
        // Walking into trigger C starts the outro directly, without fighting the boss.
        WalkInto("C");
        Assert.True(Bubble.CanBeSkipped);
        var ids = Run(60f, () => Main.Get().CreditsInstance.gameObject.activeSelf);
        Assert.Equal(new[] { "FF2-Avatari", "End1-Emily", "End2-Emily", "End3-Norbert", "End4-Norbert", "End5-Badbert", "End6-Emily", "End7-Badbert",
            "End8-Badbert", "End9-Badbert", "End10-Badbert", "End11-Emily" }, ids);
        Assert.Equal(new[] { "GoDown" }, s.EnergyAnimator.FiredTriggers);
        Assert.Equal("Open", s.BigDoorAnimator.FiredTriggers.Last());
        Assert.Equal("Laugh", s.BadbertInTVAnimator.FiredTriggers.Last());
        AssertOutroEnd(s);

        // Holding Space for 6.5 seconds leaves the credits for the level select.
        Input.Press(KeyCode.Space);
        Seconds(6.5f);
        Input.Release(KeyCode.Space);
        Assert.False(Main.Get().CreditsInstance.gameObject.activeSelf);
        Assert.Equal(Localization.Instance.GetText("conf7"), Main.Get().LevelSelectInstance.ButtonCancelText.text);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AButtonPhaseEndsOnlyWhenAllItsButtonsArePressedAtOnceWhileThePathsFollowTheButtons()
    {
        Load("LevelMoonBossFight", Final);
        var s = Live<Sequence_Outro>();
        Run(6.2f);
        // A single press lights only its own path, and 2.1 seconds later the timeout has cleared
        // it while the phase goes on.
        Step(0);
        Assert.Equal(new[] { 1, 0, 0, 0, 0, 0 }, Paths(s));
        Run(2.1f);
        Assert.Equal(new int[6], Paths(s));
        Step(3);
        Run(0.5f);
        Assert.Empty(s.AvatariPhaseA.FiredTriggers);
        Assert.Equal(new[] { 0, 0, 0, 1, 0, 0 }, Paths(s));
        // Button 3 was pressed 0.5 seconds earlier and is still down, so 0 and 3 are now held
        // together.
        Step(0);
        // After 2.6 seconds both buttons have timed out but their paths stay lit, and the Hit
        // comes one second later; the phase therefore ends on having held the buttons together,
        // not on still holding them.
        Run(2.6f);
        Assert.Equal(new[] { 1, 0, 0, 1, 0, 0 }, Paths(s));
        Assert.False(s.BossPlatforms[0].IsButtonPressed() || s.BossPlatforms[3].IsButtonPressed());
        Run(1f);
        Assert.Equal(new[] { "Hit" }, s.AvatariPhaseA.FiredTriggers);
        Assert.Equal(new int[6], Paths(s));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void DangerZonesShowOneByOneHideTogetherAfterTheirTimeAndAHideStopsAShowHalfWay()
    {
        Load("LevelMoonBossFight", Final);
        var zones = Live<FinalBossDangerZones>("Danger");
        bool[] Visible() => zones.DangerZones.Select(z => z.VisibleForEnergy).ToArray();
        Assert.Equal(new[] { false, false }, Visible());
        // With HideTime 0.5 the first zone shows by 0.15 seconds and the second by 0.25, and both
        // are hidden again by 0.85.
        zones.HideTime = 0.5f;
        zones.Show();
        Run(0.15f);
        Assert.Equal(new[] { true, false }, Visible());
        Run(0.1f);
        Assert.Equal(new[] { true, true }, Visible());
        Run(0.6f);
        Assert.Equal(new[] { false, false }, Visible());

        zones.Show();
        Run(0.15f);
        // The hide comes after the first zone showed but before the second; 0.3 seconds later
        // neither is visible, so the second never shows.
        zones.Hide(true);
        Run(0.3f);
        Assert.Equal(new[] { false, false }, Visible());
        Assert.Empty(Host.Exceptions);
    }
}
