/*
 * Checks the cheat key sequences during play. A helper installs two sequences on the scene's
 * Cheats, then key presses drive its matching: one sequence unlocks every level and ability, the
 * other makes the robot immortal. Only the most recent keys, in order, decide a match, and an
 * immortal robot can still restart the level by hand.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Cheats.Key;

public class CheatsTests : HudStage
{
    static readonly Cheats.Key[] Unlock = { Up, Up, Down, Down, Left, Right, Left, Right, Dash, Jump, Jump };
    static readonly Cheats.Key[] Immortal = { Down, Down, Up, Up, Right, Left, Right, Left, Dash, Jump, Jump };
    /// <summary>
    /// Maps each cheat key to the keyboard key pressed for it.
    /// </summary>
    static readonly Dictionary<Cheats.Key, KeyCode> Codes = new Dictionary<Cheats.Key, KeyCode>
    {
        [Up] = KeyCode.UpArrow, [Down] = KeyCode.DownArrow, [Left] = KeyCode.LeftArrow, [Right] = KeyCode.RightArrow,
        [Jump] = KeyCode.Space, [Dash] = KeyCode.LeftShift,
    };

    /// <summary>Plays the first stage with the two sequences configured on the scene's Cheats, as its inspector holds them.</summary>
    void PlayWithCheats()
    {
        Play();
        Cheats.Instance.CheatsSequences = new[]
        {
            new Cheats.CheatStruct { CheatType = Cheats.Cheat.UnlockAll, KeySequence = Unlock.ToList() },
            new Cheats.CheatStruct { CheatType = Cheats.Cheat.Immortality, KeySequence = Immortal.ToList() },
        };
    }

    static void Enter(IEnumerable<Cheats.Key> keys)
    {
        // Each key is held for two frames before the next.
        foreach (Cheats.Key key in keys) Press(Codes[key], 2);
    }

    [Fact]
    public void SequencesInPlayUnlockAllAndMakeTheRobotImmortal()
    {
        PlayWithCheats();
        Enter(Unlock);
        // Unlock-all raises the slot's highest level to the last level name and grants double jump
        // and dash, saving the dash flag, without enabling immortality.
        Assert.Equal(main.LevelNames.Last(), Slot.HighestLevel);
        Assert.True(P.AbilityDoubleJump && P.AbilityDash && SaveManager.Instance.GetCustomFlagBool("AbilityDash"));
        Assert.False(Cheats.Instance.GetImmortalityState());

        Enter(Immortal);
        Assert.True(Cheats.Instance.GetImmortalityState());
        LevelDefinition level = P.LevelDefinitionScript;
        // While immortal a hit only protects the robot: two seconds later there is no cutscene and
        // the level instance is the same.
        Hit();
        Assert.True(P.ProtectedFromDeath);
        Seconds(2f);
        Assert.False(P.Cutscene);
        Assert.Same(level, P.LevelDefinitionScript);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void OnlyTheLastKeysInOrderCountAndAQuickRestartStillKills()
    {
        PlayWithCheats();
        // Swapping the sixth key for Up breaks the sequence, so immortality stays off.
        Enter(Immortal.Take(5).Append(Up).Concat(Immortal.Skip(6)));
        Assert.False(Cheats.Instance.GetImmortalityState());
        // Extra keys before a full correct sequence still match, because only the last keys count.
        Enter(new[] { Up, Jump }.Concat(Immortal));
        Assert.True(Cheats.Instance.GetImmortalityState());
        Assert.NotEqual(main.LevelNames.Last(), Slot.HighestLevel);

        LevelDefinition level = P.LevelDefinitionScript;
        // R still restarts: a cutscene starts and the level reloads as a new instance with id 1.
        Press(KeyCode.R, 0);
        Assert.True(P.Cutscene);
        Resume();
        Assert.NotSame(level, P.LevelDefinitionScript);
        Assert.Equal(1, main.ActualLevelId);
        Assert.Empty(Host.Exceptions);
    }
}
