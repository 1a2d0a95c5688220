using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Boots the game through example/'s builder with its own PlayerPrefs file, and drives frames and keys.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", PrefsFile);
        PlayerPrefs.Reload();
    }

    /// <summary>Boots the game and runs until the main menu of LevelIntro is up.</summary>
    protected static Main Boot(int frames = 120)
    {
        Main main = GameBuilder.Boot();
        Host.Frames(frames);
        return main;
    }

    protected static Player P => Player.Get();

    /// <summary>
    /// Boots with the level's prefab laid out by build as its scene holds it (build fills what it adds),
    /// saves slot 1 at the level with the difficulty and finished levels, picks the slot from the main
    /// menu and runs until the level is in or a dialog asks first.
    /// </summary>
    protected static Main Load(string level, Action<GameObject> build = null, int difficulty = 0, params SaveState.LevelState[] done)
    {
        Main main = GameBuilder.Boot();
        GameObject.AssetMode = true;
        try { build?.Invoke(Resources.Load<GameObject>("Levels/" + level)); }
        finally { GameObject.AssetMode = false; }
        Host.Frames(120);
        SaveState.Slot[] slots = SaveManager.Instance.State.Slots;
        (slots[0].IsSaved, slots[0].HighestLevel, slots[0].Difficulty) = (true, level, difficulty);
        slots[0].LevelStates.AddRange(done);
        Press(KeyCode.Return, 5);
        Press(KeyCode.Return, 0);
        for (int i = 0; i < 600 && P.LevelDefinitionScript.name != level + "(Clone)" && !main.ConfirmationDialogInstance.gameObject.activeSelf; i++) Host.Frame();
        return main;
    }

    /// <summary>Runs until the loaded level gives the player control.</summary>
    protected static void Resume()
    {
        for (int i = 0; i < 600 && P.Cutscene; i++) Host.Frame();
        Assert.False(P.Cutscene);
    }

    protected static void Frames(int count) => Host.Frames(count);
    protected static void Seconds(float seconds) => Host.Seconds(seconds);

    /// <summary>Presses a key for one frame and releases it, then runs the given frames.</summary>
    protected static void Press(KeyCode key, int framesAfter = 60)
    {
        Input.Press(key);
        Host.Frame();
        Input.Release(key);
        Host.Frames(framesAfter);
    }

    protected static void Hold(KeyCode key, int frames)
    {
        Input.Press(key);
        Host.Frames(frames);
        Input.Release(key);
    }

    protected static void Keys(params KeyCode[] keys)
    {
        foreach (KeyCode key in keys) Press(key, 3);
    }

    public void Dispose()
    {
        Host.Reset();
        File.Delete(PrefsFile);
    }
}
