using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

/// <summary>Loads a level through Main's flow; objects are made in it as a scene holds them (set, inspector defaults, then active).</summary>
public abstract class LevelObjectTest : GameTest
{
    protected LevelDefinition Level;

    /// <summary>Boots, lets the scene be changed, loads level id through Main's flow and runs until its intro cutscene is over (one frame is 0.02 s of game time).</summary>
    protected LevelDefinition Load(int id = 1, Action beforeLevel = null)
    {
        Main main = Boot();
        beforeLevel?.Invoke();
        SaveManager.Instance.ActualSaveSlot = 0;
        main.ActualLevelId = id - 1;
        main.StartNextLevel(Player.Get().transform);
        for (int i = 0; i < 600 && (Player.Get().Cutscene || Player.Get().LevelDefinitionScript.name != main.LevelNames[id] + "(Clone)"); i++) Host.Frame();
        Assert.False(Player.Get().Cutscene);
        return Level = Player.Get().LevelDefinitionScript;
    }

    /// <summary>An inactive object in the level (or under parent) with the components, to be set up, then Activate'd.</summary>
    protected GameObject Off(string name, params Type[] components) => Off(name, Level.gameObject, components);

    protected static GameObject Off(string name, GameObject parent, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent.activeInHierarchy) go.SetActive(false);
        go.transform.SetParent(parent.transform, false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>Gives the still-unset fields the host's defaults (GameBuilder.Fill) unless told not to, activates the object and runs its first frame.</summary>
    protected static GameObject Activate(GameObject go, bool fill = true)
    {
        if (fill) GameBuilder.Fill(go);
        go.SetActive(true);
        Host.Frame();
        return go;
    }

    protected GameObject Body(string name, int layer, bool isTrigger = false, string tag = "Untagged")
    {
        GameObject go = Off(name, typeof(BoxCollider2D));
        go.layer = layer;
        go.tag = tag;
        go.GetComponent<BoxCollider2D>().isTrigger = isTrigger;
        go.SetActive(true);
        return go;
    }

    protected static GameObject Prefab(string name, params Type[] components)
    {
        GameObject.AssetMode = true;
        try { return new GameObject(name, components); }
        finally { GameObject.AssetMode = false; }
    }

    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, "Expected " + expected + ", got " + actual);

    protected static Collider2D Col(GameObject go) => go.GetComponent<Collider2D>() ?? go.AddComponent<BoxCollider2D>();
    protected static void Enter(GameObject trigger, GameObject other) => trigger.SendMessage("OnTriggerEnter2D", Col(other));
    protected static void Exit(GameObject trigger, GameObject other) => trigger.SendMessage("OnTriggerExit2D", Col(other));
    protected static TriggerOutput Output(int state = 0) => new GameObject("Output").AddComponent<TriggerOutput>().With(o => { o.TriggerAnimator = new Animator[0]; o.TriggerState = state; });
}

public static class LevelObjectSetup
{
    public static T With<T>(this T o, Action<T> set) { set(o); return o; }
}

public class TriggerTests : LevelObjectTest
{
    (GameObject, TriggerOutput, TriggerEnter, Animator) EnterTrigger(float timeOut, bool onlyOnce)
    {
        GameObject go = Off("Trigger", typeof(TriggerOutput), typeof(TriggerEnter), typeof(Animator));
        var output = go.GetComponent<TriggerOutput>();
        var anim = go.GetComponent<Animator>();
        output.TriggerAnimator = new[] { anim };
        output.AnimTriggerNames = new[] { "Off", "On" };
        output.TriggerValueToShowObject = 1;
        output.TriggerValueToShowObjectB = 2;
        var enter = go.GetComponent<TriggerEnter>().With(e => { e.Trigger = output; e.TriggerTimeOut = timeOut; e.OnlyOnce = onlyOnce; e.OnEnterTriggerValue = 1; });
        Activate(go);
        output.ObjectToShow.SetActive(false);
        output.ObjectBToShow.SetActive(false);
        return (go, output, enter, anim);
    }

    [Fact]
    public void RobotEnteringSendsEnterValueAndLeavingSendsExitValueAfterTheTimeout()
    {
        Load();
        var (go, output, _, anim) = EnterTrigger(0.5f, false);
        Enter(go, Player.Get().gameObject);
        Frames(1);
        Assert.Equal(1, output.TriggerState);
        Assert.True(output.ObjectToShow.activeSelf);
        Assert.False(output.ObjectBToShow.activeSelf);
        Assert.Equal(new[] { "On" }, anim.FiredTriggers);

        Exit(go, Player.Get().gameObject);
        Frames(20);
        Assert.Equal(1, output.TriggerState);
        Frames(10);
        Assert.Equal(0, output.TriggerState);
        Assert.Equal(new[] { "On", "Off" }, anim.FiredTriggers);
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
        Load();
        var (go, _, enter, _) = EnterTrigger(0f, false);
        enter.ForRobot = enter.ForEnergy = enter.ForProps = forThem;
        PlayerStates.Instance.ActualForm = form;
        GameObject other = Body("Other", layer, false, tag);
        Enter(go, other);
        Assert.Equal(counted, enter.IsInTrigger);
        Exit(go, other);
        Exit(go, other);
        Assert.Equal(0, enter.IsInTrigger);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void OnlyOnceSendsTheEnterValueOnceUntilEnabledAgain()
    {
        Load();
        var (go, output, enter, anim) = EnterTrigger(0f, true);
        GameObject prop = Body("Crate", 10);
        Enter(go, prop);
        Frames(1);
        Exit(go, prop);
        Enter(go, prop);
        Frames(5);
        Assert.Equal(1, output.TriggerState);
        Assert.Equal(new[] { "On" }, anim.FiredTriggers);

        go.SetActive(false);
        go.SetActive(true);
        Frames(1);
        Enter(go, prop);
        Frames(1);
        Assert.Equal(new[] { "On", "On" }, anim.FiredTriggers);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void CombinerSetsItsFinalStateWhileEveryTriggerHoldsAndAnimatorStatesFollow()
    {
        Load();
        TriggerOutput a = Output(), b = Output(), door = Output();
        GameObject go = Off("Combiner", typeof(TriggerCombiner), typeof(Animator), typeof(TriggerAnimatorStates));
        go.GetComponent<TriggerCombiner>().With(c => { c.TriggerToSet = door; c.TriggerFinalState = 1; c.TriggersArray = new[] {
            new TriggerCombiner.Triggers { TriggerToCheck = a, CorrectState = 1 }, new TriggerCombiner.Triggers { TriggerToCheck = b, CorrectState = 2 } }; });
        go.GetComponent<TriggerAnimatorStates>().With(s => { s.TriggerToCheck = door; s.InitialAnimationTriggerName = "Closed"; s.TriggerStates = new[] {
            new TriggerAnimatorStates.TriggerState { State = 1, AnimTriggerName = "Open" }, new TriggerAnimatorStates.TriggerState { State = 0, AnimTriggerName = "Close" } }; });
        Activate(go);
        Animator anim = go.GetComponent<Animator>();
        a.SetTrigger(1);
        Frames(3);
        Assert.Equal(0, door.TriggerState);
        b.SetTrigger(2);
        Frames(3);
        Assert.Equal(1, door.TriggerState);
        a.SetTrigger(0);
        Frames(3);
        Assert.Equal(0, door.TriggerState);
        Assert.Equal(new[] { "Closed", "Open", "Close" }, anim.FiredTriggers);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void StayFillerFillsOnlyWhileTheTriggerHoldsItsValue()
    {
        Load();
        TriggerOutput pad = Output(1);
        GameObject go = Off("Filler", typeof(TriggerStayFiller));
        var filler = go.GetComponent<TriggerStayFiller>().With(f => { f.TriggerToCheck = pad; f.TimeToFill = 1f; f.AnimatorToSetValue = go.AddComponent<Animator>(); });
        Activate(go);
        Frames(25);
        Assert.False(filler.IsFilled());
        Assert.Equal(0.5f, filler.AnimatorToSetValue.GetFloat("Value"), 1);
        Assert.True(filler.FillingSound.gameObject.activeSelf);
        Assert.False(filler.ObjectEnabled.activeSelf);
        pad.SetTrigger(0);
        Frames(50);
        Assert.False(filler.FillingSound.gameObject.activeSelf);
        pad.SetTrigger(1);
        Frames(30);
        Assert.True(filler.IsFilled());
        Assert.True(filler.ObjectEnabled.activeSelf);
        Assert.False(filler.ObjectDisabled.activeSelf);
        Assert.True(filler.EnabledSound.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AnimatorSequencePlaysItsStepsOnLaunchAndLoopsTheGivenNumberOfTimes()
    {
        Load();
        TriggerOutput lever = Output();
        GameObject go = Off("Sequence", typeof(TriggerAnimatorSequence), typeof(Animator));
        GameObject lamp = Off("Lamp");
        var seq = go.GetComponent<TriggerAnimatorSequence>().With(s => { s.TriggerToCheck = lever; s.LaunchingTriggerValue = 1; s.Looped = true; s.NumberOfLoops = 2;
            s.Sequence = new[] { new TriggerAnimatorSequence.Animation { GameObjectToActivate = lamp, GameObjectVisibility = true, ObjectToFollowByCamera = lamp },
                new TriggerAnimatorSequence.Animation { Delay = 0.5f, ObjectAnimator = go.GetComponent<Animator>(), AnimTriggerName = "Go" } }; });
        Activate(go);
        Frames(10);
        Assert.False(lamp.activeSelf);
        lever.SetTrigger(1);
        Frames(1);
        Assert.True(lamp.activeSelf);
        Assert.Same(lamp, Main.Get().MainCamera.ObjectToFollow);
        Frames(100);
        Assert.Equal(new[] { "Go", "Go" }, go.GetComponent<Animator>().FiredTriggers);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void EnterExitAnimShowsAndHidesWithProtectionTime()
    {
        Load();
        GameObject go = Off("Spikes", typeof(TriggerEnterExitAnim), typeof(Animator));
        go.GetComponent<TriggerEnterExitAnim>().AnimatorToLaunch = go.GetComponent<Animator>();
        Activate(go);
        Enter(go, Player.Get().gameObject);
        Frames(1);
        Exit(go, Player.Get().gameObject);
        Frames(5);
        Assert.Equal(new[] { "Show" }, go.GetComponent<Animator>().FiredTriggers);
        Frames(10);
        Assert.Equal(new[] { "Show", "Hide" }, go.GetComponent<Animator>().FiredTriggers);
        go.GetComponent<TriggerEnterExitAnim>().KillingAnim();
        Enter(go, Player.Get().gameObject);
        Frames(5);
        Assert.Equal("Kill", go.GetComponent<Animator>().FiredTriggers.Last());
        Frames(10);
        Assert.Equal("Show", go.GetComponent<Animator>().FiredTriggers.Last());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TrackMultiplierEasesThePathAndAnimatorControlFollowsTheTriggerTimer()
    {
        Load();
        GameObject track = Off("Track", typeof(PathMovement));
        track.GetComponent<PathMovement>().With(p => { p.TimeMultiplier = 0f; p.Positions = new[] { new PathMovement.IntPosition(), new PathMovement.IntPosition { x = 4 } }; });
        GameObject go = Off("Control", track, typeof(TriggerTrackMultiplierControl), typeof(TriggerOutput), typeof(TriggerEnter), typeof(AnimatorTriggerControl), typeof(Animator));
        var control = go.GetComponent<TriggerTrackMultiplierControl>().With(c => { c.ParentObject = go; c.TriggerToCheck = go.GetComponent<TriggerOutput>(); c.FinalMultipier = 2f; });
        go.GetComponent<TriggerOutput>().TriggerAnimator = new Animator[0];
        go.GetComponent<TriggerEnter>().With(e => { e.OnlyOnce = false; e.OnEnterTriggerValue = 1; e.TriggerTimeOut = 1f; });
        Animator anim = go.GetComponent<Animator>();
        go.GetComponent<AnimatorTriggerControl>().With(a => { a.Behaviour = AnimatorTriggerControl.ControlType.Time; a.Trigger = go.GetComponent<TriggerEnter>(); a.AnimToControl = anim; });
        Activate(track, false);
        Assert.Same(track.GetComponent<PathMovement>(), control.PA);
        Enter(go, Player.Get().gameObject);
        Frames(50);
        Assert.Equal(2f * (1f - Mathf.Pow(0.99f, 49)), control.PA.TimeMultiplier, 3);
        Assert.Equal(0f, anim.GetFloat("Speed"));
        Exit(go, Player.Get().gameObject);
        Frames(26);
        Assert.Equal(0.5f, anim.GetFloat("Speed"), 2);
        Frames(40);
        Assert.Equal(0f, anim.GetFloat("Speed"));
        float speed = control.PA.TimeMultiplier;
        Frames(10);
        Assert.Equal(speed * Mathf.Pow(0.96f, 10), control.PA.TimeMultiplier, 3);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LeverAnimatesItsSwitchAndSecretAreaFadesWhileOccupied()
    {
        Load();
        GameObject go = Off("Lever", typeof(LeverController), typeof(Animator), typeof(Tilemap), typeof(SecretArea));
        var lever = go.GetComponent<LeverController>().With(l => l.LeverAnimator = go.GetComponent<Animator>());
        Activate(go);
        lever.SwitchLever();
        lever.SwitchLever();
        lever.SetLever(true);
        Assert.True(lever.ActualSwitch);
        Assert.Equal(new[] { "SwitchOn", "SwitchOff", "On" }, lever.LeverAnimator.FiredTriggers);

        GameObject a = Body("A", 11), b = Body("B", 11), c = Body("C", 9);
        Enter(go, a);
        Enter(go, b);
        Enter(go, c);
        Frames(13);
        Assert.Equal(0f, go.GetComponent<Tilemap>().color.a);
        Exit(go, a);
        Frames(13);
        Assert.Equal(0f, go.GetComponent<Tilemap>().color.a);
        Exit(go, b);
        Frames(6);
        Assert.Equal(0.48f, go.GetComponent<Tilemap>().color.a, 2);
        Frames(10);
        Assert.Equal(1f, go.GetComponent<Tilemap>().color.a);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TriggerContactCountsEachObjectOnceAndCarriesThePlayerOnMovingGround()
    {
        Load();
        GameObject go = Off("Feet", typeof(TriggerContact));
        var contact = go.GetComponent<TriggerContact>().With(t => { t.ContactLayers = new() { 17 }; t.LinkToParent = true; t.PlayerScript = Player.Get(); });
        Activate(go);
        GameObject platform = Body("Platform", 17), wall = Body("Wall", 0), other = Body("Other", 17);
        platform.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        Enter(go, platform);
        Enter(go, platform);
        Enter(go, wall);
        Enter(go, other);
        Assert.Equal(2, contact.InContact);
        UnityEngine.Object.Destroy(other);
        Frames(1);
        Frames(1);
        Assert.Equal(1, contact.InContact);

        go.SendMessage("OnCollisionStay2D", new Collision2D(Col(platform)));
        Assert.Same(platform.transform, Player.Get().transform.parent);
        go.SendMessage("OnCollisionExit2D", new Collision2D(Col(platform)));
        Assert.Null(Player.Get().transform.parent);
        Assert.Equal(0, contact.InContact);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ContactUniversalCountsSolidCollidersOnItsLayersAndRestartsWhenEnabled()
    {
        Load();
        GameObject go = Off("Sensor", typeof(TriggerContactUniversal));
        var sensor = go.GetComponent<TriggerContactUniversal>().With(u => { u.LayerToCheck = 10; u.SecondaryLayerToCheck = 17; });
        Activate(go);
        GameObject crate = Body("Crate", 10), ground = Body("Ground", 17), zone = Body("Zone", 10, true), player = Body("P", 9);
        foreach (GameObject o in new[] { crate, ground, zone, player }) Enter(go, o);
        Assert.Equal(2, sensor.InContact);
        Assert.Same(ground, sensor.Parent);
        Exit(go, crate);
        Assert.Equal(1, sensor.InContact);
        Assert.Null(sensor.Parent);
        go.SetActive(false);
        go.SetActive(true);
        Assert.Equal(0, sensor.InContact);
        Assert.False(sensor.Initialized);
        Assert.Empty(Host.Exceptions);
    }
}
