/*
 * A singleton, loaded from a Resources prefab, that crossfades background music and plays one-shot
 * sound effects. PlayMusic queues a track by index into MusicArray by instantiating that
 * AudioSource as NextMusicInstance. Update then fades the current instance out, waits out any
 * delay, fades the next one in and, once it reaches full volume, promotes it to current. Each
 * sound effect source is cloned once per name under this object by RegisterSound and reused
 * afterwards. PlaySingleSound raises the pitch of sounds listed in PitchingSounds when they repeat
 * within a time window, and PitchSoundsFadeOut counts that window down each frame. The global
 * volume setters map a 0–10 slider to mixer decibels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class MusicJukebox : MonoBehaviour {

    /// <summary>
    /// Prefab sources indexed by the id passed to PlayMusic; each play instantiates a fresh copy.
    /// </summary>
    public AudioSource[] MusicArray;
    /// <summary>
    /// Sounds whose pitch climbs on quick repeats; matched by reference against the AudioSource
    /// handed to PlaySingleSound.
    /// </summary>
    public PitchingSound[] PitchingSounds;
    /// <summary>
    /// Fade rate in volume fraction per unscaled second; a value of 2 gives a half-second fade each
    /// way.
    /// </summary>
    public float TransitionSpeed;
    /// <summary>
    /// -1 means no track. Update crossfades while CurrentMusicId and NextMusicId differ; once they
    /// match, it only fades the current track up.
    /// </summary>
    int CurrentMusicId;
    int NextMusicId;
    public AudioMixer MainMixer;
    public float GlobalMusicVolume = 10;
    public float GlobalSoundVolume = 10;
    /// <summary>
    /// Seconds left before the next track starts fading in; it counts down in unscaled time and may
    /// go negative.
    /// </summary>
    float CurrentDelayTime;

    public AudioSource CurrentMusicInstance;
    public AudioSource NextMusicInstance;
    public List<SoundElement> SoundsList;
    /// <summary>
    /// Fade factors from 0 to 1 that SetVolume multiplies by each instance's original volume.
    /// </summary>
    public float CurrentMusicVolume;
    public float NextMusicVolume;
    public float CurrentMusicOriginalVolume;
    public float NextMusicOriginalVolume;

    //================================================

    [System.Serializable]
    public class PitchingSound {
        public AudioSource Sound;
        /// <summary>
        /// Seconds left in the repeat window; PlaySingleSound sets it to ResetPitchTime and
        /// PitchSoundsFadeOut lowers it to zero.
        /// </summary>
        [HideInInspector]  public float ActualTime;
        [HideInInspector] public float OriginalPitch;
        public float ResetPitchTime;
        public float PitchIncrement;
        public float MinPitch = 0.5f;
        public float MaxPitch = 1.5f;
    }

    public class SoundElement {

        /// <summary>
        /// The single clone kept for one source name, parented to the jukebox and reused for every
        /// later play of that name.
        /// </summary>
        public AudioSource Sound;
   
        public float OriginalVolume;

    }

    //---------------------------------------------------
    //  Static.

    static MusicJukebox instance = null;

    public static MusicJukebox Get() {
        if (instance == null) {
            // Loads the prefab named MusicJukebox from a Resources folder. InitMusicJukebox must
            // run before any other call because it creates SoundsList.
            instance = Instantiate(Resources.Load("MusicJukebox", typeof(MusicJukebox))) as MusicJukebox;
            instance.InitMusicJukebox();
        }
        return instance;
    }

    void InitMusicJukebox() {
        CurrentMusicId = -1;
        NextMusicId = -1;
        CurrentMusicVolume = 0;
        NextMusicVolume = 0;
        // This runs before SoundsList is replaced, so it stops the sounds of any existing list;
        // while the list is null it returns at once.
        StopAllSounds();
        SoundsList = new List<SoundElement>();
        InitPitchingSounds();
    }

    //--------------------------------------------------
    //  Music.

    public void PlayMusic(int id, float delay = 0, bool immediate = false) {
        // Requesting the track that is already queued only cancels the remaining delay.
        if (id == NextMusicId) {
            CurrentDelayTime = 0;
            return;
        }
        else {
            CurrentDelayTime = delay;
            // A queued track that never finished fading in is dropped in favour of the new
            // request.
            if (NextMusicInstance != null) {
                Debug.Log("Destroying Undestroyed Music!!!");
                Destroy(NextMusicInstance.gameObject);
            }
            // The track still playing is kept and faded back up; one already faded out is
            // queued afresh.
            if (id == CurrentMusicId) {
                if (CurrentMusicInstance != null) {
                    NextMusicId = id;
                    return;
                }
                CurrentMusicId = -1;
            }
            // An id out of range, such as -1, queues silence: the current track fades out and
            // nothing replaces it.
            if (id >= 0 && id < MusicArray.Length) {
                NextMusicInstance = Instantiate(MusicArray[id]);
                NextMusicOriginalVolume = NextMusicInstance.volume;
                if (Camera.main != null) {
                    NextMusicInstance.transform.SetParent(Camera.main.transform);
                }
                // This is ten units in front of the camera when parented to it; otherwise it is
                // world point (0, 0, 10).
                NextMusicInstance.transform.localPosition = Vector3.forward * 10;
                NextMusicVolume = 0;
                // Immediate sets both fades at their end points, so the next Update destroys the
                // current track and promotes this one in a single frame, unless a delay is still
                // pending.
                if (immediate) {
                    NextMusicVolume = 1;
                    CurrentMusicVolume = 0;
                }
                NextMusicId = id;
                SetVolume(NextMusicInstance, NextMusicVolume, NextMusicOriginalVolume);
            }
            else
            {
                NextMusicId = -1;
                NextMusicVolume = 0;
            }

        }
    }

    void SetVolume(AudioSource source, float volume, float originalVolume) {
        if (source != null) {
            source.volume = volume * originalVolume;
        }
    }

    public void SetGlobalMusicVolume(float volume) {
        GlobalMusicVolume = volume;
        // Maps the 0–10 slider to a gain between 0.0001 and 1, then to decibels on the exposed
        // MusicVol parameter: 10 gives 0 dB, 0 gives -80 dB and 5 gives about -6 dB.
        float fo = Mathf.Lerp(0.0001f, 1, volume / 10);
        MainMixer.SetFloat("MusicVol", Mathf.Log10(fo) * 20);
    }

    //---------------------------------------------------
    //  Void.

    #region PitchingSounds

    void InitPitchingSounds() {
        for (int i = 0; i < PitchingSounds.Length; i++) {
            PitchingSounds[i].OriginalPitch = PitchingSounds[i].Sound.pitch;
            PitchingSounds[i].ActualTime = 0;
        }
    }

    /// <summary>
    /// Returns the index of the last entry whose Sound is this exact AudioSource, or -1 if none
    /// matches.
    /// </summary>
    int IsPitching(AudioSource ac) {
        int ret = -1;
        for (int i = 0; i < PitchingSounds.Length; i++) {
            if (ac == PitchingSounds[i].Sound) {
                ret = i;
            }
        }

        return ret;
    }

    void PitchSoundsFadeOut()
    {
        for (int i = 0; i < PitchingSounds.Length; i++)
        {
            // Uses scaled time, so repeat windows freeze while the game is paused.
            PitchingSounds[i].ActualTime -= Time.deltaTime;
            if (PitchingSounds[i].ActualTime < 0)
            {
                PitchingSounds[i].ActualTime = 0;
            }
        }
    }

    #endregion

    void Update() {

        // pitching:
        PitchSoundsFadeOut();

        // Music:

        CurrentDelayTime -= Time.unscaledDeltaTime;

        if (CurrentMusicId != NextMusicId) {

            // fadeout current music:
            if (CurrentMusicVolume > 0) {
                // The fade-out continues even while the delay is holding the fade-in back.
                CurrentMusicVolume -= TransitionSpeed * Time.unscaledDeltaTime;
            }
            else {
                if (CurrentMusicInstance != null) {
                    Destroy(CurrentMusicInstance.gameObject);
                }
            }
            SetVolume(CurrentMusicInstance, CurrentMusicVolume, CurrentMusicOriginalVolume);

            // wait to delay:
            if (CurrentDelayTime > 0) {
                return;
            }

            // fadein next music:
            if (NextMusicVolume < 1) {
                NextMusicVolume += TransitionSpeed * Time.unscaledDeltaTime;
                if (NextMusicVolume > 1) {
                    NextMusicVolume = 1;
                }
            }
            else {

                // Once the fade-in is done, the next instance becomes current at full volume, so
                // the ids match and the crossfade ends.
                if (CurrentMusicInstance != null) {
                    Destroy(CurrentMusicInstance.gameObject);
                }
                CurrentMusicInstance = NextMusicInstance;
                CurrentMusicOriginalVolume = NextMusicOriginalVolume;
                NextMusicInstance = null;
                CurrentMusicId = NextMusicId;
                CurrentMusicVolume = 1;
            }
            SetVolume(NextMusicInstance, NextMusicVolume, NextMusicOriginalVolume);

        }
        else {
            // When the ids match, a track that had been fading out is brought back up, for example
            // when PlayMusic requests it again.
            if (CurrentMusicVolume < 1) {
                CurrentMusicVolume += TransitionSpeed * Time.unscaledDeltaTime;
                SetVolume(CurrentMusicInstance, CurrentMusicVolume, CurrentMusicOriginalVolume);
            }
        }

    }

    //---------------------------------------------------
    //  SFX.

    public void SetGlobalSoundVolume(int volume) {
        GlobalSoundVolume = volume;
        // Uses the same slider-to-decibel mapping as the music volume, on the SoundVol parameter.
        float fo = Mathf.Lerp(0.0001f, 1, volume / 10f);
        MainMixer.SetFloat("SoundVol", Mathf.Log10(fo) * 20);
    }

    public void StopAllSounds() {
        if (SoundsList == null)
            return;

        for (int i = 0; i < SoundsList.Count; i++) {
            SoundsList[i].Sound.Stop();
        }
    }

    /// <summary>
    /// Looks sounds up by name. A new source is cloned under the jukebox and renamed to drop the
    /// Clone suffix that Instantiate adds, so later lookups by the prefab's name find it. Sources
    /// with equal names share one clone.
    /// </summary>
    public SoundElement RegisterSound(AudioSource asource) {
        SoundElement se = new SoundElement();
        int isreg = IsSoundRegistered(asource);
        if (isreg >= 0) {
            se = SoundsList[isreg];
        }
        else {
            se.Sound = Instantiate(asource, transform);
            se.Sound.name = asource.name;
            se.OriginalVolume = asource.volume;
            SoundsList.Add(se);
        }

        return se;
    }

    public int IsSoundRegistered(AudioSource asource) {
        int ret = -1;

        for (int i = 0; i < SoundsList.Count; i++) {

            if (SoundsList[i].Sound.name == asource.name) {
                ret = i;
                break;
            }

        }

        return ret;
    }

    public void PlaySingleSound(AudioSource sound, Vector3 where) {
        SoundElement se = RegisterSound(sound);
        se.Sound.transform.position = where;

        // Pitch data is looked up with the prefab source, while the pitch change is applied to its
        // clone.
        int ispitching = IsPitching(sound);
        if (ispitching >= 0) {
            // Outside the repeat window the pitch returns to its original value; inside it, the
            // pitch climbs by PitchIncrement within MinPitch and MaxPitch. With an original pitch
            // of 1 and an increment of 0.1, three quick plays give 1, 1.1 and 1.2.
            if (PitchingSounds[ispitching].ActualTime <= 0) {
                se.Sound.pitch = PitchingSounds[ispitching].OriginalPitch;
            }
            else {
                se.Sound.pitch += PitchingSounds[ispitching].PitchIncrement;
                se.Sound.pitch = Mathf.Clamp(se.Sound.pitch, PitchingSounds[ispitching].MinPitch, PitchingSounds[ispitching].MaxPitch);
            }
            // Every play restarts the repeat window.
            PitchingSounds[ispitching].ActualTime = PitchingSounds[ispitching].ResetPitchTime;
        }

        // Each name has only one clone, so a replay restarts the sound rather than overlapping it.
        se.Sound.Play();
    }

    public void PlaySound(AudioSource[] audiofield, Vector3 where) {
        if (audiofield == null || audiofield.Length == 0) {
            return;
        }

        // The integer Random.Range excludes its upper bound, so any element can be picked.
        int which = UnityEngine.Random.Range(0, audiofield.Length);
        PlaySingleSound(audiofield[which], where);

    }

}
