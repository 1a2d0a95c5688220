/*
 * Plays a one-time dialogue cutscene when the player enters CutsceneTrigger. TV screens, character
 * animators and a static-noise animator are driven in step with dialogue bubbles. Update starts
 * IntroAnimation only when the trigger is active, the game is not paused and Main's
 * LevelCutsceneWasPlayed flag is clear, then sets that flag and CutsceneWasLaunched. During the
 * intro, TVNoiseOnAnimation runs in the background and is stopped later. A skip-all press stops
 * the intro, and SkipIntro releases the player and puts the screens into their noise and hidden
 * states.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sequence_EvilPlan : MonoBehaviour
{
    public Animator AvatariTVAnimator;
    public GameObject PlayerPos2;
    public GameObject CameraPosition;
    public TriggerOutput CutsceneTrigger;
    /// <summary>
    /// Stores the intro enumerator so Update can stop that exact instance. IntroAnimation sets it
    /// to null at its end, after which skip presses have no effect here.
    /// </summary>
    private IEnumerator coroutineIntro;
    /// <summary>
    /// Stores the TVNoiseOnAnimation run so that both IntroAnimation and SkipIntro can stop it
    /// before setting noise on every screen.
    /// </summary>
    private IEnumerator SwitchOff;
    public bool CutsceneWasLaunched;

    /// <summary>
    /// TVNoiseOnAnimation indexes screens 0 to 11, so at least twelve animators are needed.
    /// </summary>
    public Animator[] TVAnimators;
    public Animator Norbert;
    public Animator Emily;
    public Animator Badbert;
    public GameObject BubblePosNorbert;
    public GameObject BubblePosEmily;
    public GameObject BubblePosBadbert;
    public Animator StaticNoise;



    // Update is called once per frame
    private void Update()
    {
        // All four conditions must hold. Main's flag stops the cutscene from replaying, and
        // CutsceneWasLaunched stops it from starting twice on this object.
        if (CutsceneTrigger.TriggerState == 1 && CutsceneWasLaunched == false && Main.Get().Pause == false && !Main.Get().LevelCutsceneWasPlayed)
        {
            Helper.Log("STARTING CUTSCENE");
            coroutineIntro = IntroAnimation();
            StartCoroutine(coroutineIntro);
            Main.Get().LevelCutsceneWasPlayed = true;
            CutsceneWasLaunched = true;
        }

        if (Main.Get().BubbleManagerInstance.SkipAllPressed)
        {
            Helper.Log("SKIPPING CUTSCENE");
            if (coroutineIntro != null)
            {
                StopCoroutine(coroutineIntro);
                SkipIntro();
            }
        }
    }


    /// <summary>
    /// Sets screens to noise one at a time in a fixed, non-sequential order. After a 1 s lead-in
    /// the eleven gaps add up to 3.5 s, so the last screen changes 4.5 s after the start.
    /// </summary>
    public IEnumerator TVNoiseOnAnimation()
    {
        yield return new WaitForSeconds(1f);
        TVAnimators[1].SetTrigger("ShowNoise");
        yield return new WaitForSeconds(0.2f);
        TVAnimators[4].SetTrigger("ShowNoise");
        yield return new WaitForSeconds(0.3f);
        TVAnimators[8].SetTrigger("ShowNoise");
        yield return new WaitForSeconds(0.1f);
        TVAnimators[2].SetTrigger("ShowNoise");
        yield return new WaitForSeconds(0.3f);
        TVAnimators[3].SetTrigger("ShowNoise");
        yield return new WaitForSeconds(0.5f);
        TVAnimators[5].SetTrigger("ShowNoise");
        yield return new WaitForSeconds(0.5f);
        TVAnimators[7].SetTrigger("ShowNoise");
        yield return new WaitForSeconds(0.2f);
        TVAnimators[10].SetTrigger("ShowNoise");
        yield return new WaitForSeconds(0.1f);
        TVAnimators[0].SetTrigger("ShowNoise");
        yield return new WaitForSeconds(0.5f);
        TVAnimators[6].SetTrigger("ShowNoise");
        yield return new WaitForSeconds(0.5f);
        TVAnimators[11].SetTrigger("ShowNoise");
        yield return new WaitForSeconds(0.3f);
        TVAnimators[9].SetTrigger("ShowNoise");
    }


    public IEnumerator IntroAnimation()
    {
        Main.Get().BubbleManagerInstance.InitSkip(true);

        Player.Get().FreezedTimer = true;
        Player.Get().Cutscene = true;

        Main.Get().BubbleManagerInstance.EnableButtonInfoText(4, "hintButton_skipDialog");

        Main.Get().MainCamera.SetObjectToFollow(CameraPosition, 2f);
        Player.Get().SetGoToPosition(PlayerPos2.transform.position);
        // Waits until the player has no go-to target left and touches the ground, then one more
        // second before the dialogue begins.
        yield return new WaitUntil(() => Player.Get().GoToPositionIsSet() == false && Player.Get().GroundContact.InContact >= 1);
        yield return new WaitForSeconds(1f);


        TVAnimators[2].SetTrigger("ShowTv");
        StaticNoise.SetTrigger("SwitchPhase");
        yield return new WaitForSeconds(1f);

        Norbert.SetTrigger("ShiftingReality");
        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan1-Norbert", BubblePosNorbert.transform, show_animation: false);
        // Each WaitUntil holds until the bubble manager reports no text shown, so the player
        // advances every line.
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        TVAnimators[10].SetTrigger("ShowTv");
        Emily.SetTrigger("ShiftingReality");
        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan2-Emily", BubblePosEmily.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan3-Emily", BubblePosEmily.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        TVAnimators[4].SetTrigger("ShowTv");
        Badbert.SetTrigger("ShiftingReality");
        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan4-Badbert", BubblePosBadbert.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        AvatariTVAnimator.SetTrigger("Show");
        StaticNoise.SetTrigger("SwitchPhase");
        yield return new WaitForSeconds(2f);

        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan5-Avatari", AvatariTVAnimator.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan6-Avatari", AvatariTVAnimator.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);


        // From here the screens fall to noise in the background while the Avatari lines continue.
        SwitchOff = TVNoiseOnAnimation();
        StartCoroutine(SwitchOff);
        StaticNoise.SetTrigger("SwitchPhase");

        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan7-Avatari", AvatariTVAnimator.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        StaticNoise.SetTrigger("SwitchPhase");
        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan8-Avatari", AvatariTVAnimator.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan8b-Avatari", AvatariTVAnimator.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan9-Avatari", AvatariTVAnimator.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan9b-Avatari", AvatariTVAnimator.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        // The background run is stopped first in case it is still going; the loop then sets noise
        // on every screen at once.
        if (SwitchOff != null)
        {
            StopCoroutine(SwitchOff);
        }

        for (int i = 0; i < TVAnimators.Length; i++)
        {
            TVAnimators[i].SetTrigger("ShowNoise");
        }

        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan10-Avatari", AvatariTVAnimator.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        AvatariTVAnimator.SetTrigger("Hide");

        yield return new WaitForSeconds(1f);
        // One second after Hide, any ShowNoise trigger not yet consumed is cleared before screen
        // 10 is shown again.
        for (int i = 0; i < TVAnimators.Length; i++)
        {
            TVAnimators[i].ResetTrigger("ShowNoise");
        }
        yield return new WaitForSeconds(2f);

        TVAnimators[10].SetTrigger("ShowTv");
        Emily.SetTrigger("ShiftingReality");
        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan11-Emily", BubblePosEmily.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan12-Emily", BubblePosEmily.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("Plan13-Emily", BubblePosEmily.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        yield return new WaitForSeconds(0.2f);
        TVAnimators[10].SetTrigger("ShowNoise");

        // These release steps match the start of SkipIntro, so the player and bubble manager end
        // the same way whether the intro finishes or is skipped.
        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Player.Get().Cutscene = false;
        Player.Get().FreezedTimer = false;
        Main.Get().BubbleManagerInstance.InitSkip(false);
        Main.Get().MainCamera.SetObjectToFollow(Player.Get().CameraFollowPlayer, 2f);
        coroutineIntro = null;
    }

    /// <summary>
    /// Called from Update right after the intro is stopped, at whatever point it had reached. Every
    /// screen is set to noise and the Avatari and noise animators are sent to their hidden triggers
    /// regardless of how far the dialogue got.
    /// </summary>
    private void SkipIntro()
    {
        Main.Get().BubbleManagerInstance.HideBubble();
        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Player.Get().Cutscene = false;
        Player.Get().FreezedTimer = false;
        Main.Get().BubbleManagerInstance.InitSkip(false);
        Main.Get().MainCamera.SetObjectToFollow(Player.Get().CameraFollowPlayer, 2f);

        if (SwitchOff != null)
        {
            StopCoroutine(SwitchOff);
        }

        for (int i = 0; i < TVAnimators.Length; i++)
        {
            TVAnimators[i].SetTrigger("ShowNoise");
        }
        AvatariTVAnimator.SetTrigger("Hidden");
        StaticNoise.SetTrigger("HideAll");
    }

}
