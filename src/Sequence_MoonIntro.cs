/*
 * Plays a scripted intro the first time the level loads, tracked by Main's LevelCutsceneWasPlayed
 * flag, and otherwise goes straight to the play state through SkipIntro. IntroAnimation pins the
 * camera to CamPos, moves the player and Badbert between marker objects and chains dialogue
 * bubbles; each WaitUntil holds the script until the current bubble closes. Update watches the
 * bubble manager's skip-all flag and, when it is set, stops the intro and calls SkipIntro. Both
 * the end of IntroAnimation and SkipIntro restore the follow camera, start the level animation,
 * show enemies, unfreeze the timer and start music track 23, so any change to that setup belongs
 * in both places.
 */
using System.Collections;
using UnityEngine;

public class Sequence_MoonIntro : MonoBehaviour
{
    public Npc Badbert;
    public Animator Norbert;
    public Animator Emily;
    public GameObject PlayerPosStart;
    public GameObject PlayerPosB;
    public GameObject PlayerPosEnd;
    public GameObject CamPos;
    public Animator TV1Animator;
    public Animator TV2Animator;
    public Animator ZXTeleport;

    public GameObject EnemiesToShow;
    public GameObject BadbertWalkPosStart;
    public GameObject BadbertWalkPosConsole;
    public GameObject BadbertWalkPosEnd;
    public GameObject ConsoleMoon;

    /// <summary>
    /// Stored so Update can stop the same running instance when skip is pressed.
    /// </summary>
    private IEnumerator coroutineIntro;

    void Start()
    {
        ConsoleMoon.SetActive(false);
        // Assigned before the branch, so it is non-null even when the intro is skipped at load,
        // and Update's null check passes whenever the skip flag is set.
        coroutineIntro = IntroAnimation();
        // The flag is set as soon as the intro starts, so a reload skips it even if the intro was
        // interrupted.
        if (!Main.Get().LevelCutsceneWasPlayed)
        {
            StartCoroutine(coroutineIntro);
            Main.Get().LevelCutsceneWasPlayed = true;
        }
        else
        {
            SkipIntro();
        }
    }

    private void Update()
    {
        // Checked every frame, so every frame the flag reads true repeats the stop and the
        // SkipIntro call.
        if (Main.Get().BubbleManagerInstance.SkipAllPressed)
        {
            Debug.Log("SKIPPING CUTSCENE");
            if (coroutineIntro != null)
            {
                StopCoroutine(coroutineIntro);
                SkipIntro();
            }
        }
    }

    public IEnumerator IntroAnimation()
    {
        Player.Get().ShowPlayer(true, true);

        // The camera tracks the fixed CamPos exactly, without bounding-box limits, until the end
        // of the intro restores normal following.
        Main.Get().MainCamera.ExactPosition = true;
        Main.Get().MainCamera.UseCameraBoundingBox = false;
        Main.Get().MainCamera.SetObjectToFollow(CamPos, 0);

        Player.Get().TeleportPlayerToNewPos(PlayerPosStart.transform.position);

        // Turns on skipping for the cutscene; either path turns it off again with InitSkip(false).
        Main.Get().BubbleManagerInstance.InitSkip(true);

        yield return null;

        // Freezing the timer and setting Cutscene happen one frame after the setup above, because
        // of the yield.
        Player.Get().FreezedTimer = true;
        Player.Get().Cutscene = true;

        Main.Get().BubbleManagerInstance.EnableButtonInfoText(4, "hintButton_skipDialog");

        TV1Animator.SetTrigger("ShowTv");
        TV2Animator.SetTrigger("ShowTv");
        Player.Get().SetGoToPosition(PlayerPosB.transform.position);

        yield return new WaitForSeconds(0.7f);

        Norbert.SetTrigger("Talk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("moonintro1-Norbert", Norbert.transform);

        // Each WaitUntil on TextShown pauses the script until the current bubble closes, so pacing
        // follows the player's reading rather than fixed delays.
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Emily.SetTrigger("Talk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("moonintro2-Emily", Emily.transform);

        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Badbert.WalkToPosition(BadbertWalkPosStart.transform.position);

        yield return new WaitForSeconds(1f);

        Main.Get().BubbleManagerInstance.ShowBubbleID("moonintro3-Babert", Badbert.transform);

        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("moonintro4-Badbert", Badbert.transform);

        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("moonintro5-Badbert", Badbert.transform);

        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Norbert.SetTrigger("SmileTalk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("moonintro6-Norbert", Norbert.transform);

        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Emily.SetTrigger("SmileTalk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("moonintro7-Emily", Emily.transform);

        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Emily.SetTrigger("SmileIdle");

        Badbert.WalkToPosition(BadbertWalkPosConsole.transform.position);

        // The lever animation and the console appear only after Badbert has stopped walking at the
        // console marker.
        yield return new WaitUntil(() => !Badbert.IsWalking);

        Badbert.NpcAnimator.SetTrigger("Lever");

        yield return new WaitForSeconds(0.5f);

        ConsoleMoon.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        Emily.SetTrigger("Idle");

        yield return new WaitForSeconds(2f);

        Main.Get().BubbleManagerInstance.ShowBubbleID("moonintro8-Badbert", Badbert.transform);

        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Norbert.SetTrigger("Talk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("moonintro9-Norbert", Norbert.transform);

        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        // Badbert walks back while this line is shown; nothing waits for that walk until the later
        // IsWalking check.
        Badbert.WalkToPosition(BadbertWalkPosStart.transform.position);
        Main.Get().BubbleManagerInstance.ShowBubbleID("moonintro10-Badbert", Badbert.transform);

        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("moonintro11-Badbert", Badbert.transform);

        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Badbert.WalkToPosition(BadbertWalkPosEnd.transform.position);
        Player.Get().SetGoToPosition(PlayerPosEnd.transform.position);
        yield return new WaitForSeconds(1.5f);

        Emily.SetTrigger("Talk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("moonintro12-Emily", Emily.transform);

        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Emily.SetTrigger("Talk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("moonintro13-Emily", Emily.transform);

        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        // Ensures Badbert has reached the end marker before the player is hidden and the teleport
        // plays.
        yield return new WaitUntil(() => !Badbert.IsWalking);

        Player.Get().ShowPlayer(false, true);

        ZXTeleport.SetTrigger("Out");
        yield return new WaitForSeconds(1.5f);

        // Hands the camera back to the player with a 0.5 s transition and restores the
        // bounding-box limits.
        Main.Get().MainCamera.SetObjectToFollow(Player.Get().CameraFollowPlayer, 0.5f);
        Main.Get().MainCamera.ExactPosition = false;
        Main.Get().MainCamera.UseCameraBoundingBox = true;

        StartCoroutine(Player.Get().LevelDefinitionScript.StartLevelAnim(true, false));

        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Main.Get().BubbleManagerInstance.CanSkip = false;

        EnemiesToShow.SetActive(true);

        Player.Get().FreezedTimer = false;

        Main.Get().BubbleManagerInstance.InitSkip(false);

        MusicJukebox.Get().PlayMusic(23);
    }

    /// <summary>
    /// Hides any bubble left open by an interrupted intro, then applies the same end-of-intro setup
    /// without the dialogue.
    /// </summary>
    private void SkipIntro()
    {
        Main.Get().BubbleManagerInstance.HideBubble();

        Main.Get().MainCamera.SetObjectToFollow(Player.Get().CameraFollowPlayer, 0.5f);
        Main.Get().MainCamera.ExactPosition = false;
        Main.Get().MainCamera.UseCameraBoundingBox = true;

        StartCoroutine(Player.Get().LevelDefinitionScript.StartLevelAnim(true, false));

        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Main.Get().BubbleManagerInstance.CanSkip = false;

        EnemiesToShow.SetActive(true);

        Player.Get().FreezedTimer = false;

        Main.Get().BubbleManagerInstance.InitSkip(false);

        MusicJukebox.Get().PlayMusic(23);
    }
}
