/*
 * Tests of the opening cutscene and of NPC walking. CutsceneTest supplies builders for level parts
 * and a way to play through dialogue: Talk steps frames one at a time, tapping Jump on skippable
 * bubbles, moving the robot while the cutscene walks it and recording bubble ids, and HoldToSkip
 * holds Jump until the skip-all flag is set. IntroTests.Title edits the intro level's prefab
 * positions, runs the boot, picks slot 1 and returns the live sequence. The tests then play the
 * dialogue, skip it or hold a key, and AssertEnd checks the state both the full and the skipped
 * run end in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Plays a cutscene in a loaded level as a player does.</summary>
public abstract class CutsceneTest : GameTest
{
    protected static BubbleManager Bubble => Main.Get().BubbleManagerInstance;

    /// <summary>Runs frames, pressing Jump through each bubble that may be skipped and moving the robot as the engine would while the cutscene walks it, for the seconds or until done holds; returns the ids of the bubbles in the order shown.</summary>
    protected static List<string> Talk(float seconds, Func<bool> until = null)
    {
        // Without until the loop never stops early and runs the full time.
        Func<bool> done = until ?? (() => false);
        var ids = new List<string>();
        bool shown = false, press = false;
        // Runs seconds * 60 frames, one per Host.Frame call, unless done becomes true first.
        for (int i = 0; i < seconds * 60 && !done(); i++)
        {
            // An id is added when a bubble appears or its id changes while shown, so a bubble up
            // over many frames is recorded once; ids[^1] is read only when shown was true, and
            // then the list already holds an id.
            if (Bubble.TextShown && (!shown || ids[^1] != Bubble.BubbleTextID.Id)) ids.Add(Bubble.BubbleTextID.Id);
            shown = Bubble.TextShown;
            // press flips only on skippable shown frames (short-circuit), so Jump goes down every
            // other frame and is released in between, giving fresh presses rather than the hold
            // HoldToSkip uses.
            if (shown && Bubble.CanSkip && (press = !press)) Input.Press(KeyCode.Space);
            else Input.Release(KeyCode.Space);
            Host.Frame();
            // While the cutscene has a go-to position set, the robot's x is advanced by its x
            // velocity times the frame time.
            if (P.Cutscene && P.GoToPositionIsSet()) P.transform.position += Vector3.right * P.PlayerRB.velocity.x * Time.deltaTime;
        }
        Input.Release(KeyCode.Space);
        // Fails with the recorded ids when a given until condition did not become true in time.
        Assert.True(until == null || done(), "Still playing; bubbles: " + string.Join(", ", ids));
        return ids;
    }

    /// <summary>Holds Jump until the bubbles report the skip.</summary>
    protected static void HoldToSkip()
    {
        Input.Press(KeyCode.Space);
        // Waits up to 120 frames for the flag, then one more frame before releasing Jump.
        for (int i = 0; i < 120 && !Bubble.SkipAllPressed; i++) Host.Frame();
        Assert.True(Bubble.SkipAllPressed);
        Host.Frame();
        Input.Release(KeyCode.Space);
    }

    protected static void At(Component c, float x, float y = 0f) => c.transform.localPosition = new Vector3(x, y, 0f);
    protected static void At(GameObject go, float x, float y = 0f) => go.transform.localPosition = new Vector3(x, y, 0f);

    protected static T Part<T>(GameObject parent, string name, float x = 0f, float y = 0f) where T : Component
    {
        T c = GameBuilder.Add<T>(parent, name);
        At(c, x, y);
        return c;
    }

    protected static GameObject Spot(GameObject parent, string name, float x, float y = 0f)
    {
        GameObject spot = GameBuilder.Child(parent, name);
        At(spot, x, y);
        return spot;
    }

    protected static Npc Actor(GameObject parent, string name, float x)
    {
        Npc npc = Part<Npc>(parent, name, x);
        npc.WalkSpeed = 60f;
        return npc;
    }

    protected static T[] Many<T>(GameObject parent, string name, int count) where T : Component =>
        Enumerable.Range(0, count).Select(i => Part<T>(parent, name + i)).ToArray();

    /// <summary>A TriggerEnter sending 1 to its TriggerOutput when the robot walks in.</summary>
    protected static TriggerOutput Sensor(GameObject parent, string name)
    {
        TriggerEnter enter = Part<TriggerEnter>(parent, name);
        enter.OnEnterTriggerValue = 1;
        enter.Trigger = enter.gameObject.AddComponent<TriggerOutput>();
        // An empty animator array, so the output has no animators to drive.
        enter.Trigger.TriggerAnimator = new Animator[0];
        return enter.Trigger;
    }

    /// <summary>The live copy of a part of the loaded level.</summary>
    protected static T Live<T>(string name = null) where T : Component =>
        P.LevelDefinitionScript.GetComponentsInChildren<T>(true).First(c => name == null || c.name == name);

    /// <summary>Sends the player's contact to the trigger, as the physics engine does when the robot walks in.</summary>
    protected static void WalkInto(string trigger)
    {
        // The contact goes to the live copy of the named TriggerEnter, and five frames follow.
        Live<TriggerEnter>(trigger).SendMessage("OnTriggerEnter2D", P.GetComponent<Collider2D>());
        Frames(5);
    }
}

public class IntroTests : CutsceneTest
{
    /// <summary>
    /// The twenty bubble ids in the order the full intro must show them.
    /// </summary>
    static readonly string[] Lines = { "intro1-norbert", "intro2-emily", "intro3-norbert", "intro4-norbert", "intro5-emily", "intro6-norbert",
        "intro7-norbert", "intro8-norbert", "intro9-emily", "intro10-ZX", "intro11-emily", "intro12-norbert", "intro13-norbert", "intro14-norbert",
        "intro15-norbert", "intro16-ZX", "intro17-emily", "intro18-emily", "intro19-norbert", "intro20-norbert" };

    /// <summary>Boots with the title scene laid out in LevelIntro as its scene holds it, runs until the menu is up and picks slot 1.</summary>
    Sequence_LevelIntro Title()
    {
        GameBuilder.Boot();
        var intro = Resources.Load<GameObject>("Levels/LevelIntro").GetComponent<Sequence_LevelIntro>();
        // Positions are set on the prefab before the boot frames run; AssertEnd expects the end
        // positions 45 and -10 given here.
        intro.Norbert.WalkSpeed = intro.Emily.WalkSpeed = 60f;
        At(intro.Norbert, 10f); At(intro.Emily, -5f); At(intro.Teleport, 60f); At(intro.RobotStorageDoor, 0f);
        At(intro.DisableBarrier, -20f); At(intro.ScanSystems, 30f); At(intro.OpenRoboStorage, 5f); At(intro.TransferEnergy, 20f);
        At(intro.OpenTeleport, 55f); At(intro.Arrows, 15f); At(intro.LookAtThatNorbertPosition, 40f); At(intro.CanYouHearUsEmilyPosition, 25f);
        At(intro.EndNorbertPosition, 45f); At(intro.EndEmilyPosition, -10f); At(intro.CameraBoundingBox, 0f, -5f);
        Frames(120);
        // After 120 frames the sequence is taken from the live level, not the prefab.
        intro = P.LevelDefinitionScript.GetComponent<Sequence_LevelIntro>();
        Assert.True(Main.Get().MainMenuInstance.gameObject.activeSelf);
        Seconds(2f);
        Assert.Contains("LeverNoSound", intro.Norbert.NpcAnimator.FiredTriggers);
        Assert.Contains("IdleBack", intro.Emily.NpcAnimator.FiredTriggers);
        // Two Returns pick slot 1; each test then presses Return again to accept the difficulty,
        // which the first test reads as 0.
        Press(KeyCode.Return, 5);
        Press(KeyCode.Return, 5);
        return intro;
    }

    static void AssertEnd(Sequence_LevelIntro intro)
    {
        Assert.False(P.Cutscene);
        Assert.False(Main.Get().IsInMainMenu);
        Assert.False(Bubble.CanBeSkipped);
        Assert.Equal("intro20-norbert", Bubble.BubbleTextID.Id);
        Assert.Equal(45f, intro.Norbert.transform.position.x);
        Assert.Equal(-10f, intro.Emily.transform.position.x);
        Assert.True(intro.Norbert.LookingAtPlayer && intro.Emily.LookingAtPlayer);
        Assert.Equal("Active", intro.Teleport.FiredTriggers.Last());
        // The camera box, placed at y -5, must have moved to y 0 or above.
        Assert.True(intro.CameraBoundingBox.transform.localPosition.y >= 0f);
        Input.Press(KeyCode.RightArrow);
        Frames(10);
        Input.Release(KeyCode.RightArrow);
        // Ten frames of Right must get the robot past 50 horizontally, showing control is back.
        Assert.True(P.PlayerRB.velocity.x > 50f, "The player runs");
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void IntroPlaysItsDialogueAfterTheDifficultyIsPickedAndEndsWithThePlayerInControl()
    {
        Sequence_LevelIntro intro = Title();
        Press(KeyCode.Return, 0);
        Assert.Equal(0, SaveManager.Instance.State.Slots[0].Difficulty);
        List<string> ids = Talk(120f, () => !P.Cutscene && !intro.Norbert.IsWalking && intro.Norbert.LookingAtPlayer);
        Assert.Equal(Lines, ids);
        Assert.All(new[] { intro.DisableBarrier, intro.ScanSystems, intro.OpenRoboStorage, intro.TransferEnergy, intro.OpenTeleport }, l => Assert.True(l.ActualSwitch));
        Assert.Contains("FromStorage", P.PlayerAnimator.FiredTriggers);
        Assert.False(intro.Energy.gameObject.activeSelf);
        AssertEnd(intro);
    }

    [Fact]
    public void HoldingJumpSkipsTheIntroToItsEndState()
    {
        Sequence_LevelIntro intro = Title();
        Press(KeyCode.Return, 0);
        // Jump taps skip single bubbles; until stops as the third id appears, before it is
        // recorded, so only the first two ids come back.
        Assert.Equal(new[] { "intro1-norbert", "intro2-emily" }, Talk(30f, () => Bubble.BubbleTextID.Id == "intro3-norbert"));
        HoldToSkip();
        Talk(5f, () => !intro.Norbert.IsWalking && !intro.Emily.IsWalking);
        Assert.Equal("OpenState", intro.RobotStorageDoor.FiredTriggers.Last());
        AssertEnd(intro);
    }

    [Theory]
    [InlineData(KeyCode.Escape, true)]
    [InlineData(KeyCode.Space, false)]
    public void AHoldOfSevenEighthsOfTheSkipTimeSkipsOnlyWithEscapeWhichThenDoesNotPause(KeyCode key, bool skips)
    {
        Title();
        Press(KeyCode.Return, 0);
        Talk(10f, () => Bubble.TextShown);
        Input.Press(key);
        // The key is held for 56 frames; only Escape must end the cutscene, and Escape used this
        // way must open neither pause nor the confirmation dialog.
        Frames(56);
        Input.Release(key);
        Frames(5);
        Assert.Equal(skips, !P.Cutscene);
        Assert.False(Main.Get().Pause || Main.Get().ConfirmationDialogInstance.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void NpcWalksAlongXToItsTargetFacingItsWayThenTurnsToThePlayer()
    {
        Boot();
        Npc npc = GameBuilder.Add<Npc>(P.LevelDefinitionScript.gameObject, "Npc");
        GameBuilder.Fill(npc.gameObject);
        npc.WalkSpeed = 60f;
        At(npc, 10f, 5f);
        npc.WalkToPosition(new Vector3(-20f, 40f, 0f));
        // The second call replaces the first target; only x is followed, so the NPC ends at (-30,
        // 5, 0) keeping its y of 5.
        npc.WalkToPosition(new Vector3(-30f, 40f, 0f));
        Assert.True(npc.IsWalking);
        // A negative x scale is the NPC facing left, toward its target.
        Assert.Equal(-1f, npc.transform.lossyScale.x);
        // The 40 units from 10 to -30 at 60 per second take about 0.67 s, inside the second
        // waited.
        Seconds(1f);
        Assert.False(npc.IsWalking);
        Assert.Equal(new Vector3(-30f, 5f, 0f), npc.transform.position);
        Assert.Equal(new[] { "Walk", "Idle" }, npc.NpcAnimator.FiredTriggers);
        // Walking to its own position starts no walk.
        npc.WalkToPosition(npc.transform.position);
        Assert.False(npc.IsWalking);

        // With LookingAtPlayer set, the NPC at x -30 faces right (+1) when the player is at 0 and
        // left (-1) when the player is at -50.
        npc.LookingAtPlayer = true;
        P.transform.position = new Vector3(0f, 0f, 0f);
        Frames(1);
        Assert.Equal(1f, npc.transform.lossyScale.x);
        P.transform.position = new Vector3(-50f, 0f, 0f);
        Frames(1);
        Assert.Equal(-1f, npc.transform.lossyScale.x);
        Assert.Empty(Host.Exceptions);
    }
}
