/*
 * Drives the player through levels loaded like a scene, checking movement, form changes and the
 * props that act on the player. PlayLevelTest loads a level, waits until the intro has passed and
 * the player has control, then puts a ground collider under the player and lands on it. Later
 * helpers build components inside the level definition and send contact messages from that ground
 * or from the player's collider. PlayerTests uses these helpers to drive keys and frames, then
 * reads velocity, animation state, saved flags and forces. Ability flags given to Earned are set
 * while the level is built, before the player starts.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>Plays a level with its objects made in it as a scene holds them.</summary>
public abstract class PlayLevelTest : GameTest
{
    /// <summary>
    /// Play sets main, and WaitForControl reads it, so main must be set before WaitForControl runs
    /// on its own.
    /// </summary>
    protected Main main;
    protected Collider2D Ground;
    protected static Collider2D Body => P.GetComponent<Collider2D>();

    /// <summary>Plays the level (build edits the slot and assets first) and runs until the player has control on the ground.</summary>
    protected Player Play(string level, int difficulty = 0, Action<GameObject> build = null)
    {
        main = Load(level, build, difficulty);
        WaitForControl(main.GetLevelID(level));
        return P;
    }

    /// <summary>Runs until the level is loaded and its intro is over, then lands the player on a ground under it.</summary>
    protected void WaitForControl(int level)
    {
        // Waits at most 600 frames for the given level to be the active one and for the cutscene
        // to end; if the cutscene is still on, the next assert fails.
        for (int i = 0; i < 600 && (main.ActualLevelId != level || P.Cutscene); i++) Frames(1);
        Assert.False(P.Cutscene);
        // The ground is placed 8 units below the player; Land, TakeOff and the platform test all
        // refer to this same collider.
        Ground = Solid("Ground", 0, P.transform.position + Vector3.down * 8);
        Land();
    }

    protected static T Make<T>(string name, Action<T> setup) where T : Component
    {
        var go = new GameObject(name);
        // The object stays inactive while its component is set up and filled; Unity delays Awake
        // on an inactive object until activation, so the component first runs with its fields
        // already set.
        go.SetActive(false);
        // The object goes under the level definition with local position kept, so a later position
        // set by a test is relative to that parent until moved.
        go.transform.SetParent(P.LevelDefinitionScript.transform, false);
        T c = go.AddComponent<T>();
        setup(c);
        GameBuilder.Fill(go);
        go.SetActive(true);
        return c;
    }

    /// <summary>A TriggerEnter sending 1 on the player's entry to the output.</summary>
    protected static TriggerEnter Sensor(TriggerOutput output) =>
        Make<TriggerEnter>("Sensor", t => { t.OnlyOnce = false; t.OnEnterTriggerValue = 1; t.Trigger = output; });

    protected static Collider2D Solid(string name, int layer, Vector3 position, string tag = "Untagged")
    {
        // Name, layer and tag are set when the object is made; tests choose the contact kind by
        // tag (Ladder, Climbing, Water) and the platform test uses layer 17.
        var go = new GameObject(name, typeof(BoxCollider2D)) { layer = layer, tag = tag };
        go.transform.SetParent(P.LevelDefinitionScript.transform);
        go.transform.position = position;
        return go.GetComponent<Collider2D>();
    }

    protected void Land()
    {
        // The player gets a falling velocity of 40, is told about the ground contact, and then
        // three frames pass so the landing is handled.
        P.PlayerRB.velocity = Vector2.down * 40;
        P.GroundContact.SendMessage("OnTriggerEnter2D", Ground);
        Frames(3);
    }

    /// <summary>A deadly contact in the level.</summary>
    protected static EnemyContact Spikes(PlayerStates.Kill kind = PlayerStates.Kill.Contact) =>
        Make<EnemyContact>("Spikes", e => e.EnemyKillType = kind);

    /// <summary>
    /// Uses a stay message with the player's own collider, as a contact held over frames would
    /// send.
    /// </summary>
    protected void Hit(EnemyContact spikes) => spikes.SendMessage("OnTriggerStay2D", Body);

    /// <summary>
    /// Reports that the player left the ground, so the next jump counts as airborne; tests call it
    /// after a jump so that another press is tested as an air jump.
    /// </summary>
    protected void TakeOff() => P.GroundContact.SendMessage("OnTriggerExit2D", Ground);

    /// <summary>Abilities the slot has earned, as UpgradingDevice stores them.</summary>
    protected static Action<GameObject> Earned(params string[] abilities) => _ => { foreach (string a in abilities) SaveManager.Instance.SetCustomFlag(a, true); };
}

public class PlayerTests : PlayLevelTest
{
    Vector2 V => P.PlayerRB.velocity;

    [Fact]
    public void RunsJumpsDoubleJumpsAndDashes()
    {
        Player p = Play("LevelW1S2", 0, Earned("AbilityDoubleJump", "AbilityDash"));
        Hold(KeyCode.RightArrow, 10);
        Assert.Equal(Player.AnimStates.Run, p.AnimState);
        // A localScale.x of 1 means facing right and -1 means facing left.
        Assert.Equal(1f, p.transform.localScale.x);
        Assert.InRange(V.x, 60f, 110f);
        Hold(KeyCode.LeftArrow, 10);
        Assert.Equal(-1f, p.transform.localScale.x);
        Assert.InRange(V.x, -110f, -60f);
        Frames(2);

        // Space is pressed and kept down; the release further on is what cuts the jump short.
        Input.Press(KeyCode.Space);
        Frames(3);
        Assert.Equal(Player.AnimStates.Jump, p.AnimState);
        Assert.Equal(230f, V.y);
        TakeOff();
        Frames(10);
        // The upward speed stays at 230 for ten frames while Space is still held.
        Assert.Equal(230f, V.y);
        Input.Release(KeyCode.Space);
        Frames(3);
        // Letting go lowers the rising speed to between 1 and 200 while the player is still going
        // up.
        Assert.InRange(V.y, 1f, 200f);
        Hold(KeyCode.Space, 3);
        Assert.Equal(Player.AnimStates.DoubleJump, p.AnimState);
        // The player is airborne, so with the ability earned a second press is a double jump at
        // the same 230 speed.
        Assert.Equal(230f, V.y, 0.1f);

        Hold(KeyCode.LeftShift, 3);
        Assert.Equal(Player.AnimStates.Dash, p.AnimState);
        // The player faces left, so the dash runs at between -300 and -400, with no vertical
        // speed.
        Assert.InRange(V.x, -400f, -300f);
        Assert.Equal(0f, V.y);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void WithoutTheAbilitiesASecondJumpAndDashDoNothing()
    {
        Player p = Play("LevelW1S2");
        Hold(KeyCode.Space, 3);
        TakeOff();
        Frames(30);
        // The rising speed after 30 frames; without the abilities, a second press and a dash press
        // must not raise it.
        float fading = V.y;
        Hold(KeyCode.Space, 3);
        Hold(KeyCode.LeftShift, 3);
        Assert.Equal(Player.AnimStates.Jump, p.AnimState);
        Assert.InRange(V.y, 0f, fading);
        Assert.False(p.PerformedDoubleJump);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LadderWallAndWaterSwitchToClimbingSlidingAndSwimming()
    {
        Player p = Play("LevelW1S2");
        TakeOff();
        var ladder = Solid("Ladder", 0, p.transform.position + Vector3.right * 2, "Ladder");
        p.LadderContact.SendMessage("OnTriggerEnter2D", ladder);
        Frames(30);
        Assert.Equal(Player.AnimStates.Ladder, p.AnimState);
        // On the ladder gravity is off, and with the ladder 2 units to the right the player moves
        // at (40, 0).
        Assert.Equal(0f, p.PlayerRB.gravityScale);
        Assert.Equal(new Vector2(40f, 0f), V);
        Hold(KeyCode.UpArrow, 3);
        Assert.Equal(90f, V.y);
        p.LadderContact.SendMessage("OnTriggerExit2D", ladder);

        // A Climbing-tagged wall 4 units to the left gives a climb of (-80, -30) and makes the
        // player face left.
        p.LadderContact.SendMessage("OnTriggerEnter2D", Solid("Wall", 0, p.transform.position + Vector3.left * 4, "Climbing"));
        Frames(3);
        Assert.Equal(Player.AnimStates.Climbing, p.AnimState);
        Assert.Equal(new Vector2(-80f, -30f), V);
        Assert.Equal(-1f, p.transform.localScale.x);

        p.WatterContact.SendMessage("OnTriggerEnter2D", Solid("Water", 0, p.transform.position, "Water"));
        Frames(3);
        Assert.Equal(Player.AnimStates.SwimmingIdle, p.AnimState);
        // In water gravity falls to 0.6 and a jump press gives 115 upward.
        Assert.Equal(0.6f, p.PlayerRB.gravityScale);
        Hold(KeyCode.Space, 3);
        Assert.Equal(115f, V.y, 0.1f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void RidingAPlatformFollowsItAndAJumpTakesHalfItsRise()
    {
        Player p = Play("LevelW1S2");
        // LinkToParent makes the grounded player a child of the platform it stands on; layer 17 on
        // the platform is part of that setup.
        p.GroundContact.LinkToParent = true;
        Collider2D platform = Solid("Platform", 17, Ground.transform.position);
        var body = platform.gameObject.AddComponent<Rigidbody2D>();
        body.bodyType = RigidbodyType2D.Kinematic;
        body.velocity = new Vector2(50f, 80f);
        p.GroundContact.SendMessage("OnCollisionStay2D", new Collision2D(platform));
        Frames(3);
        Assert.Same(platform.transform, p.transform.parent);
        Assert.Equal(new Vector2(50f, 70f), V);
        // As a child of the platform, the player moves with it when the platform moves.
        platform.transform.position += Vector3.right * 10;
        Assert.Equal(10f, p.transform.position.x, 0.01f);

        Hold(KeyCode.Space, 2);
        Assert.Equal(Player.AnimStates.Jump, p.AnimState);
        // The jump adds half of the platform's rise of 80 to the jump speed: 40 plus 230 is 270.
        Assert.Equal(40f + 230f, V.y, 0.1f);
        p.GroundContact.SendMessage("OnCollisionExit2D", new Collision2D(platform));
        p.WatterContact.SendMessage("OnTriggerEnter2D", Solid("Water", 0, p.transform.position, "Water"));
        Hold(KeyCode.Space, 3);
        // After leaving the platform a water jump gives the plain 115, with no share of the
        // platform's rise.
        Assert.Equal(115f, V.y, 0.1f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void InACutsceneKeysAreIgnoredAndGoToPositionWalksThePlayerThere()
    {
        Player p = Play("LevelW1S2");
        p.Cutscene = true;
        // In a cutscene held keys leave the velocity at zero.
        Hold(KeyCode.LeftArrow, 5);
        Assert.Equal(Vector2.zero, V);
        p.SetGoToPosition(new Vector2(30f, 0f));
        Frames(5);
        Assert.Equal(Player.AnimStates.Run, p.AnimState);
        Assert.True(V.x > 0f);
        // Within two frames a player near the target snaps to its x of 30, keeps its y of 8,
        // clears the target and zeroes the joypad input.
        p.transform.position = new Vector3(31f, 8f, 0f);
        Frames(2);
        Assert.Equal(new Vector3(30f, 8f, 0f), p.transform.position);
        Assert.False(p.GoToPositionIsSet());
        Assert.Equal(0f, p.joypad.x);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AnUpgradingDeviceGrantsItsAbilityForTheSlotAndLaterLevels()
    {
        Player p = Play("LevelW1S2");
        var device = Make<UpgradingDevice>("Device", d => { d.UpgradeType = UpgradingDevice.UpgradeTypes.Dash; d.TriggerToCheck = d.gameObject.AddComponent<TriggerOutput>(); });
        // The player walks right toward the device at x 20 inside a cutscene.
        device.transform.position = new Vector3(20f, 0f, 0f);
        Sensor(device.TriggerToCheck).SendMessage("OnTriggerEnter2D", Body);
        Frames(5);
        Assert.True(p.Cutscene);
        Assert.True(V.x > 0f);
        p.transform.position = new Vector3(21f, 8f, 0f);
        Seconds(0.5f);
        // Half a second after reaching the device the player sprite is fully transparent and the
        // device has fired Upgrade.
        Assert.Equal(0f, p.PlayerSprite.color.a);
        Assert.Contains("Upgrade", device.DeviceAnimator.FiredTriggers);
        // The animation event that ends the upgrade gives control back and grants the ability.
        device.SendMessage("AnimationTriggerExit");
        Frames(2);
        Assert.False(p.Cutscene);
        Assert.True(p.AbilityDash);
        Assert.True(SaveManager.Instance.GetCustomFlagBool("AbilityDash"));

        // The next level is loaded without Earned, so dash comes only from the saved flag; double
        // jump was never granted.
        p = Play("LevelW1S9");
        Assert.True(p.AbilityDash);
        Assert.False(p.AbilityDoubleJump);
        Hold(KeyCode.LeftShift, 3);
        Assert.Equal(Player.AnimStates.Dash, p.AnimState);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(ForceField.Impact.InitialImpuls, 0f, 250f)]
    [InlineData(ForceField.Impact.Zeroing, 0f, 0f)]
    [InlineData(ForceField.Impact.Floating, -30f, -40f)]
    [InlineData(ForceField.Impact.None, -30f, -40f)]
    public void AForceFieldPushesByItsImpactRuleAndPriority(ForceField.Impact impact, float vx, float vy)
    {
        Player p = Play("LevelW1S2");
        TakeOff();
        ForceField Field(int priority, float strength) => Make<ForceField>("Field", f =>
            { f.TrampolineStrength = new Vector2(0f, strength); f.VanishStrength = 2f; f.ImpactBehavior = impact; f.Priority = priority; });
        // A field touched by the ground contact's collider adds no force; only the body collider
        // counts.
        Field(0, 50f).SendMessage("OnTriggerEnter2D", p.GroundContact.GetComponent<Collider2D>());
        Assert.Equal(Vector2.zero, p.AdditionalForce);
        p.PlayerRB.velocity = new Vector2(-30f, -40f);
        // The priority 1 field sets the velocity according to its impact rule: (0, 250) for
        // InitialImpuls, zero for Zeroing, while Floating and None keep (-30, -40); it then adds a
        // force of (0, 50).
        Field(1, 50f).SendMessage("OnTriggerEnter2D", Body);
        Assert.Equal(new Vector2(vx, vy), V);
        Assert.Equal(new Vector2(0f, 50f), p.AdditionalForce);
        // A priority 0 field does not replace the active priority 1 force.
        Field(0, 80f).SendMessage("OnTriggerEnter2D", Body);
        Assert.Equal(new Vector2(0f, 50f), p.AdditionalForce);
        Seconds(0.6f);
        // After 0.6 seconds a priority 0 field is accepted again and its force of (0, 20) takes
        // over.
        Field(0, 20f).SendMessage("OnTriggerEnter2D", Body);
        Assert.Equal(new Vector2(0f, 20f), p.AdditionalForce);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void JumpingIsFreeAgainOnceAFastVanishingForceHasVanished()
    {
        Player p = Play("LevelW1S2");
        // VanishStrength 3 makes the force fade; one second later the player lands and can jump
        // normally.
        Make<ForceField>("Field", f => { f.TrampolineStrength = new Vector2(0f, 50f); f.VanishStrength = 3f; f.ImpactBehavior = ForceField.Impact.Zeroing; })
            .SendMessage("OnTriggerEnter2D", Body);
        Seconds(1f);
        Land();
        Hold(KeyCode.Space, 3);
        Assert.Equal(Player.AnimStates.Jump, p.AnimState);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AnExtraJumpPointGivesAnotherDoubleJumpForItsTimeAndRearms()
    {
        Player p = Play("LevelW1S2", 0, Earned("AbilityDoubleJump", "AbilityExtraJump"));
        var point = Make<ExtraJumpPoint>("Point", e => e.JumpingTrigger = e.gameObject.AddComponent<TriggerOutput>());
        TriggerEnter sensor = Sensor(point.JumpingTrigger);
        // Two seconds give the jump point time to fire Enable.
        Seconds(2f);
        Assert.Contains("Enable", point.SpriteAnimation.FiredTriggers);
        Hold(KeyCode.Space, 3);
        TakeOff();
        Frames(2);
        Hold(KeyCode.Space, 3);
        Assert.True(p.PerformedDoubleJump);

        // One visit: enter the point's sensor, wait, leave, wait.
        void Enter() { sensor.SendMessage("OnTriggerEnter2D", Body); Frames(2); sensor.SendMessage("OnTriggerExit2D", Body); Frames(2); }
        Enter();
        // Entering the point gives two seconds of extra jump and allows another double jump.
        Assert.Equal(2f, p.ExtraJumpActualTime, 0.1f);
        Assert.False(p.PerformedDoubleJump);
        p.PlayerRB.velocity = Vector2.down * 50f;
        Hold(KeyCode.Space, 3);
        Assert.Equal(230f, V.y, 0.1f);
        Enter();
        // A second visit while the time is still running does not reset it, so it stays below 1.9.
        Assert.True(p.ExtraJumpActualTime < 1.9f);

        Seconds(2.3f);
        // After 2.3 seconds the time is spent and the double jump counts as used, so a jump press
        // leaves the body falling.
        Assert.Equal(0f, p.ExtraJumpActualTime);
        Assert.True(p.PerformedDoubleJump);
        p.PlayerRB.velocity = Vector2.down * 50f;
        Hold(KeyCode.Space, 3);
        Assert.True(V.y < 0f);
        Enter();
        // Entering again makes the point give another double jump.
        Assert.False(p.PerformedDoubleJump);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AVelocityMagnetTurnsABodyTowardTheNearestMagnetInRange()
    {
        Play("LevelW1S2");
        // The far magnet is 400 units below; the near one at (100, 100) is the one the body should
        // turn toward.
        new GameObject("Far") { tag = "Magnet" }.transform.position = new Vector3(0f, -400f, 0f);
        new GameObject("Magnet") { tag = "Magnet" }.transform.position = new Vector3(100f, 100f, 0f);
        var body = Make<VelocityMagnet>("Bomb", m => { m.MagnetIntensity = 20f; m.gameObject.AddComponent<Rigidbody2D>().velocity = new Vector2(300f, 0f); }).GetComponent<Rigidbody2D>();
        Frames(1);
        // A speed of 300 becomes 200 after one frame and stays at 200 while the direction turns
        // upward toward the near magnet.
        Assert.Equal(200f, body.velocity.magnitude, 0.1f);
        Frames(10);
        Assert.Equal(200f, body.velocity.magnitude, 0.1f);
        Assert.True(body.velocity.y > 20f);
        // Half a unit from the magnet the speed drops below 50.
        body.transform.position = new Vector3(99.5f, 99.5f, 0f);
        Frames(1);
        Assert.True(body.velocity.magnitude < 50f);
        Assert.Empty(Host.Exceptions);
    }
}
