/*
 * Tests timed effect components: transforms driven by curves, random shaking, delayed show, hide
 * and reset, animator glue, and objects that act at load time. Each fact starts the game with Play
 * and creates components with Make, often configured through a lambda. Some tests place components
 * under an inactive Holder and turn it on with Activate before advancing frames. The checks
 * compare transforms, active flags or animator values with expected curves, and in the curve
 * checks 12 frames count as 0.26 seconds of game time. Each test ends by asserting that the host
 * recorded no exception.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EffectTests : LevelObjectTest
{
    [Fact]
    public void TimedTransformsFollowTheirCurves()
    {
        Play();
        Holder = Off("Holder");
        var sinus = Make<SinusMovement>();
        var swing = Make<SwingInTime>(s => { s.LoopTime = 1f; s.LimitAngle = 30f; s.InitialRotation = 10f; });
        var segments = Make<RotateInTime>(r => { r.LoopTime = 2f; r.NumberOfSegments = 4; r.DelayBetweenSegments = 0.25f; r.RotateCV = true; });
        var spin = Make<RotateInTime>(r => r.RotationSpeed = new Vector3(0f, 0f, 90f));
        var scale = Make<ScaleInTime>();
        Activate(Holder);
        Frames(12);
        // After 12 frames the curves are checked at t = 0.26 s. The sinus is expected at y =
        // 10·sin(2πt), and the swing at its 10° start plus 30° times the same wave. The scale is
        // expected to grow linearly from 0.01 by 9.99 per second.
        float t = 0.26f, wave = Mathf.Sin(2f * Mathf.PI * t);
        Assert.Equal(10f * wave, sinus.transform.localPosition.y, 0.05f);
        Assert.Equal(30f * wave + 10f, swing.transform.localEulerAngles.z, 0.1f);
        Assert.Equal(0.01f + 9.99f * t, scale.transform.localScale.x, 0.01f);
        Frames(12);
        // After 24 frames the 90°/s spin is expected at 45°. The four-segment clockwise rotation
        // is expected at 270°, a quarter turn down from 360.
        Assert.Equal(45f, spin.transform.localEulerAngles.z, 0.1f);
        Assert.Equal(270f, segments.transform.localEulerAngles.z, 0.1f);
        Frames(6);
        // Six frames later the segment rotation is expected at 360 − 360·(1 + 0.12/0.25)/4 ≈
        // 226.8°.
        Assert.Equal(360f - 360f * (1f + 0.12f / 0.25f) / 4f, segments.transform.localEulerAngles.z, 0.1f);
        Frames(6);
        // The expected swing uses t = 0.74, where the wave is about −0.998. That gives 30·wave +
        // 10 ≈ −19.9°, which localEulerAngles reports as about 340.1°, hence the 370 offset.
        Assert.Equal(30f * Mathf.Sin(2f * Mathf.PI * 0.74f) + 370f, swing.transform.localEulerAngles.z, 0.1f);
        Frames(20);
        // By then the scale is expected to have reached 10 on z as well.
        Assert.Equal(10f, scale.transform.localScale.z, 0.3f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void RandomShakingJittersWithinItsAmplitudeUntilSetToZero()
    {
        Play();
        GameObject thing = Off("Thing");
        var shaking = Make<RandomShaking>(r => r.ObjectToShake = thing);
        var set = Off("Set", typeof(SetRandomShaking));
        // SetRandomShaking applies the new amplitude and frequency when activated and then turns
        // its own object off.
        set.GetComponent<SetRandomShaking>().With(s => { s.RandomShakingObjectToSet = shaking; s.NewAmplitude = 5f; s.NewFrequency = 0.073f; });
        Activate(set);
        Assert.False(set.activeSelf);
        Assert.Equal(5f, shaking.Amplitude);
        // Four frames are skipped before sampling. Over the next 40 frames the offset must stay
        // within ±5 and take more than five distinct values.
        Frames(4);
        var seen = new HashSet<Vector3>();
        for (int i = 0; i < 40; i++)
        {
            Host.Frame();
            Vector3 now = thing.transform.localPosition;
            seen.Add(now);
            Assert.InRange(now.x, -5f, 5f);
            Assert.InRange(now.y, -5f, 5f);
        }
        Assert.True(seen.Count > 5);
        // Setting the amplitude to 0 must return the object to its origin on the very next frame.
        shaking.SetShaking(0f, 0.1f);
        Host.Frame();
        Assert.Equal(Vector3.zero, thing.transform.localPosition);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void HideShowAndResetActInTime()
    {
        Play();
        Holder = Off("Holder");
        // The 0.3 s show and 0.5 s hide delays are checked by frame counts. The door is still off
        // after 9 frames and on after 19; the hidden object is still active at 19 frames and off
        // at 29.
        var hide = Make<HideInTime>(h => h.HideTime = 0.5f);
        var destroy = Make<HideInTime>(h => { h.HideTime = 0.5f; h.DestroyInsteadOfHide = true; });
        GameObject door = Off("Door"), lamp = Off("Lamp");
        var reset = Make<ResetObjectInTime>(r => r.ObjectToReset = lamp);
        var show = Make<ShowWithDelay>(s => { s.Delay = 0.3f; s.ObjectsToShow = new[] { new ShowWithDelay.ObjectElement { ObjectToShow = door, StateAfterDelay = true } }; });
        var sensor = Make<TriggerContactUniversal>();
        GameObject gate = Off("Gate");
        var waiting = Make<ShowWithDelay>(s => { s.Delay = 0.1f; s.TriggerToCheck = sensor; s.ObjectsToShow = new[] { new ShowWithDelay.ObjectElement { ObjectToShow = gate, StateAfterDelay = true } }; });
        // The lamp starts active. The reset component is expected to turn it off early, back on
        // later, and then switch itself off.
        lamp.SetActive(true);
        Activate(Holder);
        Frames(9);
        Assert.False(lamp.activeSelf);
        Assert.False(door.activeSelf);
        Frames(10);
        Assert.True(door.activeSelf);
        Assert.False(show.gameObject.activeSelf);
        Assert.True(hide.gameObject.activeSelf);
        Frames(10);
        Assert.False(hide.gameObject.activeSelf);
        // Unity's overloaded == makes destroy == null true once the object has been destroyed.
        Assert.True(destroy == null);
        Assert.True(lamp.activeSelf);
        Assert.False(reset.gameObject.activeSelf);
        Assert.False(gate.activeSelf);
        // The gate's delayed show waits for its trigger. The gate appears one frame after contact
        // is set, and the waiting component then turns itself off.
        sensor.InContact = 1;
        Frames(1);
        Assert.True(gate.activeSelf);
        Assert.False(waiting.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AnimatorGlueFiresTriggersFromEnablesAndAnimationEvents()
    {
        Play();
        Animator anim = Make<Animator>();
        GameObject shown = Off("Shown");
        // Making this component fires "Open", sets "Variant" to 3, shows the object and turns the
        // component's own object off.
        var play = Make<PlayAnimationTrigger>(p => { p.AnimatorToPlay = anim; p.TriggerName = "Open"; p.IntName = "Variant"; p.IntValue = 3; p.ObjectToShow = shown; });
        Assert.False(play.gameObject.activeSelf);
        Assert.True(shown.activeSelf);
        Assert.Equal(3, anim.GetInteger("Variant"));

        var events = Make<AnimationPlayAnimTrigger>(a => a.AnimatorWithTrigger = anim);
        // The message with an argument and the direct call are both expected to fire a trigger.
        // FiredTriggers records every trigger in call order.
        events.SendMessage("SetTriggerForAnotherAnimator", "Boom");
        events.SetTriggerForAnotherAnimator();

        // Flip on the enemy animation mirrors the animator's transform to an x scale of −1.
        var enemy = Make<EnemyShowAnimation>(e => { e.anim = anim; e.Flip = true; });
        Assert.False(enemy.gameObject.activeSelf);
        Assert.Equal(-1f, anim.transform.localScale.x);
        Assert.Equal(new[] { "Open", "Boom", "Show", "Show" }, anim.FiredTriggers);

        GameObject a = Off("A"), b = Off("B");
        var enable = Make<AnimatorObjectEnable>(e => e.ObjectsToShow = new[] { a, b });
        // A second ShowObject right after the first is ignored. After 11 frames index 1 does show,
        // and index 2, past the array's end, must not raise an exception.
        enable.SendMessage("ShowObject", 0);
        enable.SendMessage("ShowObject", 1);
        Assert.True(a.activeSelf);
        Assert.False(b.activeSelf);
        Frames(11);
        enable.SendMessage("ShowObject", 1);
        enable.SendMessage("ShowObject", 2);
        Assert.True(b.activeSelf);

        // The seed is reset so that the component's first random draw equals the value drawn here.
        // Layer 1 of the two-layer animator must start at that normalized time.
        Random.InitState(7);
        float start = Random.Range(0f, 1f);
        Random.InitState(7);
        GameObject many = Off("Layers", typeof(Animator), typeof(RandomAnimStart));
        many.GetComponent<Animator>().layerCount = 2;
        Activate(many);
        Assert.Equal(start, many.GetComponent<Animator>().GetCurrentAnimatorStateInfo(1).normalizedTime);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AnimatorVariablesRunOnTimeAndLaunchOnContact()
    {
        Play();
        Holder = Off("Holder");
        Animator anim = Make<Animator>();
        var loop = Make<AnimatorVariableLoop>(l => { l.AnimatorToSet = anim; l.LoopTime = 0.5f; l.RelativeTimeShift = 0.5f; });
        GameObject shot = Off("Shot");
        var sensor = Make<TriggerContactUniversal>();
        var charge = Make<AnimatorTimeToVariable>(c => { c.AnimatorToSet = anim; c.AnimFloatName = "Charge"; c.TimeToLaunch = 0.5f; c.LaunchedObject = shot; c.TriggerToCheckBeforeLaunch = sensor; });
        Activate(Holder);
        Frames(9);
        Assert.Equal(0.9f, anim.GetFloat("Phase"), 0.001f);
        Assert.Equal(0.36f, anim.GetFloat("Charge"), 0.001f);
        Frames(5);
        Assert.Equal(0.1f, anim.GetFloat("Phase"), 0.001f);
        Frames(20);
        Assert.False(shot.activeSelf);
        Assert.True(anim.GetFloat("Charge") > 1f);
        sensor.InContact = 1;
        Frames(2);
        Assert.True(shot.activeSelf);
        Assert.False(charge.enabled);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LoadTimeObjectsPickHideOrDestroyThemselvesAndKeepTheirWorldPose()
    {
        Play();
        // With seed 3 the test draws the index and then the flip, in the order the component is
        // expected to use, and then resets the seed. Only the picked variant may stay active, even
        // though V0 started active.
        Random.InitState(3);
        int pick = Random.Range(0, 3);
        bool flip = Random.Range(0, 2) == 0;
        Random.InitState(3);
        GameObject[] variants = { Off("V0"), Off("V1"), Off("V2") };
        variants[0].SetActive(true);
        Make<ShowRandomObject>(s => { s.ObjectsArray = variants; s.RandomFlipX = true; });
        Assert.Equal(new[] { 0, 1, 2 }.Select(i => i == pick), variants.Select(v => v.activeSelf));
        Assert.Equal(flip ? -1f : 1f, variants[pick].transform.localScale.x);

        // DestroyOnLoad with defaults destroys the object at once. HideOnly with OnAwake false
        // only hides it, and DestroyTime 0.5 leaves the object alive until the 26 frames have run.
        var onAwake = Make<DestroyOnLoad>();
        var hidden = Make<DestroyOnLoad>(d => { d.HideOnly = true; d.OnAwake = false; });
        var later = Make<DestroyOnLoad>(d => { d.OnAwake = false; d.DestroyTime = 0.5f; });
        Assert.True(onAwake == null);
        Assert.False(hidden.gameObject.activeSelf);
        Assert.True(later != null);
        Frames(26);
        Assert.True(later == null);

        GameObject parent = Off("Parent");
        parent.transform.localScale = new Vector3(2f, 4f, 1f);
        parent.transform.localEulerAngles = new Vector3(0f, 0f, 45f);
        GameObject upright = Off("Upright", parent, typeof(ResetHiearchyRotation)), flat = Off("Flat", parent, typeof(ResetHiearchyScale));
        upright.GetComponent<ResetHiearchyRotation>().ResetScale = true;
        flat.GetComponent<ResetHiearchyScale>().ParentScale = parent;
        Activate(parent);
        // The parent is rotated after activation, so the check shows the child's world rotation is
        // held at 0 on each frame, not set once. The flat child cancels the parent's (2, 4) scale
        // with (0.5, 0.25).
        parent.transform.localEulerAngles = new Vector3(0f, 0f, 80f);
        Frames(1);
        Assert.Equal(0f, upright.transform.eulerAngles.z, 0.01f);
        Assert.Equal(1f, upright.transform.lossyScale.y, 0.01f);
        Assert.Equal(new Vector3(0.5f, 0.25f, 1f), flat.transform.localScale);
        Assert.Empty(Host.Exceptions);
    }
}
