/*
 * Tests trigger components inside a real booted level rather than in isolation. Play loads the
 * tutorial level through Load and Resume and keeps its LevelDefinition in Level. Off, Make and
 * Body build objects under that level and set their fields while the object is still inactive, so
 * Awake and OnEnable already see those values. Enter and Exit call the collision handlers by
 * SendMessage instead of waiting for physics, and every test ends by checking that Host.Exceptions
 * stayed empty. Play has to run before the other helpers, because they parent to Level.gameObject.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

/// <summary>Plays a level and makes objects in it as a scene holds them: fields set, then active.</summary>
public abstract class LevelObjectTest : GameTest
{
    /// <summary>
    /// Set only by Play, so it is null until then, and Off(name, ...) or Make used before Play
    /// fails on Level.gameObject.
    /// </summary>
    protected LevelDefinition Level;
    /// <summary>
    /// While non-null, Make parents new objects here instead of to the level and does not activate
    /// them itself.
    /// </summary>
    protected GameObject Holder;

    /// <summary>Plays the first stage (build edits the scene and assets first) and runs until its intro is over (a frame is 0.02 s of game time).</summary>
    protected LevelDefinition Play(Action<GameObject> build = null)
    {
        // Uses difficulty 0 and no finished levels, then Resume waits up to 600 frames for the
        // cutscene to end and fails the test if it does not.
        Load("LevelTutorialJumping", build);
        Resume();
        return Level = P.LevelDefinitionScript;
    }

    /// <summary>An object in the level (or under parent), inactive until Activate'd, with the components.</summary>
    protected GameObject Off(string name, params Type[] components) => Off(name, Level.gameObject, components);

    /// <summary>
    /// When the parent is active, the object is switched off before any component is added, so no
    /// Awake runs until Activate. Under an inactive parent it stays self-active and wakes together
    /// with that parent. Passing false to SetParent keeps the new object's local transform at
    /// identity.
    /// </summary>
    protected static GameObject Off(string name, GameObject parent, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent.activeInHierarchy) go.SetActive(false);
        go.transform.SetParent(parent.transform, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// The extra frame lets Start and the first Update run before the test checks anything.
    /// </summary>
    protected static GameObject Activate(GameObject go)
    {
        go.SetActive(true);
        Host.Frame();
        return go;
    }

    /// <summary>An object with T and more, set, then active; under Holder, activated with it, while one is set.</summary>
    protected T Make<T>(Action<T> set = null, params Type[] more) where T : Component
    {
        // Prepend puts T first, so Make<TriggerEnter>(set, typeof(Animator)) adds TriggerEnter and
        // then Animator.
        GameObject go = Off(typeof(T).Name, Holder ?? Level.gameObject, more.Prepend(typeof(T)).ToArray());
        set?.Invoke(go.GetComponent<T>());
        if (Holder == null) Activate(go);
        return go.GetComponent<T>();
    }

    /// <summary>
    /// Layer, tag and isTrigger are set before the collider's object is switched on. It is
    /// activated at once because it holds only a BoxCollider2D.
    /// </summary>
    protected GameObject Body(string name, int layer, bool isTrigger = false, string tag = "Untagged")
    {
        GameObject go = Off(name, typeof(BoxCollider2D));
        (go.layer, go.tag, go.GetComponent<BoxCollider2D>().isTrigger) = (layer, tag, isTrigger);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Uses the same AssetMode bracket as Load around build, and finally resets the flag even if
    /// construction throws.
    /// </summary>
    protected static GameObject Prefab(string name, params Type[] components)
    {
        GameObject.AssetMode = true;
        try { return new GameObject(name, components); }
        finally { GameObject.AssetMode = false; }
    }

    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, "Expected " + expected + ", got " + actual);

    /// <summary>
    /// Reuses an existing collider or adds a BoxCollider2D, so any object, the player included, can
    /// be passed in.
    /// </summary>
    protected static Collider2D Col(GameObject go) => go.GetComponent<Collider2D>() ?? go.AddComponent<BoxCollider2D>();
    protected static void Enter(Component trigger, GameObject other) => trigger.SendMessage("OnTriggerEnter2D", Col(other));
    protected static void Exit(Component trigger, GameObject other) => trigger.SendMessage("OnTriggerExit2D", Col(other));
    /// <summary>
    /// Builds a standalone output at the scene root with no animators, starting at the given state.
    /// </summary>
    protected static TriggerOutput Output(int state = 0) => new GameObject("Output").AddComponent<TriggerOutput>().With(o => (o.TriggerAnimator, o.TriggerState) = (new Animator[0], state));
}

public static class LevelObjectSetup
{
    /// <summary>
    /// Runs set on o and returns o, so fields can be assigned inside an expression.
    /// </summary>
    public static T With<T>(this T o, Action<T> set) { set(o); return o; }
}

public class TriggerTests : LevelObjectTest
{
    GameObject Robot => Player.Get().gameObject;

    /// <summary>
    /// The TriggerEnter drives an output on its own object whose animator fires "Off" or "On" and
    /// which shows Door at value 1 and Window at value 2. Both of those objects start inactive
    /// under the level.
    /// </summary>
    TriggerEnter EnterTrigger(float timeOut, bool onlyOnce) => Make<TriggerEnter>(e =>
    {
        TriggerOutput output = e.gameObject.AddComponent<TriggerOutput>();
        (output.TriggerAnimator, output.AnimTriggerNames) = (new[] { e.gameObject.AddComponent<Animator>() }, new[] { "Off", "On" });
        (output.ObjectToShow, output.TriggerValueToShowObject, output.ObjectBToShow, output.TriggerValueToShowObjectB) = (Off("Door"), 1, Off("Window"), 2);
        (e.Trigger, e.TriggerTimeOut, e.OnlyOnce, e.OnEnterTriggerValue) = (output, timeOut, onlyOnce, 1);
    });

    /// <summary>
    /// The timeout is 0.5 s, or 25 frames at 0.02 s. The state is still 1 after 20 frames and back
    /// to 0 after 30 frames, while Door stays shown.
    /// </summary>
    [Fact]
    public void RobotEnteringSendsEnterValueAndLeavingSendsExitValueAfterTheTimeout()
    {
        Play();
        TriggerOutput output = EnterTrigger(0.5f, false).Trigger;
        Enter(output, Robot);
        Frames(1);
        Assert.Equal(1, output.TriggerState);
        Assert.True(output.ObjectToShow.activeSelf);
        Assert.False(output.ObjectBToShow.activeSelf);
        Assert.Equal(new[] { "On" }, output.TriggerAnimator[0].FiredTriggers);
        // Switching form before leaving shows that the exit is still counted for an object that
        // entered as the robot.
        PlayerStates.Instance.ActualForm = PlayerStates.Type.Energy;
        Exit(output, Robot);
        Frames(20);
        Assert.Equal(1, output.TriggerState);
        Frames(10);
        Assert.Equal(0, output.TriggerState);
        Assert.Equal(new[] { "On", "Off" }, output.TriggerAnimator[0].FiredTriggers);
        Assert.True(output.ObjectToShow.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(9, "Player", PlayerStates.Type.Robot, true, 1)]
    [InlineData(9, "Player", PlayerStates.Type.Energy, true, 0)]
    [InlineData(13, "Energy", PlayerStates.Type.Energy, true, 1)]
    [InlineData(13, "Energy", PlayerStates.Type.Robot, true, 0)]
    [InlineData(10, "Untagged", PlayerStates.Type.Robot, true, 1)]
    [InlineData(10, "Untagged", PlayerStates.Type.Robot, false, 0)]
    public void OnlyTheRobotTheEnergyFormOrAPropCounts(int layer, string tag, PlayerStates.Type form, bool forThem, int counted)
    {
        Play();
        TriggerEnter enter = EnterTrigger(0f, false);
        enter.ForRobot = enter.ForEnergy = enter.ForProps = forThem;
        PlayerStates.Instance.ActualForm = form;
        GameObject other = Body("Other", layer, false, tag);
        Enter(enter, other);
        Assert.Equal(counted, enter.IsInTrigger);
        Exit(enter, other);
        Exit(enter, other);
        Assert.Equal(0, enter.IsInTrigger);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// With OnlyOnce set, a second entry does not fire "On" again. Disabling and re-enabling the
    /// component resets this, which gives the second "On".
    /// </summary>
    [Fact]
    public void OnlyOnceSendsTheEnterValueOnceUntilEnabledAgain()
    {
        Play();
        TriggerEnter enter = EnterTrigger(0f, true);
        GameObject prop = Body("Crate", 10);
        Enter(enter, prop);
        Frames(1);
        Exit(enter, prop);
        Enter(enter, prop);
        Frames(5);
        Assert.Equal(1, enter.Trigger.TriggerState);
        enter.gameObject.SetActive(false);
        Activate(enter.gameObject);
        Enter(enter, prop);
        Frames(1);
        Assert.Equal(new[] { "On", "On" }, enter.Trigger.TriggerAnimator[0].FiredTriggers);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Door is set to 1 only while a holds 1 and b holds 2. The animator states on the same object
    /// fire "Closed" first, then "Open" for state 1 and "Close" for state 0, the default State.
    /// </summary>
    [Fact]
    public void CombinerSetsItsFinalStateWhileEveryTriggerHoldsAndAnimatorStatesFollow()
    {
        Play();
        TriggerOutput a = Output(), b = Output(), door = Output();
        var states = Make<TriggerAnimatorStates>(s =>
        {
            (s.TriggerToCheck, s.InitialAnimationTriggerName) = (door, "Closed");
            s.TriggerStates = new[] { new TriggerAnimatorStates.TriggerState { State = 1, AnimTriggerName = "Open" }, new TriggerAnimatorStates.TriggerState { AnimTriggerName = "Close" } };
            s.gameObject.AddComponent<TriggerCombiner>().With(c => (c.TriggerToSet, c.TriggerFinalState, c.TriggersArray) = (door, 1, new[] {
                new TriggerCombiner.Triggers { TriggerToCheck = a, CorrectState = 1 }, new TriggerCombiner.Triggers { TriggerToCheck = b, CorrectState = 2 } }));
        }, typeof(Animator));
        a.SetTrigger(1);
        Frames(3);
        Assert.Equal(0, door.TriggerState);
        b.SetTrigger(2);
        Frames(3);
        Assert.Equal(1, door.TriggerState);
        a.SetTrigger(0);
        Frames(3);
        Assert.Equal(0, door.TriggerState);
        Assert.Equal(new[] { "Closed", "Open", "Close" }, states.GetComponent<Animator>().FiredTriggers);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void StayFillerFillsOnlyWhileTheTriggerHoldsItsValue()
    {
        Play();
        TriggerOutput pad = Output(1);
        // FillingSound, ObjectEnabled, ObjectDisabled and EnabledSound are never set here; the
        // test depends on GameBuilder.Fill for them.
        var filler = Make<TriggerStayFiller>(f => { (f.TriggerToCheck, f.TimeToFill, f.AnimatorToSetValue) = (pad, 1f, f.gameObject.AddComponent<Animator>()); GameBuilder.Fill(f.gameObject); });
        // 24 frames is 0.48 s of a 1 s fill, so the expected value is 0.5 with a 0.03 tolerance.
        Frames(24);
        Assert.False(filler.IsFilled());
        Assert.Equal(0.5f, filler.AnimatorToSetValue.GetFloat("Value"), 0.03f);
        Assert.True(filler.FillingSound.gameObject.activeSelf);
        Assert.False(filler.ObjectEnabled.activeSelf);
        pad.SetTrigger(0);
        Frames(50);
        Assert.False(filler.FillingSound.gameObject.activeSelf);
        pad.SetTrigger(1);
        // 30 frames is 0.6 s, less than TimeToFill, so this only passes if earlier progress was
        // kept.
        Frames(30);
        Assert.True(filler.IsFilled());
        Assert.True(filler.ObjectEnabled.activeSelf && filler.EnabledSound.gameObject.activeSelf);
        Assert.False(filler.ObjectDisabled.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AnimatorSequencePlaysItsStepsOnLaunchAndLoopsTheGivenNumberOfTimes()
    {
        Play();
        TriggerOutput lever = Output();
        GameObject lamp = Off("Lamp");
        // On the frame after the lever reaches 1, the first step shows the lamp and makes the
        // camera follow it. The second step fires "Go" after 0.5 s, and with NumberOfLoops at 2 it
        // fires twice within 100 frames.
        var seq = Make<TriggerAnimatorSequence>(s => (s.TriggerToCheck, s.LaunchingTriggerValue, s.Looped, s.NumberOfLoops, s.Sequence) = (lever, 1, true, 2, new[] {
            new TriggerAnimatorSequence.Animation { GameObjectToActivate = lamp, GameObjectVisibility = true, ObjectToFollowByCamera = lamp },
            new TriggerAnimatorSequence.Animation { Delay = 0.5f, ObjectAnimator = s.gameObject.AddComponent<Animator>(), AnimTriggerName = "Go" } }));
        Frames(10);
        Assert.False(lamp.activeSelf);
        lever.SetTrigger(1);
        Frames(1);
        Assert.True(lamp.activeSelf);
        Assert.Same(lamp, Main.Get().MainCamera.ObjectToFollow);
        Frames(100);
        Assert.Equal(new[] { "Go", "Go" }, seq.GetComponent<Animator>().FiredTriggers);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// "Hide" is held back for more than 5 frames after the exit and has fired by frame 15. After
    /// KillingAnim, an entry fires "Kill" and then returns to "Show".
    /// </summary>
    [Fact]
    public void EnterExitAnimShowsAndHidesWithProtectionTime()
    {
        Play();
        var spikes = Make<TriggerEnterExitAnim>(t => t.AnimatorToLaunch = t.gameObject.AddComponent<Animator>());
        Enter(spikes, Robot);
        Frames(1);
        Exit(spikes, Robot);
        Frames(5);
        Assert.Equal(new[] { "Show" }, spikes.AnimatorToLaunch.FiredTriggers);
        Frames(10);
        Assert.Equal(new[] { "Show", "Hide" }, spikes.AnimatorToLaunch.FiredTriggers);
        spikes.KillingAnim();
        Enter(spikes, Robot);
        Frames(5);
        Assert.Equal("Kill", spikes.AnimatorToLaunch.FiredTriggers.Last());
        Frames(10);
        Assert.Equal("Show", spikes.AnimatorToLaunch.FiredTriggers.Last());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TrackMultiplierEasesThePathAndAnimatorControlFollowsTheTriggerTimer()
    {
        Play();
        PathMovement track = Off("Track", typeof(PathMovement)).GetComponent<PathMovement>().With(p => p.Positions = new[] { new PathMovement.IntPosition(), new PathMovement.IntPosition { x = 4 } });
        // All components share one object, so Enter(go.transform, ...) reaches the TriggerEnter,
        // and control finds the track as PA once it is activated.
        GameObject go = Off("Control", track.gameObject, typeof(TriggerTrackMultiplierControl), typeof(TriggerOutput), typeof(TriggerEnter), typeof(AnimatorTriggerControl), typeof(Animator));
        (track.TimeMultiplier, go.GetComponent<TriggerOutput>().TriggerAnimator) = (0f, new Animator[0]);
        var control = go.GetComponent<TriggerTrackMultiplierControl>().With(c => (c.ParentObject, c.TriggerToCheck, c.FinalMultipier) = (go, go.GetComponent<TriggerOutput>(), 2f));
        var enter = go.GetComponent<TriggerEnter>().With(e => (e.OnlyOnce, e.OnEnterTriggerValue, e.TriggerTimeOut) = (false, 1, 1f));
        Animator anim = go.GetComponent<Animator>();
        go.GetComponent<AnimatorTriggerControl>().With(a => (a.Behaviour, a.Trigger, a.AnimToControl) = (AnimatorTriggerControl.ControlType.Time, enter, anim));
        Animator lamp = Make<AnimatorTriggerControl>(a => (a.Trigger, a.AnimToControl) = (enter, a.gameObject.AddComponent<Animator>())).AnimToControl;
        Activate(track.gameObject);
        Assert.Same(track, control.PA);
        Enter(go.transform, Robot);
        Frames(50);
        // The multiplier eases from 0 toward 2 by a factor of 0.99 per frame over 49 steps: 2 × (1
        // − 0.611) ≈ 0.778.
        Assert.Equal(2f * (1f - Mathf.Pow(0.99f, 49)), track.TimeMultiplier, 0.001f);
        Assert.Equal((0f, 0f), (anim.GetFloat("Speed"), lamp.GetFloat("Speed")));
        Exit(go.transform, Robot);
        // The 1 s timeout is 50 frames. After 26 frames, the Time behaviour gives Speed 0.5 and
        // the default gives 1. After 66 frames both are 0, and the track then decays by 0.96 per
        // frame.
        Frames(26);
        Near(new Vector2(0.5f, 1f), new Vector2(anim.GetFloat("Speed"), lamp.GetFloat("Speed")));
        Frames(40);
        Assert.Equal((0f, 0f), (anim.GetFloat("Speed"), lamp.GetFloat("Speed")));
        float speed = track.TimeMultiplier;
        Frames(10);
        Assert.Equal(speed * Mathf.Pow(0.96f, 10), track.TimeMultiplier, 0.001f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LeverAnimatesItsSwitchAndSecretAreaFadesWhileOccupied()
    {
        Play();
        // SecretArea shares the object, so Enter messages aimed at the lever reach it.
        var lever = Make<LeverController>(l => l.LeverAnimator = l.GetComponent<Animator>(), typeof(Animator), typeof(Tilemap), typeof(SecretArea));
        lever.SwitchLever();
        lever.SwitchLever();
        lever.SetLever(true);
        Assert.True(lever.ActualSwitch);
        Assert.Equal(new[] { "SwitchOn", "SwitchOff", "On" }, lever.LeverAnimator.FiredTriggers);

        Tilemap tiles = lever.GetComponent<Tilemap>();
        GameObject a = Body("A", 11), b = Body("B", 11);
        // Two occupants on layer 11 keep the tiles at alpha 0 until both leave. The one on layer 9
        // does not count. Six frames later the alpha is 0.48, and by 16 frames it is 1.
        foreach (GameObject o in new[] { a, b, Body("C", 9) }) Enter(lever, o);
        Frames(13);
        Assert.Equal(0f, tiles.color.a);
        Exit(lever, a);
        Frames(13);
        Assert.Equal(0f, tiles.color.a);
        Exit(lever, b);
        Frames(6);
        Assert.Equal(0.48f, tiles.color.a, 0.01f);
        Frames(10);
        Assert.Equal(1f, tiles.color.a);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TriggerContactCountsEachObjectOnceAndCarriesThePlayerOnMovingGround()
    {
        Play();
        var contact = Make<TriggerContact>(t => (t.ContactLayers, t.LinkToParent, t.PlayerScript) = (new() { 17 }, true, Player.Get()));
        GameObject platform = Body("Platform", 17), other = Body("Other", 17);
        platform.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        // Platform is entered twice but counted once, and Wall on layer 0 is ignored, which leaves
        // 2. Destroying Other brings the count down to 1 within two frames.
        foreach (GameObject o in new[] { platform, platform, Body("Wall", 0), other }) Enter(contact, o);
        Assert.Equal(2, contact.InContact);
        UnityEngine.Object.Destroy(other);
        Frames(2);
        Assert.Equal(1, contact.InContact);
        // A stay contact with the kinematic platform parents the player to it. The exit unparents
        // the player and clears the count.
        contact.SendMessage("OnCollisionStay2D", new Collision2D(Col(platform)));
        Assert.Same(platform.transform, Player.Get().transform.parent);
        contact.SendMessage("OnCollisionExit2D", new Collision2D(Col(platform)));
        Assert.Null(Player.Get().transform.parent);
        Assert.Equal(0, contact.InContact);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ContactUniversalCountsSolidCollidersOnItsLayersAndRestartsWhenEnabled()
    {
        Play();
        var sensor = Make<TriggerContactUniversal>(u => (u.LayerToCheck, u.SecondaryLayerToCheck) = (10, 17));
        GameObject crate = Body("Crate", 10), ground = Body("Ground", 17);
        // The trigger Zone and the object on layer 9 are ignored. Ground, on the secondary layer,
        // becomes Parent, and Parent is cleared again when the crate leaves.
        foreach (GameObject o in new[] { crate, ground, Body("Zone", 10, true), Body("P", 9) }) Enter(sensor, o);
        Assert.Equal(2, sensor.InContact);
        Assert.Same(ground, sensor.Parent);
        Exit(sensor, crate);
        Assert.Equal(1, sensor.InContact);
        Assert.Null(sensor.Parent);
        // Disabling and re-enabling resets InContact to 0 and Initialized to false.
        sensor.gameObject.SetActive(false);
        sensor.gameObject.SetActive(true);
        Assert.Equal((0, false), (sensor.InContact, sensor.Initialized));
        Assert.Empty(Host.Exceptions);
    }
}
