/*
 * Scene tests of the robot's energy form. StageTest builds extra parts into a loaded level, then
 * imitates physics contacts and key presses to move the robot into a door, through the level as
 * energy and out again. Add places and layers a component, Part also fills its defaults, Touch
 * feeds another object's collider to a trigger handler, and EnterDoor chains landing, touching
 * door A and holding Up. Each test checks form, positions, layers, hearts and fired animator
 * triggers after some frames or seconds, then requires that the host recorded no exceptions.
 */
using System;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

/// <summary>Plays a level with the job's objects built into it as its scene holds them.</summary>
public abstract class StageTest : GameTest
{
    /// <summary>
    /// Shorthand for the Main singleton, used for the camera and the in-game bar.
    /// </summary>
    protected static Main M => Main.Get();

    /// <summary>
    /// Position is set through localPosition, so x and y are relative to parent and z is always 0;
    /// unlike Part, no defaults are filled, so the first test sets the Exit trigger's fields by
    /// hand.
    /// </summary>
    protected static T Add<T>(GameObject parent, string name, float x = 0f, float y = 0f, int layer = 0) where T : Component
    {
        T c = GameBuilder.Add<T>(parent, name);
        c.transform.localPosition = new Vector3(x, y, 0f);
        c.gameObject.layer = layer;
        return c;
    }

    /// <summary>Adds a part with the inspector's defaults filled in.</summary>
    protected static T Part<T>(GameObject parent, string name, float x = 0f, float y = 0f, int layer = 0) where T : Component
    {
        T c = Add<T>(parent, name, x, y, layer);
        GameBuilder.Fill(c.gameObject);
        return c;
    }

    /// <summary>
    /// Reuses the component's 2D collider or else adds a BoxCollider2D, so a trigger handler gets a
    /// collider even for a bare transform such as the Crate object.
    /// </summary>
    protected static Collider2D Body(Component c) => c.GetComponent<Collider2D>() ?? c.gameObject.AddComponent<BoxCollider2D>();
    /// <summary>
    /// Searches the live level, inactive children included, for the first exact name; First throws
    /// InvalidOperationException when none matches, so a misspelled name fails the test here.
    /// </summary>
    protected static T Get<T>(string name) where T : Component => P.LevelDefinitionScript.GetComponentsInChildren<T>(true).First(t => t.name == name);
    /// <summary>
    /// Imitates a physics contact by calling the named handler on target's object with other's
    /// collider; tests pass OnTriggerStay2D or OnTriggerExit2D for contacts other than enter.
    /// </summary>
    protected static void Touch(Component target, Component other, string message = "OnTriggerEnter2D") => target.SendMessage(message, Body(other));

    protected static void Land()
    {
        // A downward velocity plus a fresh ground collider reported to the ground contact makes
        // the robot count as grounded; three frames then let that settle before a door is touched.
        P.PlayerRB.velocity = Vector2.down * 40f;
        P.GroundContact.SendMessage("OnTriggerEnter2D", new GameObject("Ground", typeof(BoxCollider2D)).GetComponent<Collider2D>());
        Frames(3);
    }

    /// <summary>The robot stands at door A (x 0, where it starts) and enters it with Up.</summary>
    protected static PlayerEnergyForm EnterDoor()
    {
        Land();
        Touch(Get<StorageRobot>("DoorA"), P);
        // Up is held for 90 frames; the first test checks that the same press leaves the robot in
        // energy form.
        Press(KeyCode.UpArrow, 90);
        // Callers keep this object and later compare it with null to see that it was destroyed.
        return PlayerStates.Instance.GetEnergyObject();
    }
}

public class EnergyFormTests : StageTest
{
    [Fact]
    public void RobotEntersADoorAsEnergyAndAnExitTurnsItBackAtAnotherDoor()
    {
        // Two doors 200 apart, an exit 56 above door B tied to that door, a switcher on layer 5, a
        // robot-only timed animation, a one-way platform at height 30 and a link object; the test
        // follows the robot from door A to door B.
        Load("LevelTutorialEnergy", level =>
        {
            Part<StorageRobot>(level, "DoorA");
            StorageRobot b = Part<StorageRobot>(level, "DoorB", 200f);
            EnergyTriggerEnter exit = Add<EnergyTriggerEnter>(b.gameObject, "Exit", 0f, 56f);
            exit.RobotStorageParent = b;
            exit.NewForm = PlayerStates.Type.Robot;
            Part<LayerFormSwitcher>(level, "Layered", layer: 5);
            TimedAnimTwoStates anim = Part<TimedAnimTwoStates>(level, "RobotOnly");
            anim.VisibleForEnergy = false;
            anim.LoopTime = anim.HideMomentTime = 100f;
            // The platform gets its own BoxCollider2D, whose enabled flag the test reads later.
            Part<FromTopCollisionDisabler>(level, "Platform", 0f, 30f).gameObject.AddComponent<BoxCollider2D>();
            Part<LinkToActivePlayer>(level, "Link");
        });
        Resume();
        StorageRobot doorA = Get<StorageRobot>("DoorA"), doorB = Get<StorageRobot>("DoorB");
        Animator robotOnly = Get<TimedAnimTwoStates>("RobotOnly").spriteAnimator;
        Collider2D platform = Get<FromTopCollisionDisabler>("Platform").GetComponent<Collider2D>();
        GameObject layered = Get<LayerFormSwitcher>("Layered").gameObject;
        // Touching door A while grounded must show its enter bubble and disable the platform above
        // it within one frame.
        Land();
        Touch(doorA, P);
        Frames(1);
        Assert.True(doorA.BubbleToEnter.activeSelf);
        Assert.False(platform.enabled);

        Press(KeyCode.UpArrow, 90);
        PlayerEnergyForm energy = PlayerStates.Instance.GetEnergyObject();
        Assert.Equal(PlayerStates.Type.Energy, PlayerStates.Instance.ActualForm);
        // Door A sits at the origin, so the energy is expected at (0, 56, 0), 56 above it.
        Assert.Equal(new Vector3(0f, 56f, 0f), energy.transform.position);
        Assert.Equal(21, P.PlayerAnimator.gameObject.layer);
        Assert.Same(energy.gameObject, M.MainCamera.ObjectToFollow);
        // Skip(1) drops the first trigger each door animator recorded, leaving only those fired by
        // the entry.
        Assert.Equal(new[] { "OpenIngame", "Close" }, doorA.DoorAnimator.FiredTriggers.Skip(1));
        Assert.Equal(new[] { "ClosedActivated" }, doorB.DoorAnimator.FiredTriggers.Skip(1));
        // Layered was built on layer 5; while the player is energy the switcher holds it at 22.
        Assert.Equal(22, layered.layer);
        Assert.Equal("Hide", robotOnly.FiredTriggers.Last());
        Assert.True(platform.enabled);
        Assert.Equal(energy.transform.position, Get<LinkToActivePlayer>("Link").transform.position);

        Hold(KeyCode.RightArrow, 10);
        // Ten frames of Right must push the energy past 90 horizontally while its vertical
        // velocity stays exactly 0.
        Assert.True(energy.PlayerRB.velocity.x > 90f);
        Assert.Equal(0f, energy.PlayerRB.velocity.y);

        // The Exit's RobotStorageParent is door B, so touching it ends the energy form at that
        // door.
        Touch(Get<EnergyTriggerEnter>("Exit"), energy);
        Frames(30);
        Assert.Equal(PlayerStates.Type.Robot, PlayerStates.Instance.ActualForm);
        // Thirty frames after the exit the form is already Robot but the layer is still 22; only
        // after the further 1.5 s does it return to 5.
        Assert.Equal(22, layered.layer);
        Seconds(1.5f);
        // Unity's overloaded == makes a destroyed object compare equal to null, so this checks
        // that the energy object was destroyed, not just disabled.
        Assert.True(energy == null);
        Assert.False(P.Cutscene);
        // The robot comes out at door B's x of 200 with a y of 8.
        Assert.Equal(new Vector3(200f, 8f, 0f), P.transform.position);
        Assert.Equal(9, P.PlayerAnimator.gameObject.layer);
        Assert.Equal("Open", doorB.DoorAnimator.FiredTriggers.Last());
        Assert.Equal("Locked", doorA.DoorAnimator.FiredTriggers.Last());
        Assert.Equal(5, layered.layer);
        Assert.Equal("Show", robotOnly.FiredTriggers.Last());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void EnergyLosesHeartsWithABlinkingProtectionAndDiesOnTheLast()
    {
        // With difficulty -1 the energy starts from three hearts: the loop below sees 2 and then
        // 1, and a third hit reaches 0.
        Load("LevelTutorialEnergy", level =>
        {
            Part<StorageRobot>(level, "DoorA");
            Part<EnemyContact>(level, "Hazard").KillingEnergy = true;
        }, difficulty: -1);
        Resume();
        LevelDefinition level = P.LevelDefinitionScript;
        EnemyContact hazard = Get<EnemyContact>("Hazard");
        PlayerEnergyForm energy = EnterDoor();
        for (int hearts = 2; hearts > 0; hearts--)
        {
            // Two stay contacts in a row cost only one heart, because the first hit starts death
            // protection and the second lands inside it.
            Touch(hazard, energy, "OnTriggerStay2D");
            Touch(hazard, energy, "OnTriggerStay2D");
            Assert.Equal(hearts, M.IngameBarInstance.GetHeats());
            bool blinked = false;
            float hit = Time.time;
            // Checks at most 90 frames while protection lasts and records whether the sprite was
            // ever hidden; the loop's Frames(1) runs after each check, so the first check is on
            // the frame of the hit.
            for (int i = 0; i < 90 && P.ProtectedFromDeath; i++, Frames(1)) blinked |= !energy.PlayerSprite.enabled;
            Assert.True(blinked);
            Assert.False(P.ProtectedFromDeath);
            // The measured protection span must match P.ProtectedTime within 0.05 s.
            Assert.Equal(P.ProtectedTime, Time.time - hit, 0.05f);
            Assert.True(energy.PlayerSprite.enabled);
        }
        Touch(hazard, energy, "OnTriggerStay2D");
        Assert.Equal(0, M.IngameBarInstance.GetHeats());
        // After the last heart the energy object is gone within a second; 2.5 s later the level is
        // a new LevelDefinition, back in robot form with three hearts.
        Seconds(1f);
        Assert.True(energy == null);
        Seconds(2.5f);
        Assert.NotSame(level, P.LevelDefinitionScript);
        Assert.Equal(PlayerStates.Type.Robot, PlayerStates.Instance.ActualForm);
        Assert.Equal(3, M.IngameBarInstance.GetHeats());
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Each false row removes one condition: not landed, contact exited, a touching object that is
    /// not the player, or a stick tilt of 0.9; only a 1.0 tilt, grounded at the door, enters.
    /// </summary>
    [Theory]
    [InlineData("airborne", false)]
    [InlineData("left", false)]
    [InlineData("other layer", false)]
    [InlineData("stick 0.9", false)]
    [InlineData("stick 1.0", true)]
    public void DoorIsEnteredOnlyOnTheGroundAtTheDoorWithUpFullyPressed(string situation, bool enters)
    {
        Load("LevelTutorialEnergy", level => Part<StorageRobot>(level, "DoorA"));
        Resume();
        StorageRobot door = Get<StorageRobot>("DoorA");
        if (situation != "airborne") Land();
        Touch(door, situation == "other layer" ? new GameObject("Crate").transform : P);
        if (situation == "left") Touch(door, P, "OnTriggerExit2D");
        if (situation.StartsWith("stick"))
        {
            var pad = new InputDevice("Pad", InputDeviceStyle.XboxOne);
            InputManager.AttachDevice(pad);
            // Reads the tilt after the 'stick ' prefix with the invariant culture, so the decimal
            // point parses the same under any locale.
            pad.SetControl(InputControlType.LeftStickY, float.Parse(situation.Substring(6), System.Globalization.CultureInfo.InvariantCulture));
            Frames(3);
            pad.SetControl(InputControlType.LeftStickY, 0f);
        }
        else Press(KeyCode.UpArrow, 0);
        // For rejected cases the bubble stays shown only for the partial tilt, where the grounded
        // robot still stands at the door.
        if (!enters) Assert.Equal(situation == "stick 0.9", door.BubbleToEnter.activeSelf);
        Seconds(1.5f);
        Assert.Equal(enters ? PlayerStates.Type.Energy : PlayerStates.Type.Robot, PlayerStates.Instance.ActualForm);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TimedAnimationShowsInsideItsWindowAlsoWhenTheWindowWrapsTheLoop()
    {
        Load("LevelTutorialEnergy", level =>
        {
            // Loop 10 with show at 8 and hide at 2 makes a window that wraps, shown from 8 to 10
            // and 0 to 2. Shifts 1 and 9 start inside it, 5 outside; after 1.2 s shift 1 reaches
            // 2.2 and hides, while shift 9 wraps to 0.2 and stays shown.
            foreach (float shift in new[] { 1f, 5f, 9f })
            {
                TimedAnimTwoStates anim = Part<TimedAnimTwoStates>(level, "At" + shift);
                anim.LoopTime = 10f;
                anim.ShowMomentTime = 8f;
                anim.HideMomentTime = 2f;
                anim.InitialTimeShift = shift;
            }
        });
        Frames(1);
        // Looks up each part's sprite animator by the name built from its shift.
        Animator At(float s) => Get<TimedAnimTwoStates>("At" + s).spriteAnimator;
        Assert.Equal(new[] { "Shown" }, At(1f).FiredTriggers);
        Assert.Empty(At(5f).FiredTriggers);
        Assert.Equal(new[] { "Shown" }, At(9f).FiredTriggers);
        Seconds(1.2f);
        Assert.Equal("Hide", At(1f).FiredTriggers.Last());
        Assert.Equal("Shown", At(9f).FiredTriggers.Last());
        Assert.Empty(Host.Exceptions);
    }
}
