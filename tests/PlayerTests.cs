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
}
