using UnityEngine;
using Xunit;

/// <summary>Plays a level loaded through the slots menu and Main's level flow, with ground, body and keys as the engine gives them.</summary>
public abstract class PlayLevelTest : GameTest
{
    protected Main main;
    protected static Player P => Player.Get();
    protected Collider2D Ground, Body;

    /// <summary>Boots, gives slot 0 a saved game at the level, picks the slot and runs until the player has control on the ground.</summary>
    protected Player Play(int level, int difficulty = 0)
    {
        main = Boot();
        SaveState.Slot[] slots = SaveManager.Instance.State.Slots;
        slots[0].IsSaved = true;
        slots[0].Difficulty = difficulty;
        slots[0].HighestLevel = main.LevelNames[level];
        Press(KeyCode.Return);
        Press(KeyCode.Return, 0);
        for (int i = 0; i < 600 && (main.ActualLevelId != level || P.Cutscene); i++) Frames(1);
        Body = P.gameObject.AddComponent<BoxCollider2D>();
        Ground = Solid("Ground", 0, P.transform.position + Vector3.down * 8);
        Land();
        return P;
    }

    protected static T Make<T>(string name, System.Action<T> setup) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(P.LevelDefinitionScript.transform, false);
        T c = go.AddComponent<T>();
        setup(c);
        GameBuilder.Fill(go);
        go.SetActive(true);
        return c;
    }

    protected static Collider2D Solid(string name, int layer, Vector3 position, string tag = "Untagged")
    {
        var go = new GameObject(name, typeof(BoxCollider2D)) { layer = layer, tag = tag };
        go.transform.SetParent(P.LevelDefinitionScript.transform);
        go.transform.position = position;
        return go.GetComponent<Collider2D>();
    }

    protected void Land()
    {
        P.PlayerRB.velocity = Vector2.down * 40;
        P.GroundContact.SendMessage("OnTriggerEnter2D", Ground);
        Frames(3);
    }

    protected static void Hold(KeyCode key, int frames)
    {
        Input.Press(key);
        Frames(frames);
        Input.Release(key);
    }
}

public class PlayerTests : PlayLevelTest
{
    [Fact]
    public void RunsJumpsDoubleJumpsAndDashes()
    {
        Player p = Play(2);
        p.AbilityDoubleJump = p.AbilityDash = true;
        Hold(KeyCode.RightArrow, 10);
        Assert.Equal(Player.AnimStates.Run, p.AnimState);
        Assert.Equal(1f, p.transform.localScale.x);
        Assert.InRange(p.PlayerRB.velocity.x, 60f, 110f);
        Hold(KeyCode.LeftArrow, 10);
        Assert.Equal(-1f, p.transform.localScale.x);
        Assert.InRange(p.PlayerRB.velocity.x, -110f, -60f);
        Frames(2);

        Input.Press(KeyCode.Space);
        Frames(3);
        Assert.Equal(Player.AnimStates.Jump, p.AnimState);
        Assert.Equal(230f, p.PlayerRB.velocity.y);
        p.GroundContact.SendMessage("OnTriggerExit2D", Ground);
        Frames(10);
        Assert.Equal(230f, p.PlayerRB.velocity.y);
        Input.Release(KeyCode.Space);
        Frames(3);
        Assert.InRange(p.PlayerRB.velocity.y, 1f, 200f);
        Hold(KeyCode.Space, 3);
        Assert.Equal(Player.AnimStates.DoubleJump, p.AnimState);
        Assert.Equal(230f, p.PlayerRB.velocity.y, 0.1f);
        Assert.True(p.PerformedDoubleJump);

        Hold(KeyCode.LeftShift, 3);
        Assert.Equal(Player.AnimStates.Dash, p.AnimState);
        Assert.InRange(p.PlayerRB.velocity.x, -400f, -300f);
        Assert.Equal(0f, p.PlayerRB.velocity.y);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void Explore2()
    {
        Player p = Play(2);
        void Log(string w) => System.Console.WriteLine($"XX {w}: anim {p.AnimState} v {p.PlayerRB.velocity} g {p.PlayerRB.gravityScale} pos {p.transform.position} jumping {p.IsJumping} dj {p.CanPressDoubleJump}/{p.PerformedDoubleJump} extra {p.ExtraJumpActualTime} add {p.AdditionalForce}");
        p.AbilityExtraJump = p.AbilityDoubleJump = true;
        var point = Make<ExtraJumpPoint>("Point", e => { e.SpriteAnimation = e.gameObject.AddComponent<Animator>(); });
        var enter = Make<TriggerEnter>("PointTrigger", t => { t.OnlyOnce = false; t.OnEnterTriggerValue = 1; t.Trigger = point.JumpingTrigger = t.gameObject.AddComponent<TriggerOutput>(); });
        Frames(2);
        Hold(KeyCode.Space, 3);
        p.GroundContact.SendMessage("OnTriggerExit2D", Ground);
        Frames(3);
        Hold(KeyCode.Space, 3); Log("dj");
        enter.SendMessage("OnTriggerEnter2D", Body); Frames(2); Log("point");
        Hold(KeyCode.Space, 3); Log("dj2");
        Frames(2); Hold(KeyCode.Space, 3); Log("dj3");
        enter.SendMessage("OnTriggerExit2D", Body);
        for (int k = 0; k < 16; k++) { Seconds(0.15f); Log("t" + k + " n " + p.NumberOfJumps); }
        System.Console.WriteLine("XX anim " + string.Join(",", point.SpriteAnimation.FiredTriggers));
        enter.SendMessage("OnTriggerEnter2D", Body); Frames(2); Log("point again");

        var dev = Make<UpgradingDevice>("Device", d => { d.UpgradeType = UpgradingDevice.UpgradeTypes.Dash; d.TriggerToCheck = d.gameObject.AddComponent<TriggerOutput>(); });
        dev.transform.position = p.transform.position + Vector3.right * 20;
        Land();
        dev.TriggerToCheck.SetTrigger(1);
        Frames(3); Log("device");
        p.transform.position += Vector3.right * 25; Frames(3); Log("device2");
        Seconds(0.5f); Log("dev3 " + p.PlayerSprite.color + " " + string.Join(",", dev.DeviceAnimator.FiredTriggers));
        dev.SendMessage("AnimationTriggerExit");
        Frames(2); Log("dev4 " + p.AbilityDash + " " + SaveManager.Instance.GetCustomFlagBool("AbilityDash") + " cut " + p.Cutscene);

        var mag = new GameObject("Magnet") { tag = "Magnet" };
        mag.transform.position = new Vector3(100, 100, 0);
        var ball = Make<VelocityMagnet>("Ball", v => v.gameObject.AddComponent<Rigidbody2D>().velocity = new Vector2(100, 0));
        Frames(1); System.Console.WriteLine("XX ball " + ball.GetComponent<Rigidbody2D>().velocity + " " + ball.GetComponent<Rigidbody2D>().velocity.magnitude);
        Frames(30); System.Console.WriteLine("XX ball " + ball.GetComponent<Rigidbody2D>().velocity + " " + ball.GetComponent<Rigidbody2D>().velocity.magnitude);
        System.Console.WriteLine("XX " + string.Join("\n", Host.Exceptions));
    }

    [Fact]
    public void Explore()
    {
        Player p = Play(2);
        void Log(string w) => System.Console.WriteLine($"XX {w}: anim {p.AnimState} v {p.PlayerRB.velocity} g {p.PlayerRB.gravityScale} pos {p.transform.position} parent {p.transform.parent?.name} jumping {p.IsJumping} scale {p.transform.localScale.x}");
        var ladder = Solid("Ladder", 0, p.transform.position + Vector3.right * 2, "Ladder");
        p.GroundContact.SendMessage("OnTriggerExit2D", Ground);
        p.LadderContact.SendMessage("OnTriggerEnter2D", ladder);
        Frames(3); Log("ladder");
        Hold(KeyCode.UpArrow, 5); Log("ladder up");
        p.LadderContact.SendMessage("OnTriggerExit2D", ladder);
        var wall = Solid("Wall", 0, p.transform.position + Vector3.right * 4, "Climbing");
        p.LadderContact.SendMessage("OnTriggerEnter2D", wall);
        Frames(3); Log("wall");
        p.LadderContact.SendMessage("OnTriggerExit2D", wall);
        Frames(3); Log("wall off");
        var water = Solid("Water", 0, p.transform.position, "Water");
        p.WatterContact.SendMessage("OnTriggerEnter2D", water);
        Frames(3); Log("water");
        Hold(KeyCode.Space, 3); Log("water jump");
        p.WatterContact.SendMessage("OnTriggerExit2D", water);
        Frames(3); Log("water out");
        Land(); Log("landed");
        var plat = Solid("Platform", 17, p.transform.position + Vector3.down * 8);
        var rb = plat.gameObject.AddComponent<Rigidbody2D>(); rb.isKinematic = true; rb.velocity = new Vector2(50, 0);
        p.GroundContact.LinkToParent = true;
        p.GroundContact.SendMessage("OnCollisionStay2D", new Collision2D(plat));
        Frames(3); Log("platform");
        plat.transform.position += Vector3.right * 10; Frames(1); Log("platform moved");
        p.Cutscene = true;
        Hold(KeyCode.LeftArrow, 5); Log("cutscene left");
        p.SetGoToPosition(p.transform.position + Vector3.right * 30);
        Frames(5); Log("goto");
        System.Console.WriteLine("XX " + string.Join("\n", Host.Exceptions));
    }
}
