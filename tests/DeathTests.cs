/*
 * Checks what happens when the player is hurt or dies: the dead body and level reload, hearts and
 * blinking protection on easy, hearts kept in the save slot on hard ending in game over, the
 * immortality cheat, the restart key and the in-place restart of a test level. Counts come from
 * the in-game bar, the first save slot and private static session counters on Achievements read by
 * reflection.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class DeathTests : PlayLevelTest
{
    /// <summary>
    /// Current heart count as the in-game bar reports it.
    /// </summary>
    int Hearts => main.IngameBarInstance.GetHeats();
    static SaveState.Slot Slot => SaveManager.Instance.State.Slots[0];
    /// <summary>
    /// Reads a private static session counter on Achievements by name through reflection.
    /// </summary>
    static int Stat(string name) => (int)typeof(Achievements).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    [Fact]
    public void ADeathLeavesTheBodyAndReloadsTheLevelWithThePlayerAtTheStart()
    {
        Player p = Play("LevelW1S2");
        EnemyContact spikes = Spikes();
        spikes.transform.position = new Vector3(34f, 8f, 0f);
        p.transform.position = new Vector3(30f, 8f, 0f);
        Seconds(1f);
        LevelDefinition level = p.LevelDefinitionScript;
        Hit(spikes);
        Assert.True(p.Cutscene);
        Assert.Equal(0f, p.PlayerSprite.color.a);
        DeadBodyAnimation body = level.GetComponentInChildren<DeadBodyAnimation>();
        // The body is left where the player died; with the spikes 4 units to its right, its first
        // rigidbody is thrown left and up.
        Assert.Equal(new Vector3(30f, 8f, 0f), body.transform.position);
        Vector2 thrown = body.RigidBodies[0].velocity;
        Assert.True(thrown.x < 0f && thrown.y > 0f);
        Assert.Equal(1, Stat("SessionDeaths"));

        WaitForControl(2);
        Assert.NotSame(level, p.LevelDefinitionScript);
        // After the reload the player is back at the start (0, 8) and the level timer has
        // restarted near zero.
        Assert.Equal(new Vector3(0f, 8f, 0f), p.transform.position);
        Assert.InRange(main.IngameBarInstance.ActualTime, 0f, 0.2f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void OnEasyAHitCostsAHeartAndBlinksProtectedAndTheLastHeartKills()
    {
        Player p = Play("LevelW1S2", -1);
        EnemyContact spikes = Spikes();
        TakeOff();
        Hit(spikes);
        // On easy a hit takes one of three hearts, counts one kill in the slot, starts protection
        // and bounces the robot up at 300.
        Assert.Equal(2, Hearts);
        Assert.Equal(1, Slot.KilledTimes);
        Assert.True(p.ProtectedFromDeath);
        Assert.False(p.Cutscene);
        Assert.Equal(300f, p.PlayerRB.velocity.y);
        bool blinked = false;
        // Hits during protection cost no heart; the sprite's alpha dropping to 0 at least once is
        // the blink.
        for (int i = 0; i < 30; i++) { Hit(spikes); Frames(1); blinked |= p.PlayerSprite.color.a == 0f; }
        Assert.True(blinked);
        Assert.Equal(2, Hearts);
        Seconds(1.5f);
        Assert.False(p.ProtectedFromDeath);
        Assert.Equal(1f, p.PlayerSprite.color.a);
        Hit(spikes);
        Assert.Equal(1, Hearts);
        Assert.False(p.Cutscene);

        // An instant-death kill ends the run whatever hearts remain; the reload refills all three.
        Hit(Spikes(PlayerStates.Kill.InstantDeath));
        Assert.True(p.Cutscene);
        Assert.Equal(0, Stat("SessionRestarts"));
        Assert.Equal(1, Stat("SessionDeaths"));
        WaitForControl(2);
        Assert.Equal(3, Hearts);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void OnHardEachDeathCostsAHeartKeptInTheSlotAndTheLastShowsGameOver()
    {
        // Five deaths already in the slot leave two hearts on hard; each death adds to
        // KilledTimes, so six leave one.
        Player p = Play("LevelW1S2", 1, _ => SaveManager.Instance.State.Slots[0].KilledTimes = 5);
        Assert.Equal(2, Hearts);
        Hit(Spikes());
        Assert.Equal(6, Slot.KilledTimes);
        WaitForControl(2);
        Assert.Equal(1, Hearts);
        Hit(Spikes());
        Seconds(1f);
        Assert.True(main.ConfirmationDialogInstance.gameObject.activeSelf);
        Assert.Equal(MenuType.ID.GameOver, main.ConfirmationDialogInstance.ActualMenuId);
        // The last heart brings up the game-over dialog, clears the slot's saved state and kill
        // count, and sets the level id to 2.
        Assert.False(Slot.IsSaved);
        Assert.Equal(0, Slot.KilledTimes);
        Assert.Equal(2, main.ActualLevelId);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheImmortalityCheatTurnsHitsIntoBouncesButNotFalls()
    {
        Player p = Play("LevelW1S2");
        // The sequence is eleven default-valued keys, which eleven Up-arrow presses complete here.
        Cheats.Instance.CheatsSequences = new[] { new Cheats.CheatStruct { CheatType = Cheats.Cheat.Immortality, KeySequence = new System.Collections.Generic.List<Cheats.Key>(new Cheats.Key[11]) } };
        for (int i = 0; i < 11; i++) Press(KeyCode.UpArrow, 1);
        Frames(2);
        Assert.True(Cheats.Instance.GetImmortalityState());
        TakeOff();
        Hit(Spikes());
        Assert.False(p.Cutscene);
        Assert.True(p.ProtectedFromDeath);
        // Under the cheat a spike hit gives the same bounce and protection as an easy hit, with no
        // death counted.
        Assert.Equal(300f, p.PlayerRB.velocity.y);
        Assert.Equal(0, Stat("SessionDeaths"));
        // A fall-down kill still kills despite the cheat.
        Hit(Spikes(PlayerStates.Kill.FallDown));
        Assert.True(p.Cutscene);
        Assert.Equal(1, Stat("SessionDeaths"));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void TheRestartKeyExplodesThePlayerAndReloadsTheLevel()
    {
        Player p = Play("LevelW1S2");
        LevelDefinition level = p.LevelDefinitionScript;
        Press(KeyCode.R, 1);
        Assert.True(p.Cutscene);
        // A restart leaves an explosion in the level instead of a dead body, and counts as a
        // restart, not a death.
        Assert.NotNull(level.transform.Find("RestartExplosion(Clone)"));
        Assert.Null(level.GetComponentInChildren<DeadBodyAnimation>());
        Assert.Equal(1, Stat("SessionRestarts"));
        Assert.Equal(0, Stat("SessionDeaths"));
        WaitForControl(2);
        Assert.NotSame(level, p.LevelDefinitionScript);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void InATestLevelRestartLevelPutsThePlayerBackWithTimeAndScrewsReset()
    {
        main = GameBuilder.Boot();
        // The level is instantiated directly instead of being loaded, so the game treats it as a
        // test level.
        var level = (LevelDefinition)Object.Instantiate(Resources.Load("Levels/LevelW1S2", typeof(LevelDefinition)));
        level.name = "LevelW1S2";
        CollectibleScrew screw = GameBuilder.Add<CollectibleScrew>(level.gameObject, "Screw");
        GameBuilder.Fill(screw.gameObject);
        WaitForControl(2);
        Assert.True(main.TestLevel);
        Player p = P;
        // The pickup is triggered by sending the trigger message with the player's body.
        screw.SendMessage("OnTriggerEnter2D", Body);
        Assert.Equal(1, main.IngameBarInstance.ActualScrews);
        p.transform.position = new Vector3(30f, 8f, 0f);
        Seconds(1f);
        Hit(Spikes());
        Seconds(2.2f);
        // After the death the same level instance is kept, with the player at the start, the timer
        // near zero and the screw back and uncounted.
        Assert.Same(level, p.LevelDefinitionScript);
        Assert.False(p.Cutscene);
        Assert.Equal(new Vector3(0f, 8f, 0f), p.transform.position);
        Assert.InRange(main.IngameBarInstance.ActualTime, 0f, 0.5f);
        Assert.Equal(0, main.IngameBarInstance.ActualScrews);
        Assert.True(screw.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }
}
