/*
 * Plays a level's intro cutscene once, or jumps straight to its end state when Main reports the
 * cutscene was already played or the player presses skip-all. Start chooses between IntroAnimation
 * and SkipIntro using Main's LevelCutsceneWasPlayed flag. IntroAnimation drives cameras, NPC
 * walks, animator triggers and dialogue bubbles, and waits for each bubble's TextShown to clear
 * before going on. Partway through it starts Surprise in parallel. Both paths end alike: the
 * player leaves cutscene and frozen-timer state, DisableElectricityBeginning removes the start
 * electricity, and the start objects are activated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sequence_BadbertIntroduction : MonoBehaviour
{
    public Npc Norbert;
    public Npc Emily;
    public GameObject PlayerPos2;

    /// <summary>
    /// Stores the intro enumerator so Update can pass the same instance to StopCoroutine. It is
    /// assigned in Start before the branch, so it is non-null on the skip path too.
    /// </summary>
    private IEnumerator coroutineIntro;
    /// <summary>
    /// Non-null only while Surprise is running, because IntroAnimation assigns it and Surprise
    /// clears it at its end. SkipIntro therefore stops Surprise only when it is still mid-way.
    /// </summary>
    private IEnumerator coroutineSurprise;

    /// <summary>
    /// DisableElectricityBeginning clears VisibleForRobot on all of these first, then deactivates
    /// them one second later.
    /// </summary>
    public TimedAnimTwoStates[] ElectricityAtStartOn;
    public GameObject ElectricityAtStartTiming;
    public GameObject StartEnemyAtStartVelocity;

    public Animator BadbertShip;
    public Animator BadbertShipDoor;
    public Animator RearJets;
    public Animator BadbertScreen;

    public Animator[] DrillAnimators;
    public Animator[] EnemyCrabs;
    public EnemyGun[] EnemyGuns;

    public GameObject AircraftCameraPos;
    public GameObject RobotsCameraPos;
    public GameObject TeleportCameraPos;

    public GameObject NorbertPos2;
    public GameObject EmilyPos2;

    public GameObject NorbertPosTeleport;
    public GameObject EmilyPosTeleport;
    public GameObject EmilyPosTeleport2;

    public GameObject PlayerPosStart;

    /// <summary>
    /// Set once IntroAnimation has started the level start animation itself. SkipIntro reads it so
    /// it does not start that animation again and does not add its 1.2 s wait.
    /// </summary>
    bool PlayerTeleported;



    // Start is called before the first frame update
    private void Start()
    {
        // Stays inactive until either path finishes; IntroAnimation and SkipIntro both switch it
        // on at their end.
        PlayerTeleported = false;
        ElectricityAtStartTiming.SetActive(false);
        coroutineIntro = IntroAnimation();
        // The flag lives on Main, so a cutscene already played in this level goes straight to
        // SkipIntro. It is set right after the intro starts, so a later check sees it as played.
        if (!Main.Get().LevelCutsceneWasPlayed)
        {
            StartCoroutine(coroutineIntro);
            Main.Get().LevelCutsceneWasPlayed = true;
        }
        else
        {
            StartCoroutine(SkipIntro());
        }
    }


    private void Update()
    {
        // Polled every frame. Stopping coroutineIntro halts the intro at whatever wait it is in,
        // and SkipIntro then forces the scene into its finished state.
        if (Main.Get().BubbleManagerInstance.SkipAllPressed)
        {
            Debug.Log("SKIPPING CUTSCENE");
            if (coroutineIntro != null)
            {
                StopCoroutine(coroutineIntro);
                StartCoroutine(SkipIntro());
            }
        }
    }


    public IEnumerator IntroAnimation()
    {
        Main.Get().BubbleManagerInstance.InitSkip(true);

        yield return null;

        Player.Get().FreezedTimer = true;
        Player.Get().Cutscene = true;

        Main.Get().BubbleManagerInstance.EnableButtonInfoText(4, "hintButton_skipDialog");

        // Timeline from here: the ship flies in at 2 s, the jets stop and both NPCs react at 4 s,
        // the door opens at 4.5 s, and the first line appears at 5.5 s.
        Main.Get().MainCamera.SetObjectToFollow(AircraftCameraPos, 4f);
        Emily.WalkToPosition(EmilyPos2.transform.position);
        Norbert.WalkToPosition(NorbertPos2.transform.position);

        yield return new WaitForSeconds(2f);
        BadbertShip.SetTrigger("FlyIn");

        yield return new WaitForSeconds(2f);
        RearJets.SetTrigger("Disable");

        Emily.NpcAnimator.SetTrigger("Surprise");
        Norbert.NpcAnimator.SetTrigger("Surprise");

        yield return new WaitForSeconds(0.5f);
        BadbertShipDoor.SetTrigger("Open");
        yield return new WaitForSeconds(1f);


        // Before each Badbert line a BadbertScreen trigger sets the screen animation shown with
        // it. Each WaitUntil holds the sequence until the bubble manager reports no text, so
        // dialogue advances at the player's pace.
        BadbertScreen.SetTrigger("LaughLoop");
        Main.Get().BubbleManagerInstance.ShowBubbleID("ba1-Badbert", BadbertShip.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        BadbertScreen.SetTrigger("Idle");
        Main.Get().BubbleManagerInstance.ShowBubbleID("ba2-Emily", Emily.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("ba3-Norbert", Norbert.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("ba3b-Norbert", Norbert.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        BadbertScreen.SetTrigger("Tsts");
        Main.Get().BubbleManagerInstance.ShowBubbleID("ba4-Badbert", BadbertShip.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        BadbertScreen.SetTrigger("Laugh");
        Main.Get().BubbleManagerInstance.ShowBubbleID("ba5-Badbert", BadbertShip.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        BadbertScreen.SetTrigger("Angry");
        Main.Get().BubbleManagerInstance.ShowBubbleID("ba6-Badbert", BadbertShip.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("ba7-Emily", Emily.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("ba8-Norbert", Norbert.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        BadbertScreen.SetTrigger("Tsts");
        Main.Get().BubbleManagerInstance.ShowBubbleID("ba9-Badbert", BadbertShip.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        BadbertScreen.SetTrigger("Laugh");
        Main.Get().BubbleManagerInstance.ShowBubbleID("ba10-Badbert", BadbertShip.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("ba11-Emily", Emily.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("ba12-Norbert", Norbert.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        // Surprise runs alongside this line. Its timed steps add up to 0.5 + 0.5 + 0.2 + 4 × 0.6 +
        // 0.5 = 4.1 s, so they end within the fixed 5 s this line stays up. Skipping is turned off
        // meanwhile.
        coroutineSurprise = Surprise();
        StartCoroutine(coroutineSurprise);
        BadbertScreen.SetTrigger("Angry");
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.ShowBubbleID("ba13-Badbert", BadbertShip.transform, show_animation: false);
        yield return new WaitForSeconds(5f);

        Main.Get().BubbleManagerInstance.HideBubble();
        BadbertScreen.SetTrigger("Laugh");
        // CanSkip is switched on for lines the player advances and off for the timed lines around
        // them.
        Main.Get().BubbleManagerInstance.CanSkip = true;
        Main.Get().BubbleManagerInstance.ShowBubbleID("ba14-Badbert", BadbertShip.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        BadbertScreen.SetTrigger("LaughLoop");
        Main.Get().BubbleManagerInstance.CanSkip = false;
        // This line is not waited on. It is removed by the HideBubble call after the ship starts
        // flying out.
        Main.Get().BubbleManagerInstance.ShowBubbleID("ba15-Badbert", BadbertShip.transform, show_animation: false);
        yield return new WaitForSeconds(1);

        Main.Get().MainCamera.SetObjectToFollow(TeleportCameraPos, 5f);
        yield return new WaitForSeconds(1f);

        BadbertShipDoor.SetTrigger("Close");
        BadbertShip.SetTrigger("FlyOut");
        RearJets.SetTrigger("Enable");

        Main.Get().BubbleManagerInstance.HideBubble();
        yield return new WaitForSeconds(1.5f);
        Emily.WalkToPosition(EmilyPosTeleport.transform.position);
        Norbert.WalkToPosition(NorbertPosTeleport.transform.position);

        yield return new WaitForSeconds(1.5f);
        // Starts the level start animation with (true, true) and records it in PlayerTeleported. A
        // skip from this point on then leaves that animation alone.
        StartCoroutine(Player.Get().LevelDefinitionScript.StartLevelAnim(true, true));
        PlayerTeleported = true;
        yield return new WaitForSeconds(1f);

        Main.Get().BubbleManagerInstance.CanSkip = true;
        Main.Get().BubbleManagerInstance.ShowBubbleID("postba1-Emily", Emily.transform, show_animation: false);
        yield return new WaitForSeconds(1f);

        // The camera goes back to the player while the first post-teleport line is still shown;
        // the wait for that line follows.
        Main.Get().MainCamera.SetObjectToFollow(Player.Get().CameraFollowPlayer, 3f);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("postba1b-Emily", Emily.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("postba2-Norbert", Norbert.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        // SwitchPosition(false) and SwitchPosition(true) bracket Emily's surprised line, before
        // she walks on to the second teleport spot.
        Emily.SwitchPosition(false);
        Emily.NpcAnimator.SetTrigger("Surprise");
        Main.Get().BubbleManagerInstance.ShowBubbleID("postba3-Emily", Emily.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Emily.SwitchPosition(true);
        Emily.WalkToPosition(EmilyPosTeleport2.transform.position);
        yield return new WaitForSeconds(0.5f);
        Main.Get().BubbleManagerInstance.ShowBubbleID("postba4-Emily", Emily.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        Norbert.NpcAnimator.SetTrigger("Surprise");
        Main.Get().BubbleManagerInstance.ShowBubbleID("postba5-Norbert", Norbert.transform, show_animation: false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        yield return new WaitForSeconds(0.2f);

        // This release sequence matches the tail of SkipIntro, so finishing and skipping leave the
        // player, bubble manager and start objects in the same settings.
        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Player.Get().Cutscene = false;
        Player.Get().FreezedTimer = false;
        Main.Get().BubbleManagerInstance.InitSkip(false);


        // DisableElectricityBeginning runs in parallel, so the enemy and timing objects activate
        // at once while the electricity objects disappear a second later.
        StartCoroutine(DisableElectricityBeginning());
        StartEnemyAtStartVelocity.SetActive(true);
        ElectricityAtStartTiming.SetActive(true);
        Emily.LookingAtPlayer = true;
        Norbert.LookingAtPlayer = true;
        MusicJukebox.Get().PlayMusic(13, 0.0f, false);
    }


    /// <summary>
    /// Drops the drills in order 0, 2, 1, makes both NPCs react four times at 0.6 s intervals, then
    /// has crabs 0, 1 and 2 jump in. It indexes three drill animators and three crab animators.
    /// </summary>
    public IEnumerator Surprise()
    {
        yield return new WaitForSeconds(0.5f);

        Main.Get().MainCamera.SetObjectToFollow(RobotsCameraPos, 2f);
        DrillAnimators[0].SetTrigger("Fall");
        yield return new WaitForSeconds(0.5f);
        DrillAnimators[2].SetTrigger("Fall");
        yield return new WaitForSeconds(0.2f);
        DrillAnimators[1].SetTrigger("Fall");

        for (int i = 0; i < 4; i++)
        {
            Norbert.NpcAnimator.SetTrigger("Surprise");
            yield return new WaitForSeconds(0.2f);
            Emily.NpcAnimator.SetTrigger("Surprise");
            yield return new WaitForSeconds(0.4f);
        }

        EnemyCrabs[0].SetTrigger("JumpIn");
        yield return new WaitForSeconds(0.4f);
        EnemyCrabs[1].SetTrigger("JumpIn");
        yield return new WaitForSeconds(0.1f);
        EnemyCrabs[2].SetTrigger("JumpIn");
        // Cleared at the end so SkipIntro does not call StopCoroutine on a Surprise that has
        // already finished.
        coroutineSurprise = null;
    }


    /// <summary>
    /// The flag is cleared on every element before the one-second wait, and the objects are
    /// deactivated only after it. With an empty array both loops do nothing.
    /// </summary>
    public IEnumerator DisableElectricityBeginning()
    {
        for (int j = 0; j < ElectricityAtStartOn.Length; j++)
        {
            ElectricityAtStartOn[j].VisibleForRobot = false;
        }

        yield return new WaitForSeconds(1f);

        for (int i = 0; i < ElectricityAtStartOn.Length; i++)
        {
            ElectricityAtStartOn[i].gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Forces the intro's end state from any point, including before the intro has started. Ship,
    /// crab and drill animators get their final triggers, the player is placed at PlayerPosStart,
    /// and the camera returns to the player over 0.5 s.
    /// </summary>
    public IEnumerator SkipIntro()
    {
        if (coroutineSurprise != null)
        {
            StopCoroutine(coroutineSurprise);
        }

        BadbertShip.SetTrigger("FlyOutEnd");
        EnemyCrabs[0].SetTrigger("Idle");
        EnemyCrabs[1].SetTrigger("Idle");
        EnemyCrabs[2].SetTrigger("Idle");
        DrillAnimators[0].SetTrigger("AfterFall");
        DrillAnimators[2].SetTrigger("AfterFall");
        DrillAnimators[1].SetTrigger("AfterFall");

        Player.Get().TeleportPlayerToNewPos(PlayerPosStart.transform.position);
        Main.Get().MainCamera.SetObjectToFollow(Player.Get().CameraFollowPlayer, 0.5f);

        yield return new WaitForSeconds(0.1f);
        // Crab 1 gets Idle again after 0.1 s, and crab 2 gets it again after a further 0.1 s at
        // the end.
        EnemyCrabs[1].SetTrigger("Idle");
        // If the intro had not yet started the level animation, it is started here with (true,
        // false). The player is then held for 1.2 s before being released.
        if (!PlayerTeleported)
        {
            StartCoroutine(Player.Get().LevelDefinitionScript.StartLevelAnim(true, false));
        }

        Main.Get().BubbleManagerInstance.HideBubble();
        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Norbert.LookingAtPlayer = true;
        Emily.LookingAtPlayer = true;
        Main.Get().BubbleManagerInstance.InitSkip(false);
        if (!PlayerTeleported)
        {
            yield return new WaitForSeconds(1.2f);
        }
        Player.Get().Cutscene = false;
        Player.Get().FreezedTimer = false;



        // Same closing steps as the end of IntroAnimation, followed by the music start.
        StartCoroutine(DisableElectricityBeginning());
        StartEnemyAtStartVelocity.SetActive(true);
        ElectricityAtStartTiming.SetActive(true);
        Emily.LookingAtPlayer = true;
        Norbert.LookingAtPlayer = true;

        yield return new WaitForSeconds(0.1f);
        EnemyCrabs[2].SetTrigger("Idle");
        MusicJukebox.Get().PlayMusic(13, 0.0f, false);
    }
}
