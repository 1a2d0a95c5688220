/*
 * Checks music switching, volume settings, pooled sound playback, menu switch sounds and the
 * spectrum animator against a booted game. LevelTest adds helpers for placing inactive objects in
 * the loaded level and waking them later. MusicTests waits one second after boot so the jukebox
 * has its level track playing, then drives it through PlayMusic, PlaySound, sliders and messages
 * while checking AudioSource instances and mixer values.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Builds objects in the loaded level as a scene holds them.</summary>
public abstract class LevelTest : GameTest
{
    /// <summary>An inactive object in the loaded level; Wake activates it as a scene load does.</summary>
    protected static GameObject Make(string name, params Type[] types)
    {
        var go = new GameObject(name);
        // Deactivating before adding components holds back Awake and OnEnable on those components
        // until Wake runs.
        go.SetActive(false);
        // false keeps the local transform, so a new object starts at the level's origin.
        go.transform.SetParent(Player.Get().LevelDefinitionScript.transform, false);
        foreach (Type t in types) go.AddComponent(t);
        return go;
    }

    protected static T Make<T>(string name, params Type[] types) where T : Component =>
        Make(name, types.Append(typeof(T)).ToArray()).GetComponent<T>();

    protected static void Wake(params Component[] parts)
    {
        foreach (Component c in parts) c.gameObject.SetActive(true);
    }
}

public class MusicTests : LevelTest
{
    static MusicJukebox Settled()
    {
        // One second lets the boot-time music settle before tests read CurrentMusicInstance.
        Seconds(1f);
        return MusicJukebox.Get();
    }

    [Fact]
    public void PlayMusicCrossfadesAfterItsDelayOrSwapsAtOnceWhenImmediate()
    {
        Boot();
        MusicJukebox jukebox = Settled();
        AudioSource level = jukebox.CurrentMusicInstance;
        Assert.Equal("Track0(Clone)", level.name);

        // Track 5 is queued with a 0.5 s delay; 15 frames in, the old track is already fading
        // while the new one starts silent under the camera.
        jukebox.PlayMusic(5, 0.5f);
        Frames(15);
        Assert.InRange(level.volume, 0.7f, 0.8f);
        Assert.Equal(0f, jukebox.NextMusicInstance.volume);
        Assert.Same(Camera.main.transform, jukebox.NextMusicInstance.transform.parent);
        // After 1.5 s the old track is destroyed and track 5 plays at full volume.
        Seconds(1.5f);
        Assert.True(level == null);
        AudioSource five = jukebox.CurrentMusicInstance;
        Assert.Equal("Track5(Clone)", five.name);
        Assert.Equal(1f, five.volume);

        // An immediate request replaces the current track within a single frame.
        jukebox.PlayMusic(6, 0f, true);
        Frames(1);
        Assert.True(five == null);
        Assert.Equal("Track6(Clone)", jukebox.CurrentMusicInstance.name);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AskingForThePlayingTrackAgainDropsTheQueuedOneAndKeepsOrRestartsIt()
    {
        Boot();
        MusicJukebox jukebox = Settled();
        AudioSource playing = jukebox.CurrentMusicInstance;
        jukebox.PlayMusic(5);
        Frames(15);
        AudioSource five = jukebox.NextMusicInstance;
        // Asking for the track already playing drops the queued one and brings the current one
        // back to about full volume.
        jukebox.PlayMusic(0);
        Seconds(1f);
        Assert.True(five == null && jukebox.NextMusicInstance == null);
        Assert.Same(playing, jukebox.CurrentMusicInstance);
        Assert.InRange(playing.volume, 0.99f, 1.02f);

        jukebox.PlayMusic(5, 3f);
        Seconds(1.5f);
        // Even with a 3 s delay, the old track is gone after 1.5 s.
        Assert.True(playing == null);
        // The same index is then loaded again as a fresh instance at full volume.
        jukebox.PlayMusic(0);
        Seconds(1.5f);
        Assert.Equal("Track0(Clone)", jukebox.CurrentMusicInstance.name);
        Assert.Equal(1f, jukebox.CurrentMusicInstance.volume);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void PlayMusicOutOfRangeFadesThePlayingTrackToSilence()
    {
        Boot();
        MusicJukebox jukebox = Settled();
        AudioSource playing = jukebox.CurrentMusicInstance;
        // One past the last index has no track, so the current one fades out over about a second
        // and nothing replaces it.
        jukebox.PlayMusic(jukebox.MusicArray.Length);
        Frames(2);
        Assert.True(playing != null);
        Assert.InRange(playing.volume, 0.9f, 0.99f);
        Seconds(1.2f);
        Assert.True(playing == null);
        Assert.True(jukebox.CurrentMusicInstance == null);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(0, -80f)]
    [InlineData(5, -6.02f)]
    [InlineData(10, 0f)]
    public void VolumeSlidersSetTheMixerInDecibels(int volume, float decibels)
    {
        Main main = Boot(2);
        main.SettingsInstance.MusicSlider.value = volume;
        main.SettingsInstance.SoundSlider.value = volume;
        MusicJukebox.Get().MainMixer.GetFloat("MusicVol", out float music);
        MusicJukebox.Get().MainMixer.GetFloat("SoundVol", out float sound);
        // The precision argument of 2 compares the values rounded to two decimals.
        Assert.Equal(decibels, music, 2);
        Assert.Equal(decibels, sound, 2);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void SoundsPlayPooledCopiesAtTheirPlaceRampPitchAndStop()
    {
        Boot();
        AudioSource blip = new GameObject("Blip", typeof(AudioSource)).GetComponent<AudioSource>();
        AudioSource beep = new GameObject("Beep", typeof(AudioSource)).GetComponent<AudioSource>();
        MusicJukebox jukebox = MusicJukebox.Get();
        jukebox.PitchingSounds = new[]
        {
            new MusicJukebox.PitchingSound { Sound = blip, OriginalPitch = 1f, ResetPitchTime = 0.5f, PitchIncrement = 0.25f, MaxPitch = 1.4f }
        };
        AnimationSound speaker = Make<AnimationSound>("Speaker");
        speaker.transform.position = new Vector3(3f, 4f, 0f);
        Wake(speaker);

        // Each send plays the same pooled Blip copy, stepping its pitch 1, then 1.25, then 1.4,
        // since 1.5 would exceed MaxPitch.
        float[] pitches = new[] { "PlaySingleSound", "PlaySound2d", "PlaySound3d" }.Select(message =>
        {
            speaker.SendMessage(message, blip);
            return jukebox.SoundsList.Single(s => s.Sound.name == "Blip").Sound.pitch;
        }).ToArray();
        AudioSource copy = jukebox.SoundsList.Single(s => s.Sound.name == "Blip").Sound;
        Assert.Equal(new[] { 1f, 1.25f, 1.4f }, pitches);
        Assert.True(copy.isPlaying);
        Assert.Same(jukebox.transform, copy.transform.parent);
        Assert.Equal(new Vector3(3f, 4f, 0f), copy.transform.position);
        Seconds(0.6f);
        // After 0.6 s, longer than ResetPitchTime of 0.5, the pitch starts again from 1.
        speaker.SendMessage("PlaySingleSound", blip);
        Assert.Equal(1f, copy.pitch);

        for (int i = 0; i < 20; i++) jukebox.PlaySound(new[] { blip, beep }, Vector3.left);
        // An empty array adds nothing, so the last two pool entries still hold the Blip and Beep
        // from the final loop pass.
        jukebox.PlaySound(new AudioSource[0], Vector3.right);
        Assert.Equal(new[] { "Blip", "Beep" }, jukebox.SoundsList.Select(s => s.Sound.name).Skip(jukebox.SoundsList.Count - 2));
        Assert.All(jukebox.SoundsList.Skip(jukebox.SoundsList.Count - 2), s => Assert.Equal(Vector3.left, s.Sound.transform.position));

        jukebox.StopAllSounds();
        Assert.DoesNotContain(jukebox.SoundsList, s => s.Sound.isPlaying);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void MovingTheMenuSelectionPlaysTheSwitchSoundOncePerElement()
    {
        Main main = Boot();
        foreach (Button button in main.MainMenuInstance.GetComponentsInChildren<Button>()) button.gameObject.AddComponent<GuiOtherButtonSound>();
        // Two presses down land on Options, and the move plays the switch sound.
        Press(KeyCode.DownArrow, 2);
        AudioSource sound = MusicJukebox.Get().SoundsList.Single(s => s.Sound.name == "SwitchSound1").Sound;
        Assert.True(sound.isPlaying);
        Assert.Same(main.MainMenuInstance.BtnOptions.gameObject, main.LastSelectedGUIElement);

        sound.Stop();
        // Clearing and then reselecting the same element must not play the sound again.
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(main.MainMenuInstance.BtnOptions.gameObject);
        Assert.False(sound.isPlaying);
        Assert.Empty(Host.Exceptions);
    }

    [Theory]
    [InlineData(3, true)]
    [InlineData(8, false)]
    public void SpectrumAnimatorFeedsItsBandOrSwitchesOffOutsideTheBands(int channel, bool stays)
    {
        Boot();
        AudioSpectrum spectrum = new GameObject("Spectrum").AddComponent<AudioSpectrum>();
        AudioSpectrumAnimator bars = Make<AudioSpectrumAnimator>("Bars", typeof(Animator));
        bars.Channel = channel;
        bars.BottomCrop = 0.25f;
        bars.gameObject.SetActive(true);
        Frames(2);
        Assert.Same(spectrum, AudioSpectrum.Instance);
        Assert.Equal(stays, bars.gameObject.activeSelf);
        // Channel 3 stays active with Value at BottomCrop 0.25, while channel 8 switches its
        // object off and leaves Value at 0.
        Assert.Equal(stays ? 0.25f : 0f, bars.GetComponent<Animator>().GetFloat("Value"));
        Assert.Empty(Host.Exceptions);
    }
}
