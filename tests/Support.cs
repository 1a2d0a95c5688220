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
    protected Main Boot(int frames = 120)
    {
        Main main = GameBuilder.Boot();
        Host.Frames(frames);
        return main;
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

    public void Dispose()
    {
        Host.Reset();
        File.Delete(PrefsFile);
    }
}
