/*
 * Plays two boss levels through scripted input and timed frames. Builder methods first create each
 * level's arena, sensors, spots and moving parts under the level object, then call
 * GameBuilder.Fill. Each test then loads the level, places or steers the player, walks into
 * sensors and advances time. Assertions check the dialogue ids the timed runs return, the animator
 * triggers fired, where the boss, player and Norbert end up, which objects are active, the save
 * state, and that the host logged no exceptions. In the hammer fight, Blasts hands the rockets'
 * trigger contacts to the floor tiles by hand.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public abstract class BossTest : CutsceneTest
{
    /// <summary>Talk for the given seconds of game time (levels run at a time scale of 1.2).</summary>
    protected static List<string> Run(float seconds, System.Func<bool> until = null) => Talk(seconds / Time.timeScale, until);
}

public class BossTests : BossTest
{
    /// <summary>A floor tile of the arena: a destructible prop on the DestructibleProp layer, its top at y 64.</summary>
    static DestructibleProp Tile(GameObject level, float x)
    {
        // Centred at y 48 with a 32 by 32 box, a tile spans y 32 to 64 and from x-16 to x+16, so
        // tile 1024 covers x 1008 to 1040.
        var tile = Part<DestructibleProp>(level, "Tile" + x, x, 48f);
        // Layer 27 is the slot the LayerMask table names DestructibleProp, and Blasts picks tiles
        // by this same number.
        tile.gameObject.layer = 27;
        tile.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(32f, 32f);
        return tile;
    }

    static Sequence_McHammer Hammer(GameObject level)
    {
        var s = Part<Sequence_McHammer>(level, "Hammer");
        s.BossAnimator = Part<Animator>(Spot(level, "Boss", 0f), "Body");
        s.StartPosition = Spot(level, "Start", 1280f, 300f);
        s.StartPosition2 = Spot(level, "Start2", 1248f, 32f);
        // The edges at x 1000 and 1320 bracket the tile centres, which run from 1024 to 1280, so a
        // player at x 1340 stands outside the arena.
        s.EdgeLeft = Spot(level, "EdgeLeft", 1000f);
        s.EdgeRight = Spot(level, "EdgeRight", 1320f);
        s.MoveScript = Part<MoveToPositionInTimeLerp>(level, "Move");
        s.MoveScript.gameObject.SetActive(false);
        s.TriggerEnter = Sensor(level, "Enter");
        s.TriggerTvMove = Sensor(level, "TvMove");
        s.TriggerOutro = Sensor(level, "Outro");
        s.TriggerExit = Sensor(level, "Exit");
        s.LegGuns = Many<EnemyGun>(level, "LegGun", 2);
        s.GunsCoverAnimators = Many<Animator>(level, "Cover", 2);
        var blast = GameBuilder.Asset<EnemyContact>("Explosion");
        blast.DestroyingProps = true;
        blast.DestroyObjectAfterHit = null;
        s.ExplosionPrefab = blast.gameObject;
        // Nine tiles at x 1024, 1056 and so on up to 1280, all built before Fill.
        var tiles = Enumerable.Range(0, 9).Select(i => Tile(level, 1024f + 32f * i)).ToArray();
        GameBuilder.Fill(level);
        // Once Fill has run, each tile loses its object to hide and its enemies counter, and the
        // counter's object is deactivated before the field is cleared.
        foreach (var t in tiles) { t.ObjectToHideAfterExplosion = null; t.EnemiesCounter.gameObject.SetActive(false); t.EnemiesCounter = null; }
        return s;
    }

    /// <summary>The physics engine's part: each rocket's explosion touches the floor tile it lands on.</summary>
    static void Blasts()
    {
        var tiles = Object.FindObjectsOfType<BoxCollider2D>().Where(c => c.gameObject.layer == 27).ToList();
        // An unrotated tile's bounds have zero depth at its own z, so only an explosion at that z
        // can count; one at (1030, 50) touches tile 1024, which spans x 1008 to 1040 and y 32 to
        // 64.
        foreach (var e in P.LevelDefinitionScript.GetComponentsInChildren<EnemyContact>().Where(e => e.name.StartsWith("Explosion")))
            foreach (var t in tiles.Where(t => t.bounds.Contains(e.transform.position))) e.SendMessage("OnTriggerEnter2D", t);
    }

    [Fact]
    public void HammerBossFightsInRoundsUntilItCrashesIntoAHoleThenTheOutroAndExitTalk()
    {
        Load("LevelBossMCHammer", level => Hammer(level));
        var s = Live<Sequence_McHammer>();
        // x 1184 is the sixth tile's centre (1024 + 5 × 32), and y 64 is the top of the floor.
        P.transform.position = new Vector3(1184f, 64f, 0f);
        Assert.Equal(new[] { "hammerIntro1-emily" }, Run(2.1f));
        Assert.True(P.FreezedTimer);
        WalkInto("TvMove");
        Assert.False(Bubble.TextShown);
        WalkInto("Enter");
        Assert.Equal(new[] { "hammerIntro2-emily" }, Run(15.9f));
        Assert.Equal(new[] { "Open", "Close" }, s.GunsCoverAnimators[0].FiredTriggers);
        Assert.All(s.LegGuns, g => Assert.Equal(2, g.spriteAnimator.FiredTriggers.Count(t => t == "Fire")));
        // The boss is expected at the player's x 1184 and at y 32, the height of StartPosition2.
        Assert.Equal(new Vector3(1184f, 32f, 0f), s.BossAnimator.transform.position);
        Assert.False(P.FreezedTimer);

        Press(KeyCode.LeftArrow, 0);
        // With left held and the player on the leftmost tile, the rounds run for 3.2 seconds;
        // after Blasts the three left tiles 1024, 1056 and 1088 are expected to be gone.
        P.transform.position = new Vector3(1024f, 64f, 0f);
        Run(3.2f);
        Blasts();
        Assert.Equal(new[] { 1024f, 1056f, 1088f }, P.LevelDefinitionScript.GetComponentsInChildren<DestructibleProp>(true).Where(t => !t.gameObject.activeSelf).Select(t => t.transform.position.x).OrderBy(x => x));
        // After 4.8 more seconds with the floor broken, the boss is hidden following a Crash
        // trigger, the down arrow shows and the player is frozen again.
        Run(4.8f);
        Assert.False(s.BossAnimator.gameObject.activeSelf);
        Assert.Contains("Crash", s.BossAnimator.FiredTriggers);
        Assert.True(s.ArrowDown.activeSelf);
        Assert.True(P.FreezedTimer);

        WalkInto("Outro");
        Assert.Equal(new[] { "hammerOutro1-emily", "hammerOutro2-emily", "hammerOutro3-emily", "hammerOutro4-carl", "hammerOutro5-emily" }, Run(20.7f));
        Assert.False(s.TalkativeTV.Cutscene);
        WalkInto("Exit");
        // Walking into Exit replays only the first outro line.
        Assert.Equal(new[] { "hammerOutro1-emily" }, Run(5.3f));
        Assert.False(Bubble.TextShown);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void HammerJumpsToTheLowestFloorBesideThePlayerKeptOffTheEdgesAndNotAtAllFromOutsideTheArena()
    {
        Load("LevelBossMCHammer", level => Hammer(level));
        var s = Live<Sequence_McHammer>();
        // Tile 1152 is the right neighbour of the player's tile 1120; lowering it by 32 makes the
        // expected landing y 0 instead of 32, while x stays at the player's 1120.
        Live<DestructibleProp>("Tile1152").transform.position += Vector3.down * 32f;
        P.transform.position = new Vector3(1120f, 64f, 0f);
        s.StartCoroutine(s.Jump());
        Run(2.9f);
        Assert.Equal(new Vector3(1120f, 0f, 0f), s.BossAnimator.transform.position);

        Press(KeyCode.LeftArrow, 0);
        P.transform.position = new Vector3(1024f, 64f, 0f);
        s.StartCoroutine(s.Jump());
        Run(2.9f);
        // With the player on the edge tile 1024, the boss is expected one tile in, at 1056.
        Assert.Equal(new Vector3(1056f, 32f, 0f), s.BossAnimator.transform.position);

        // x 1340 lies past EdgeRight 1320; the boss stays at 1056 and the Jump trigger count stays
        // at two, so this jump never starts.
        P.transform.position = new Vector3(1340f, 64f, 0f);
        s.StartCoroutine(s.Jump());
        Run(0.5f);
        Assert.Equal(new Vector3(1056f, 32f, 0f), s.BossAnimator.transform.position);
        Assert.Equal(2, s.BossAnimator.FiredTriggers.Count(t => t == "Jump"));
        Assert.Empty(Host.Exceptions);
    }

    static Sequence_SpeedBoss Speed(GameObject level)
    {
        level.GetComponent<LevelDefinition>().ShowIntroTeleportAnimation = false;
        var s = Part<Sequence_SpeedBoss>(level, "SpeedBoss");
        s.TriggerBossStage1 = Sensor(level, "Stage1");
        s.TriggerBossStage2 = Sensor(level, "Stage2");
        s.TriggerOutro = Sensor(level, "Outro");
        s.Norbert = Actor(level, "Norbert", 0f);
        s.NorbertStart = Spot(level, "NStart", 10f);
        s.NorbertLever = Spot(level, "NLever", 200f);
        s.NorbertOutroPos = Spot(level, "NOutro", 300f);
        s.NorbertOutroTeleportPos = Spot(level, "NTeleport", 320f);
        s.ZXIntroPosA = Spot(level, "ZXIntro", 30f);
        s.ZXOutroPos = Spot(level, "ZXOutro", 310f);
        GameObject boss = Spot(level, "Boss", 0f, 100f);
        // Six stages each move the single boss object to y 100 and x 100 × (i + 1) over one
        // second, so stage 5 ends at x 600; all six start inactive.
        s.BossMovementStages = Enumerable.Range(0, 6).Select(i =>
        {
            var stage = Part<MoveToPosition>(level, "Stage" + i);
            stage.ObjectToMove = boss;
            stage.Destination = Spot(level, "To" + i, 100f * (i + 1), 100f);
            stage.TimeToReachPos = 1f;
            stage.gameObject.SetActive(false);
            return stage;
        }).ToArray();
        GameBuilder.Fill(level);
        return s;
    }

    /// <summary>Where the skipped and the replayed intro leave the level: the robot free at its spot, Norbert gone ahead, the door open.</summary>
    static void AssertSpeedStart(Sequence_SpeedBoss s)
    {
        Assert.False(P.Cutscene || P.FreezedTimer || Bubble.TextShown);
        // 30 is ZXIntroPosA and 300 is NorbertOutroPos, both set in Speed.
        Assert.Equal((30f, 300f), (P.transform.position.x, s.Norbert.transform.position.x));
        Assert.Equal("Open", s.PrisonDoorAnimator.FiredTriggers.Last());
        Assert.True(s.TriggerBossStage1.gameObject.activeSelf && s.TriggerBossStage2.gameObject.activeSelf);
    }

    static void AssertSpeedEnd(Sequence_SpeedBoss s)
    {
        Assert.True(Main.Get().NextLevelInstance.gameObject.activeSelf);
        Assert.Contains(SaveManager.Instance.State.Slots[0].LevelStates, l => l.LevelName == "LevelBossSpeedB");
        Assert.True(P.Cutscene);
        Assert.False(s.Norbert.gameObject.activeSelf);
        // 310 is ZXOutroPos, checked with half a unit of tolerance.
        Assert.Equal(310f, P.transform.position.x, 0.5f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void SpeedBossIntroFreesThePlayerTheStagesChaseAndTheOutroEndsTheLevel()
    {
        Load("LevelBossSpeedB", level => Speed(level));
        var s = Live<Sequence_SpeedBoss>();
        // The until check ends the talk as soon as the player is out of the cutscene, within 30
        // seconds at most.
        Assert.Equal(new[] { "SpiderIntro1-Norbert", "SpiderIntro2-Norbert" }, Talk(30f, () => !P.Cutscene));
        Assert.True(s.PrisonButton.ActualSwitch && s.DoorButton.ActualSwitch);
        Assert.Equal("Open", s.PrisonDoorAnimator.FiredTriggers.Last());
        Assert.True(s.TriggerBossStage1.gameObject.activeSelf && s.TriggerBossStage2.gameObject.activeSelf);
        Assert.False(P.FreezedTimer);
        Assert.Equal(new[] { "SpiderIntro3-Norbert" }, Run(2.8f));
        Assert.False(Bubble.TextShown);

        WalkInto("Stage1");
        Run(4.6f);
        Assert.Equal("Show", s.BossEnergyGunAnimator.FiredTriggers.Last());
        Assert.True(s.BossMovementStages[1].gameObject.activeSelf);
        WalkInto("Stage2");
        Run(15.5f);
        Assert.DoesNotContain("Stage2Appear", s.BossAnimator.FiredTriggers);
        Assert.All(s.BossMovementStages, m => Assert.False(m.gameObject.activeSelf));
        Assert.Equal(600f, s.BossMovementStages[5].ObjectToMove.transform.position.x);
        Assert.Equal(300f, s.Norbert.transform.position.x);

        WalkInto("Outro");
        // Runs until the next level's instance is active, with 120 seconds as the cap.
        var ids = Talk(120f, () => Main.Get().NextLevelInstance.gameObject.activeSelf);
        // Both lines numbered 13 are expected, with Avatari's before Badbert's.
        Assert.Equal(new[] { "1-Badbert", "2-Norbert", "3-Badbert", "4-Badbert", "5-Badbert", "6-Badbert", "7-Badbert", "8-Badbert", "9-Emily",
            "10-Badbert", "11-Badbert", "12-Avatari", "13-Avatari", "13-Badbert", "14-Badbert" }.Select(i => "SpiderOutro" + i), ids);
        AssertSpeedEnd(s);
    }

    [Fact]
    public void HoldingJumpSkipsTheSpeedBossIntroAndOutroToTheSameEnds()
    {
        Load("LevelBossSpeedB", level => Speed(level));
        var s = Live<Sequence_SpeedBoss>();
        // Waits for Norbert's second intro line, so the skip begins mid-intro while he is still
        // walking.
        Talk(15f, () => Bubble.TextShown && Bubble.BubbleTextID.Id == "SpiderIntro2-Norbert");
        Assert.True(s.Norbert.IsWalking);
        HoldToSkip();
        AssertSpeedStart(s);

        WalkInto("Outro");
        HoldToSkip();
        Assert.True(P.GoToPositionIsSet());
        // The until check stops once Norbert is gone, within at most 5 game seconds.
        Run(5f, () => !s.Norbert.gameObject.activeSelf);
        AssertSpeedEnd(s);
    }

    [Fact]
    public void RestartingTheSpeedBossLevelPlaysTheShortIntroToTheSameStart()
    {
        Load("LevelBossSpeedB", level => Speed(level));
        Talk(5f, () => Bubble.TextShown);
        HoldToSkip();
        LevelDefinition old = P.LevelDefinitionScript;
        Keys(KeyCode.Escape, KeyCode.DownArrow, KeyCode.Return);
        // Frames are stepped until a new LevelDefinition replaces the old one, capped at 300
        // frames so a reload that never happens cannot hang the test.
        for (int i = 0; i < 300 && P.LevelDefinitionScript == old; i++) Host.Frame();
        var s = Live<Sequence_SpeedBoss>();
        // After the restart, 1.1 game seconds of short intro should lead to the same start as a
        // skipped intro.
        Run(1.1f);
        AssertSpeedStart(s);
        Assert.Empty(Host.Exceptions);
    }
}
