/*
 * Drives enemy components inside a loaded level. EnemyStage loads the first stage and builds
 * objects while GameObject.AssetMode is on, as prefabs would be. It instantiates copies under the
 * level definition's transform and offers helpers that turn game seconds into frames or wait for
 * one physics step. EnemyTests builds spawners, walkers, floor checks, jumpers and facing scripts
 * this way, then feeds contacts by hand as OnTriggerEnter2D and OnTriggerExit2D messages through
 * Send. It asserts velocities, layers, scale signs and active flags.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Plays the first stage and places objects in it as the level prefab holds them.</summary>
public abstract class EnemyStage : GameTest
{
    /// <summary>
    /// Parent of every placed object. LoadLevel sets it, so Place must not be called before
    /// LoadLevel.
    /// </summary>
    protected Transform Level;

    /// <summary>
    /// Loads the stage by name, takes the level definition's transform as the parent for placed
    /// objects, and resumes the game.
    /// </summary>
    protected void LoadLevel()
    {
        Load("LevelTutorialJumping");
        Level = P.LevelDefinitionScript.transform;
        Resume();
    }

    /// <summary>
    /// Runs build with GameObject.AssetMode on and restores the previous mode in finally. A builder
    /// that throws, or a nested Asset call, therefore leaves the flag as it was.
    /// </summary>
    protected static T Asset<T>(Func<T> build)
    {
        bool was = GameObject.AssetMode;
        GameObject.AssetMode = true;
        try { return build(); }
        finally { GameObject.AssetMode = was; }
    }

    /// <summary>Builds the object as the level prefab holds it and brings a copy into the loaded level.</summary>
    protected T Place<T>(Func<T> build) where T : Component => UnityEngine.Object.Instantiate(Asset(build), Level);

    /// <summary>
    /// Creates an active object on the given layer, optionally under parent, and adds a T to it.
    /// </summary>
    protected static T New<T>(string name, Component parent = null, int layer = 0) where T : Component => Obj(name, parent, true, layer).AddComponent<T>();

    /// <summary>
    /// SetParent with worldPositionStays false keeps the new object's local position at zero under
    /// its parent. The active state is applied last.
    /// </summary>
    protected static GameObject Obj(string name, Component parent = null, bool active = true, int layer = 0)
    {
        var go = new GameObject(name) { layer = layer };
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// A box collider on the given layer, used as the other side of simulated trigger contacts.
    /// </summary>
    protected static Collider2D Solid(int layer, string tag = "Untagged")
    {
        Collider2D c = New<BoxCollider2D>("Solid", null, layer);
        c.tag = tag;
        return c;
    }

    protected static void Send(Component to, string message, object arg = null) => to.gameObject.SendMessage(message, arg);

    /// <summary>Runs the frames of the given game time (the game runs at timeScale 1.2).</summary>
    protected static void Play(float seconds) => Frames(Mathf.RoundToInt(seconds / (Host.FrameTime * Time.timeScale)));

    /// <summary>Runs frames until one physics step has passed.</summary>
    protected static void Step() { for (float t = Time.fixedTime; Time.fixedTime == t;) Host.Frame(); }

    /// <summary>
    /// Reads the player's Cutscene flag.
    /// </summary>
    protected static bool Killed => Player.Get().Cutscene;

    /// <summary>Puts the player in the form and returns the collider of its body.</summary>
    protected Collider2D BecomeForm(PlayerStates.Type form)
    {
        // The robot form uses the player's own box collider and needs no set-up.
        if (form == PlayerStates.Type.Robot) return Player.Get().GetComponent<BoxCollider2D>();
        if (form == PlayerStates.Type.Energy)
        {
            // The energy form is shown at the player's position, and its own collider is returned.
            PlayerStates.Instance.ShowForm(form, Player.Get().transform.position);
            return PlayerStates.Instance.GetEnergyObject().GetComponent<Collider2D>();
        }
        // Any other form gets a rocket. The explosion and hit objects are built as assets, then
        // the rocket is placed in the level with its ship body on layer 9.
        ProjectileImpactAnim blast = Asset(() => New<ProjectileImpactAnim>("Blast"));
        GameObject hit = Asset(() => Obj("Hit"));
        PlayerRocket rocket = Place(() =>
        {
            var r = New<PlayerRocket>("Rocket");
            r.PlayerRB = New<Rigidbody2D>("Ship", r, 9);
            r.PlayerRB.gameObject.AddComponent<BoxCollider2D>();
            r.PlayerSprite = New<SpriteRenderer>("Sprite", r);
            r.LerpMovementScript = New<MoveToPositionInTimeLerp>("Lerp", r);
            r.LerpMovementScript.gameObject.SetActive(false);
            r.TriggerBack = New<TriggerContactUniversal>("Back", r);
            r.TriggerFront = New<TriggerContactUniversal>("Front", r);
            r.AllScrews = new CollectibleScrew[0];
            r.HitObject = hit;
            r.ExplosionPrefab = blast;
            return r;
        });
        // ActualForm is set only after the rocket exists; the returned collider is the ship's box.
        PlayerStates.Instance.ActualForm = form;
        return rocket.PlayerRB.GetComponent<BoxCollider2D>();
    }
}

public class EnemyTests : EnemyStage
{
    [Fact]
    public void SpawnerThrowsItsEnemiesAndSendsThemAwayOnTime()
    {
        LoadLevel();
        // The 99 s delay keeps the enemy's own ShowWithDelay from showing the brain within the
        // test.
        EnemyEnvInteraction prefab = Asset(() =>
        {
            var e = New<EnemyEnvInteraction>("Enemy", null, 10);
            e.gameObject.AddComponent<Rigidbody2D>();
            e.EnvelopeTrigger = New<TriggerContactUniversal>("Envelope", e);
            e.EnvelopeTrigger.LayerToCheck = 10;
            e.TriggerToCheckWhenJumpingAway = New<TriggerContactUniversal>("Feet", e);
            e.EnemyLogic = New<ShowWithDelay>("Logic", e);
            e.EnemyLogic.Delay = 99f;
            e.EnemyLogic.ObjectsToShow = new[] { new ShowWithDelay.ObjectElement { ObjectToShow = Obj("Brain", e, false), StateAfterDelay = true } };
            e.HideLogic = Obj("Hide", e, false);
            e.JumpAwayAnimator = New<Animator>("Body", e);
            e.JumpScript = e.JumpAwayAnimator.gameObject.AddComponent<EnemyJumpAway>();
            e.JumpScript.Enemy = e;
            e.JumpScript.CanJumpAgainDelay = 2f;
            e.JumpAwayDestroyTime = 1f;
            return e;
        });
        EnemySpawner spawner = Place(() =>
        {
            var s = New<EnemySpawner>("Spawner");
            s.EnemyPrefab = prefab;
            s.NumberOfEnemies = 2;
            s.ExitSceneTime = 1.5f;
            s.JumpForce = 50f;
            s.DashForce = 20f;
            s.TimeToActivateLogic = 0.5f;
            s.Mirrored = true;
            return s;
        });
        // After one physics step the first enemy sits at the spawner's origin with velocity
        // (DashForce, JumpForce) = (20, 50).
        Step();
        EnemyEnvInteraction first = spawner.GetComponentInChildren<EnemyEnvInteraction>();
        Assert.Equal(Vector3.zero, first.transform.localPosition);
        Assert.Equal(new Vector2(20f, 50f), first.GetComponent<Rigidbody2D>().velocity);
        Collider2D other = Solid(10), platform = Solid(0);
        // Touching another layer-10 body through the envelope moves the enemy to layer 1. Once it
        // leaves and the feet touch a platform, it returns to layer 10 and becomes the platform's
        // child.
        Send(first.EnvelopeTrigger, "OnTriggerEnter2D", other);
        Step();
        Assert.Equal(1, first.gameObject.layer);
        Send(first.EnvelopeTrigger, "OnTriggerExit2D", other);
        Send(first.TriggerToCheckWhenJumpingAway, "OnTriggerEnter2D", platform);
        Step();
        Assert.Equal(10, first.gameObject.layer);
        Assert.Same(platform.transform, first.transform.parent);
        GameObject brain = first.EnemyLogic.ObjectsToShow[0].ObjectToShow;
        Assert.False(brain.activeSelf);
        // The brain is shown TimeToActivateLogic (0.5 s) after spawning.
        Play(0.5f);
        Assert.True(brain.activeSelf);
        Play(0.5f);
        // The first enemy was reparented to the platform, so the enemy still under the spawner is
        // the second one, and its jump is started by message.
        EnemyEnvInteraction second = spawner.GetComponentInChildren<EnemyEnvInteraction>();
        Send(second.JumpScript, "InitJump");
        // At 1.5 s, the ExitSceneTime, the first enemy fires "Jump" and shows its hide logic. The
        // Jump message then sets its leap velocity and moves it to layer 1.
        Play(0.5f);
        Assert.Equal(new[] { "Jump" }, first.JumpAwayAnimator.FiredTriggers);
        Assert.True(first.HideLogic.activeSelf);
        Send(first.JumpScript, "Jump");
        Assert.Equal(new Vector2(120f, 150f), first.GetComponent<Rigidbody2D>().velocity);
        Assert.Equal(1, first.gameObject.layer);
        // It is destroyed within JumpAwayDestroyTime (1 s) after the leap. The second enemy,
        // despite its earlier InitJump, fires "Jump" only in the following half second, leaving a
        // single enemy.
        Play(1.1f);
        Assert.True(first == null);
        Assert.Empty(second.JumpAwayAnimator.FiredTriggers);
        Play(0.5f);
        Assert.Equal(new[] { "Jump" }, second.JumpAwayAnimator.FiredTriggers);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<EnemyEnvInteraction>());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void WalkerKeepsItsSpeedAndTurnsAtWallsAndLedges()
    {
        LoadLevel();
        // Two flip children are built: the first turns while in contact (a wall), the second while
        // out of contact (a ledge). front[0] and front[1] follow that order.
        EnemyWalk walker = Place(() =>
        {
            var w = New<EnemyWalk>("Walker");
            w.RB = w.gameObject.AddComponent<Rigidbody2D>();
            w.Speed = 30f;
            foreach (bool wall in new[] { true, false })
            {
                var flip = New<EnemyWallFlip>("Flip", w);
                flip.RB = w.RB;
                flip.PerformWhileContact = wall;
                flip.Trigger = flip.gameObject.AddComponent<TriggerContactUniversal>();
            }
            return w;
        });
        TriggerContactUniversal[] front = walker.GetComponentsInChildren<EnemyWallFlip>().Select(f => f.Trigger).ToArray();
        Collider2D ground = Solid(0);
        void Touch(int i, bool enter) { Send(front[i], enter ? "OnTriggerEnter2D" : "OnTriggerExit2D", ground); Step(); }
        // Standing on ground with scale 1, the walker moves at −Speed.
        Touch(1, true);
        Assert.Equal(-30f, walker.RB.velocity.x);
        // Touching and then leaving a wall flips the walker to scale −1 and reverses its velocity.
        // Losing and regaining ground under the ledge trigger flips it back.
        Touch(0, true);
        Touch(0, false);
        Assert.Equal(-1f, walker.transform.localScale.x);
        Assert.Equal(30f, walker.RB.velocity.x);
        Touch(1, false);
        Touch(1, true);
        Assert.Equal(1f, walker.transform.localScale.x);
        Assert.Equal(-30f, walker.RB.velocity.x);
        // Disabling the walker zeroes its horizontal velocity at once.
        walker.enabled = false;
        Assert.Equal(0f, walker.RB.velocity.x);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void FloorFallingAndImpactVisualsFollowContact()
    {
        LoadLevel();
        EnemyCheckFloor check = Place(() =>
        {
            var c = New<EnemyCheckFloor>("Enemy");
            c.Trigger = New<TriggerContactUniversal>("Feet", c);
            c.ObjectToShowWhenFloored = Obj("Standing", c, false);
            c.ObjectToShowWhenFalling = Obj("Falling", c, false);
            c.ObjectToShowOnImpact = Obj("Impact", c, false);
            c.VelocityCheckRB = c.gameObject.AddComponent<Rigidbody2D>();
            return c;
        });
        bool[] Shown() => new[] { check.ObjectToShowWhenFloored, check.ObjectToShowWhenFalling, check.ObjectToShowOnImpact }.Select(o => o.activeSelf).ToArray();
        Collider2D ground = Solid(0);
        // The floored visual shows only after six frames of contact.
        Send(check.Trigger, "OnTriggerEnter2D", ground);
        Frames(6);
        Assert.Equal(new[] { true, false, false }, Shown());
        // Leaving the ground while moving upward keeps the floored visual; only a downward
        // velocity switches to falling.
        Send(check.Trigger, "OnTriggerExit2D", ground);
        check.VelocityCheckRB.velocity = new Vector2(0f, 40f);
        Frames(1);
        Assert.Equal(new[] { true, false, false }, Shown());
        check.VelocityCheckRB.velocity = new Vector2(0f, -1f);
        Frames(1);
        Assert.Equal(new[] { false, true, false }, Shown());
        // Landing shows the impact. Five frames later the floored visual returns while the impact
        // stays active.
        Send(check.Trigger, "OnTriggerEnter2D", ground);
        Frames(1);
        Assert.Equal(new[] { false, false, true }, Shown());
        Frames(5);
        Assert.Equal(new[] { true, false, true }, Shown());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void JumpersJumpOnceWhenShownAndCrossTheLevelLevelled()
    {
        LoadLevel();
        // The enemy faces left with scale −1, and its jump child starts inactive with a dash force
        // of 30.
        Rigidbody2D rb = Place(() =>
        {
            var r = New<Rigidbody2D>("Enemy");
            r.transform.localScale = new Vector3(-1f, 1f, 1f);
            r.gameObject.AddComponent<EnemyJumpingThroughLevel>().RB = r;
            var j = New<EnemyJump>("Jump", r);
            j.RB = r;
            j.DashForce = 30f;
            j.gameObject.SetActive(false);
            return r;
        });
        GameObject jump = rb.GetComponentInChildren<EnemyJump>(true).gameObject;
        // With the jump off, crossing the level gives a velocity of (−10, 0).
        Step();
        Assert.Equal(new Vector2(-10f, 0f), rb.velocity);
        // Turning the jump on gives (20, 200) on the next frame. After a physics step the x speed
        // is back to 10 and the jump has switched itself off.
        jump.SetActive(true);
        Frames(1);
        Assert.Equal(new Vector2(20f, 200f), rb.velocity);
        Step();
        Assert.Equal(new Vector2(10f, 200f), rb.velocity);
        Assert.False(jump.activeSelf);
        // A small upward y of 0.05 survives one step, but within 0.2 s of game time y is levelled
        // to 0.
        rb.velocity = new Vector2(10f, 0.05f);
        Step();
        Assert.Equal(0.05f, rb.velocity.y);
        Play(0.2f);
        Assert.Equal(new Vector2(10f, 0f), rb.velocity);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FacingFollowsMovementOrThePlayer(bool flippedX)
    {
        LoadLevel();
        // right is the x scale sign expected for this flippedX setting; the watcher starts 20
        // units right of the player.
        float px = Player.Get().transform.position.x, right = flippedX ? 1f : -1f;
        Transform mover = Place(() => { var t = Obj("Enemy").transform; var f = New<FlippingDirection>("Sprite", t); f.Parent = t; f.FlippedX = flippedX; return t; });
        Transform watcher = Place(() =>
        {
            var t = Obj("Watcher").transform;
            t.position = new Vector3(px + 20f, 0f, 0f);
            var f = New<FlippingToPlayer>("Sprite", t);
            f.Parent = t;
            f.FlippedX = flippedX;
            return t;
        });
        float Facing(Transform t) => t.GetChild(0).localScale.x;
        // After the first physics step both the mover and the watcher are expected to show right.
        Step();
        Assert.Equal(right, Facing(mover));
        Assert.Equal(right, Facing(watcher));
        // Each move in x must turn the mover: moving +x shows right, and moving −x shows −right.
        foreach (float dx in new[] { -5f, 5f, -5f })
        {
            mover.position += new Vector3(dx, 0f, 0f);
            Frames(1);
            Assert.Equal(dx > 0f ? right : -right, Facing(mover));
        }
        // Moving the watcher to the other side of the player must flip it to −right.
        watcher.position = new Vector3(px - 20f, 0f, 0f);
        Step();
        Assert.Equal(-right, Facing(watcher));
        Assert.Empty(Host.Exceptions);
    }
}
