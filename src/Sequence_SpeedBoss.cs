/*
 * Runs the cutscenes and boss movement of one level as Unity coroutines that Update starts when
 * their trigger objects report state 1 while the game is not paused. Start plays IntroAnimation
 * only the first time Main's LevelCutsceneWasPlayed flag is unset, and otherwise plays
 * IntroShorterAnimation. Either path ends by opening the prison door and enabling the two boss
 * triggers. These triggers start BossStage1 and BossStage2, which switch between entries of
 * BossMovementStages over fixed timelines. The outro is a long scripted chain of animator triggers
 * and dialog bubbles, and the Launched, Skipped and Open flags make every step run at most once
 * even when a skip arrives partway through.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sequence_SpeedBoss : MonoBehaviour {
    /// <summary>
    /// Each sequence's IEnumerator is kept in a field so that StopCoroutine can stop that exact
    /// running instance. Each one is set back to null on its sequence's last line.
    /// </summary>
    private IEnumerator coroutineIntro;
    private IEnumerator coroutineOutro;
    private IEnumerator corutineBossStage1;
    private IEnumerator corutineBossStage2;

    public TriggerOutput TriggerBossStage1; //Aparece el jefe
    public TriggerOutput TriggerBossStage2; //Se despliega
    /// <summary>
    /// The two Launched flags make sure each boss stage starts only once, even though its trigger
    /// may stay at state 1 over many frames.
    /// </summary>
    private bool BossStage1Launched;
    private bool BossStage2Launched;
    public Animator BossAnimator;
    public Animator BossEnergyGunAnimator;
    /// <summary>
    /// This array is indexed 0 to 5 by the boss coroutines, so it needs at least six entries.
    /// ShowMovementStage keeps at most one of them active at a time.
    /// </summary>
    public MoveToPosition[] BossMovementStages;

    public Npc Norbert;
    public GameObject NorbertStart;
    public GameObject NorbertLever;
    public GameObject NorbertOutroPos;
    public GameObject NorbertOutroTeleportPos;
    public GameObject ZXOutroPos;
    public GameObject ZXIntroPosA;
    public GameObject CameraOutroPos;
    public TriggerOutput TriggerOutro;

    public Animator PrisonDoorAnimator;
    public Animator PrisonFieldStartAnimator;
    public Animator PrisonFieldEndAnimator;

    public Animator NorbertRun;
    public Animator TV1Animator, TV2Animator;
    public Animator TVEmily;
    public Animator TVNorbert;
    public Animator TeleportNorbertEnd;
    public LeverController PrisonButton;
    public LeverController DoorButton;

    public Animator AvatariAttackAnimator;
    public Animator AvatariTransferAnimator;
    public GameObject AvatariWithMask;
    public GameObject AvatariMaskCabin;
    public GameObject BadbertFlyingMachine;
    public GameObject BadbertMoveToTheRoom;
    public GameObject BadbertMoveToAttack;
    public GameObject BadbertBubblePos;
    public GameObject AvatariBubblePos;
    public Animator OutroDoorUp, OutroDoorBig;
    public Animator TransferArrowsA, TransferArrowsB;
    public Animator ZXTransfer;
    public Animator BadbertDestroyed;
    public GameObject AvatariTeleport;
    public GameObject BadbertFloorBubblePos;

    /// <summary>
    /// BossAppeared and DoorOpen record what the intro has already done, so SkipIntro does not fire
    /// those steps a second time. OutroSkipped switches every later outro dialog from waiting on
    /// the text to a fixed 4-second wait.
    /// </summary>
    bool OutroLaunched, IntroLaunched, BossAppeared, DoorOpen, OutroSkipped;

    /// <summary>
    /// This becomes true once the player reaches ZXOutroPos during the outro. SkipOutro reads it to
    /// decide whether to still send the player there or only reset the animation to Idle.
    /// </summary>
    bool playerOnTeleportPosition;

    private void Start()
    {
        playerOnTeleportPosition = false;
        BossStage1Launched = false;
        BossStage2Launched = false;
        // The boss triggers stay inactive until an intro path opens the door, so the boss cannot
        // start early.
        TriggerBossStage1.gameObject.SetActive(false);
        TriggerBossStage2.gameObject.SetActive(false);
        AvatariTeleport.SetActive(false);
        BadbertDestroyed.gameObject.SetActive(false);
        AvatariMaskCabin.gameObject.SetActive(false);
        TransferArrowsA.gameObject.SetActive(false);
        TransferArrowsB.gameObject.SetActive(false);
        ZXTransfer.gameObject.SetActive(false);
        AvatariAttackAnimator.gameObject.SetActive(false);
        OutroDoorUp.gameObject.SetActive(true);
        OutroDoorBig.gameObject.SetActive(true);
        PrisonFieldEndAnimator.SetTrigger("Hidden");
        Norbert.transform.position = NorbertStart.transform.position;
        BossAppeared = false;
        DoorOpen = false;
        IntroLaunched = false;
        OutroLaunched = false;

        // The enumerator is created before the branch so that Update's intro-skip code has an
        // instance to stop.
        coroutineIntro = IntroAnimation();
        OutroSkipped = false;

        if (!Main.Get().LevelCutsceneWasPlayed)
        {
            // The flag is set before the intro runs, so any later Start that finds it already set
            // takes the shorter branch.
            Main.Get().LevelCutsceneWasPlayed = true;
            StartCoroutine(coroutineIntro);
            IntroLaunched = true;
        }

        //No, intro only one
        else
        {
            StartCoroutine(IntroShorterAnimation());
        }

    }

    // Update is called once per frame
    void Update () {
		// OutroLaunched prevents the outro from restarting on later frames while the trigger still
		// reads 1.
		if(TriggerOutro.TriggerState == 1 && !OutroLaunched && !Main.Get().Pause)
        {
            coroutineOutro = OutroAnimation();
            StartCoroutine(coroutineOutro);
            OutroLaunched = true;
        }

        // The outro skip runs once per outro. SkipOutro does not stop the outro coroutine, which
        // keeps running on its shortened 4-second dialog waits.
        if(Main.Get().BubbleManagerInstance.SkipAllPressed && OutroLaunched && !OutroSkipped)
        {
            Helper.Log("SKIPPING CUTSCENE");
            OutroSkipped = true;
            SkipOutro();
        }

        // The intro can only be skipped while the full intro was launched and before the outro
        // begins. IntroShorterAnimation never sets IntroLaunched, so it cannot be skipped.
        if (Main.Get().BubbleManagerInstance.SkipAllPressed && IntroLaunched && !OutroLaunched)
        {
            Helper.Log("SKIPPING CUTSCENE");
            if (coroutineIntro != null)
            {
                StopCoroutine(coroutineIntro);
                SkipIntro();
            }
        }

        if (TriggerBossStage1.TriggerState == 1 && !BossStage1Launched && !Main.Get().Pause)
        {

            corutineBossStage1 = BossStage1();
            StartCoroutine(corutineBossStage1);
            BossStage1Launched = true;
        }

        if(TriggerBossStage2.TriggerState == 1 && !BossStage2Launched && !Main.Get().Pause)
        {
            // If stage 2 triggers while the stage 1 timeline is still running, stage 1 is stopped
            // first so the two timelines cannot both switch movement stages.
            if(corutineBossStage1 != null)
            {
                StopCoroutine(corutineBossStage1);
            }

            corutineBossStage2 = BossStage2();
            StartCoroutine(corutineBossStage2);
            BossStage2Launched = true;
        }

    }

    private void DisableAllBossStages()
    {
        for(int i=0; i < BossMovementStages.Length; i++)
        {
            BossMovementStages[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Every stage is turned off first, then stage id is turned on. Only a positive time replaces
    /// that stage's TimeToReachPos. The default of -1, or zero, keeps the value already set on the
    /// component.
    /// </summary>
    private void ShowMovementStage(int id, float time = -1.0f)
    {
        DisableAllBossStages();
        if (time > 0)
        {
            BossMovementStages[id].TimeToReachPos = time;
        }
            BossMovementStages[id].gameObject.SetActive(true);
    }

    /// <summary>
    /// Timeline from the start: appear with stage 0 at 0s, gun shown at 3s, stage 1 over 15s from
    /// 4.5s, Stage2Appear at 19.5s, stage 2 at 20s, and stage 3 over 4s from 22s. The coroutine
    /// finishes at 26s and leaves stage 3 active.
    /// </summary>
    public IEnumerator BossStage1()
    {
        DisableAllBossStages();

        //First part
        BossAnimator.SetTrigger("Stage1Appear");
        ShowMovementStage(0);
        yield return new WaitForSeconds(3.0f);
        //Seconds 
        BossEnergyGunAnimator.SetTrigger("Show");
        yield return new WaitForSeconds(1.5f);

        ShowMovementStage(1, 15.0f);
        yield return new WaitForSeconds(15.0f);
        //Triger Stage2
        BossAnimator.SetTrigger("Stage2Appear");
        yield return new WaitForSeconds(0.5f);
        ShowMovementStage(2);

        yield return new WaitForSeconds(2.0f);
        ShowMovementStage(3, 4.0f);

        yield return new WaitForSeconds(4.0f);

        corutineBossStage1 = null;
    }
    public IEnumerator BossStage2()
    {
        // This snaps to stage 3 with a 0.1s travel time, so stage 2 starts from the same spot
        // whether or not stage 1 finished. Stage 4 begins 0.2s later, stage 5 runs over 8s from
        // 4.2s, and all stages are off at 12.7s.
        ShowMovementStage(3, 0.1f);
        yield return new WaitForSeconds(0.2f);

        BossAnimator.SetTrigger("Stage1Appear");
        ShowMovementStage(4);

        yield return new WaitForSeconds(4.0f);

        ShowMovementStage(5, 8);
        yield return new WaitForSeconds(8.5f);


        DisableAllBossStages();
        corutineBossStage2 = null;
    }

    public IEnumerator IntroAnimation()
    {
        Main.Get().BubbleManagerInstance.InitSkip();
        // Yielding null waits one frame after InitSkip before the player is shown and locked into
        // the cutscene.
        yield return null;

        Player.Get().ShowPlayer(true);
        Player.Get().PlayAnimTriggers(Player.AnimStates.FreeFall, true);
        Player.Get().FreezedTimer = true;
        Player.Get().Cutscene = true;

        Main.Get().BubbleManagerInstance.EnableButtonInfoText(4, "hintButton_skipDialog");

        yield return new WaitForSeconds(2.0f);

        Player.Get().SetGoToPosition(ZXIntroPosA.transform.position);
        yield return new WaitForSeconds(0.5f);

        //Dialog
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderIntro1-Norbert", Norbert.transform);
        // The dialog plays while the player walks toward ZXIntroPosA. The next wait then makes
        // sure the walk has also finished, whichever of the two ends first.
        yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);

        yield return new WaitUntil(() => Player.Get().GoToPositionIsSet() == false);

        //He does a small jump, arriba
        Player.Get().AddForce(Vector2.up * 9.0f, 0.1f, ForceField.Impact.InitialImpuls, 10);
        yield return new WaitForSeconds(0.5f);

        PrisonButton.SwitchLever();
        PrisonFieldStartAnimator.SetTrigger("Hide");

        yield return new WaitForSeconds(2.0f);
        //Dialog + Esperar cuando salga la burbuja informativa
        Norbert.WalkToPosition(NorbertLever.transform.position);
        Norbert.LookingAtPlayer = false;


        yield return new WaitForSeconds(1.0f);

        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderIntro2-Norbert", Norbert.transform);
        yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);

        // The lever animation waits until Norbert's walk set at the previous step has finished,
        // even if the dialog ended earlier.
        yield return new WaitUntil(() => Norbert.IsWalking == false);
        Norbert.NpcAnimator.SetTrigger("Lever");
        yield return new WaitForSeconds(0.1f);
        DoorButton.SwitchLever();
        PrisonDoorAnimator.SetTrigger("Open");
        // This is recorded right after the door opens so a later SkipIntro does not fire Open
        // again.
        DoorOpen = true;
        yield return new WaitForSeconds(1.0f);

        TriggerBossStage1.gameObject.SetActive(true);
        TriggerBossStage2.gameObject.SetActive(true);
        // This marks the triggers as enabled, so SkipIntro leaves them as they are.
        BossAppeared = true;

        // Control goes back to the player here, before the intro's last bubble and Norbert's run.
        // The rest of the coroutine plays while the player moves.
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Player.Get().Cutscene = false;
        Player.Get().FreezedTimer = false;
        Main.Get().BubbleManagerInstance.InitSkip(false);

        yield return new WaitForSeconds(0.2f);

        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderIntro3-Norbert", Norbert.transform);

        Norbert.NpcAnimator.SetTrigger("Surprise");
        yield return new WaitForSeconds(0.5f);
        NorbertRun.SetTrigger("Run");

        yield return new WaitForSeconds(2.0f);

       
        Main.Get().BubbleManagerInstance.HideBubble();
        yield return new WaitForSeconds(10.0f);
        // After a 10-second wait Norbert is placed at NorbertOutroPos. SkipIntro and
        // IntroShorterAnimation put him there at once.
        Norbert.transform.position = NorbertOutroPos.transform.position;

        coroutineIntro = null;
    }

    /// <summary>
    /// This is called before each outro bubble. CanSkip is switched back on unless the outro has
    /// already been skipped, in which case it is forced off.
    /// </summary>
    private void SetSkip()
    {
        if (OutroSkipped)
        {
            Main.Get().BubbleManagerInstance.CanSkip = false;
            return;
        }
        Main.Get().BubbleManagerInstance.CanSkip = true;
    }
    public IEnumerator OutroAnimation()
    {
        Main.Get().BubbleManagerInstance.InitSkip();

        Player.Get().FreezedTimer = true;

        Player.Get().Cutscene = true;
        // The player and Norbert head to their teleport spots at the same time. The camera stops
        // using its bounding box and follows CameraOutroPos, given 4.0.
        Player.Get().SetGoToPosition(ZXOutroPos.transform.position);
        Norbert.WalkToPosition(NorbertOutroTeleportPos.transform.position);

        Main.Get().MainCamera.UseCameraBoundingBox = false;
        Main.Get().MainCamera.SetObjectToFollow(CameraOutroPos, 4.0f);
        Main.Get().BubbleManagerInstance.EnableButtonInfoText(4, "hintButton_skipDialog");

        yield return new WaitUntil(() => Player.Get().GoToPositionIsSet() == false);
        playerOnTeleportPosition = true;

        yield return new WaitUntil(() => Norbert.IsWalking == false);

        // Once both have arrived, the player is snapped exactly onto ZXOutroPos and set to Idle.
        Player.Get().TeleportPlayerToNewPos(ZXOutroPos.transform.position);
        Player.Get().PlayerAnimator.SetTrigger("Idle");

        yield return new WaitForSeconds(0.5f);
        Norbert.gameObject.SetActive(false);

        TeleportNorbertEnd.SetTrigger("NorbertOut");
        yield return new WaitForSeconds(1.0f);
        PrisonFieldEndAnimator.SetTrigger("Show");

        MusicJukebox.Get().PlayMusic(6, 0.0f, false);

        // SwitchPosition alternates true and false at 0.5s, 0.3s, 0.2s and 0.2s gaps, ending on
        // true.
        Player.Get().SwitchPosition(true);
        yield return new WaitForSeconds(0.5f);
        Player.Get().SwitchPosition(false);

        yield return new WaitForSeconds(0.3f);
        Player.Get().SwitchPosition(true);

        yield return new WaitForSeconds(0.2f);
        Player.Get().SwitchPosition(false);

        yield return new WaitForSeconds(0.2f);
        Player.Get().SwitchPosition(true);

        BadbertMoveToTheRoom.SetActive(true);

        yield return new WaitForSeconds(2.0f);

        SetSkip();
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro1-Badbert", BadbertBubblePos.transform);

        // Every dialog step in the outro follows this pattern. When skipped, the bubble is still
        // shown but the coroutine moves on after 4 seconds instead of waiting for the text to
        // close.
        if (OutroSkipped)
        {
            yield return new WaitForSeconds(4.0f);
        }
        else
        {
            yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);
        }
  
        TV1Animator.SetTrigger("ShowTv");
        yield return new WaitForSeconds(0.5f);
        TV2Animator.SetTrigger("ShowTv");

        TVNorbert.SetTrigger("Shock");
        SetSkip();
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro2-Norbert", TVNorbert.transform);

        if (OutroSkipped)
        {
            yield return new WaitForSeconds(4.0f);
        }
        else
        {
            yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);
        }

        SetSkip();
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro3-Badbert", BadbertBubblePos.transform);

        if (OutroSkipped)
        {
            yield return new WaitForSeconds(4.0f);
        }
        else
        {
            yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);
        }
        BadbertMoveToAttack.SetActive(true);

        // Setting a positive X scale and later -1 X scale mirrors the flying machine horizontally,
        // which turns it to face the other way.
        BadbertFlyingMachine.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        yield return new WaitForSeconds(0.5f);
        OutroDoorUp.SetTrigger("Open");
        yield return new WaitForSeconds(1.0f);
        AvatariTransferAnimator.SetTrigger("Show");

        yield return new WaitForSeconds(0.5f);
        BadbertFlyingMachine.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);

        SetSkip();
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro4-Badbert", BadbertBubblePos.transform);

        if (OutroSkipped)
        {
            yield return new WaitForSeconds(4.0f);
        }
        else
        {
            yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);
        }

        TransferArrowsA.gameObject.SetActive(true);
        TransferArrowsB.gameObject.SetActive(true);
        ZXTransfer.gameObject.SetActive(true);

        // The player is hidden during the transfer, while ZXTransfer and the arrows play. The
        // player is shown again after TransferEnd.
        Player.Get().ShowPlayer(false);
        AvatariTransferAnimator.SetTrigger("Transfer");
        TransferArrowsA.SetTrigger("On");
        TransferArrowsB.SetTrigger("On");

        SetSkip();
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro5-Badbert", BadbertBubblePos.transform);

        if (OutroSkipped)
        {
            yield return new WaitForSeconds(4.0f);
        }
        else
        {
            yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);
        }
     
        TransferArrowsA.SetTrigger("Off");
        TransferArrowsB.SetTrigger("Off");
        AvatariTransferAnimator.SetTrigger("TransferEnd");
        ZXTransfer.gameObject.SetActive(false);

        Player.Get().ShowPlayer(true);
        yield return new WaitForSeconds(0.5f);

        TransferArrowsA.gameObject.SetActive(false);
        TransferArrowsB.gameObject.SetActive(false);

        SetSkip();
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro6-Badbert", BadbertBubblePos.transform);

        if (OutroSkipped)
        {
            yield return new WaitForSeconds(4.0f);
        }
        else
        {
            yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);
        }
    
        AvatariTransferAnimator.SetTrigger("BlocatorStart");
        yield return new WaitForSeconds(1.0f);
        OutroDoorBig.SetTrigger("Open");
        yield return new WaitForSeconds(0.9f);

        AvatariMaskCabin.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.6f);

        AvatariTransferAnimator.SetTrigger("BlocatorEnd");

       
        yield return new WaitForSeconds(1.75f);

        // The masked model is replaced by the attack animator object, which Start had deactivated.
        AvatariWithMask.SetActive(false);
        AvatariAttackAnimator.gameObject.SetActive(true);

        SetSkip();
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro7-Badbert", BadbertBubblePos.transform);

        if (OutroSkipped)
        {
            yield return new WaitForSeconds(4.0f);
        }
        else
        {
            yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);
        }

        AvatariAttackAnimator.gameObject.SetActive(true);
        AvatariAttackAnimator.SetTrigger("GotoIdle");
        yield return new WaitForSeconds(1.0f);

        SetSkip();
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro8-Badbert", BadbertBubblePos.transform);

        if (OutroSkipped)
        {
            yield return new WaitForSeconds(4.0f);
        }
        else
        {
            yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);
        }
        TVEmily.SetTrigger("Shocked");
        SetSkip();
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro9-Emily", TVEmily.transform);

        if (OutroSkipped)
        {
            yield return new WaitForSeconds(4.0f);
        }
        else
        {
            yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);
        }

        SetSkip();
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro10-Badbert", BadbertBubblePos.transform);

        if (OutroSkipped)
        {
            yield return new WaitForSeconds(4.0f);
        }
        else
        {
            yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);
        }

        SetSkip();
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro11-Badbert", BadbertBubblePos.transform);

        if (OutroSkipped)
        {
            yield return new WaitForSeconds(4.0f);
        }
        else
        {
            yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);
        }

        // Skipping is disabled for this bubble. The coroutine always waits a fixed 2 seconds and
        // then hides the bubble itself, whether or not the outro was skipped.
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro12-Avatari", AvatariBubblePos.transform, true, false, 2, true);

        yield return new WaitForSeconds(2.0f);
        Main.Get().BubbleManagerInstance.HideBubble();
        yield return new WaitForSeconds(0.5f);
        AvatariAttackAnimator.SetTrigger("Attack");

        yield return new WaitForSeconds(0.45f);
        // The destroyed version is shown 0.45s after the Attack trigger, and the intact flying
        // machine is hidden at the same moment.
        BadbertDestroyed.gameObject.SetActive(true);
        BadbertFlyingMachine.SetActive(false);
        yield return new WaitForSeconds(2.0f);

        SetSkip();
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro13-Avatari", AvatariBubblePos.transform);

        if (OutroSkipped)
        {
            yield return new WaitForSeconds(4.0f);
        }
        else
        {
            yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);
        }

        AvatariTeleport.SetActive(true);
        AvatariAttackAnimator.gameObject.SetActive(false);

        yield return new WaitForSeconds(3.0f);
        SetSkip();
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro13-Badbert", BadbertFloorBubblePos.transform);
        if (OutroSkipped)
        {
            yield return new WaitForSeconds(4.0f);
        }
        else
        {
            yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);
        }
      
        SetSkip();
        Main.Get().BubbleManagerInstance.ShowBubbleID("SpiderOutro14-Badbert", BadbertFloorBubblePos.transform);

        if (OutroSkipped)
        {
            yield return new WaitForSeconds(4.0f);
        }
        else
        {
            yield return new WaitUntil(() => Main.Get().BubbleManagerInstance.TextShown == false);
        }

        // EndLevel runs here only on the unskipped path, because SkipOutro has already called it
        // when the outro was skipped.
        if (!OutroSkipped)
        {
            Main.Get().BubbleManagerInstance.DisableButtonInfo();
            Main.Get().CancelWasPressed = false;
            Player.Get().EndLevel(false);
            Player.Get().ShowPlayer(true);
        }

       
        Main.Get().BubbleManagerInstance.HideBubble();

        coroutineOutro = null;
    }

    /// <summary>
    /// This puts the scene into the state the full intro would have left. It releases the player,
    /// returns the camera to the player with its bounding box, and places Norbert and the player at
    /// their positions. It then opens the door and enables the boss triggers only if the intro had
    /// not done so yet.
    /// </summary>
    void SkipIntro()
    {
        Main.Get().BubbleManagerInstance.HideBubble();
        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Player.Get().Cutscene = false;
        Player.Get().FreezedTimer = false;
        Main.Get().BubbleManagerInstance.InitSkip(false);

        Main.Get().MainCamera.SetObjectToFollow(Player.Get().CameraFollowPlayer, 0.5f);
        Main.Get().MainCamera.ExactPosition = false;
        Main.Get().MainCamera.UseCameraBoundingBox = true;
        Player.Get().ShowPlayer(true);
        Norbert.StopWalking();
        Norbert.transform.position = NorbertOutroPos.transform.position;
        // The player is teleported instead of walked so the skip takes effect at once, wherever
        // the intro was stopped.
        Player.Get().TeleportPlayerToNewPos(ZXIntroPosA.transform.position);

        PrisonFieldStartAnimator.SetTrigger("Hidden");

        if (!DoorOpen) PrisonDoorAnimator.SetTrigger("Open");

        if (!BossAppeared)
        {
            TriggerBossStage1.gameObject.SetActive(true);
            TriggerBossStage2.gameObject.SetActive(true);
        }
            

    }

    /// <summary>
    /// Runs when the intro was already played before. The player is locked for 1 second while the
    /// camera and positions are set, then the door opens, the boss triggers are enabled and control
    /// is returned.
    /// </summary>
    public IEnumerator IntroShorterAnimation()
    {
        Player.Get().FreezedTimer = true;
        Player.Get().Cutscene = true;

        Main.Get().MainCamera.SetObjectToFollow(Player.Get().CameraFollowPlayer, 0.5f);
        Main.Get().MainCamera.ExactPosition = false;
        Main.Get().MainCamera.UseCameraBoundingBox = true;
        Player.Get().ShowPlayer(true);
        Norbert.transform.position = NorbertOutroPos.transform.position;
        Player.Get().TeleportPlayerToNewPos(ZXIntroPosA.transform.position);

        PrisonFieldStartAnimator.SetTrigger("Hidden");
        yield return new WaitForSeconds(1.0f);
        PrisonDoorAnimator.SetTrigger("Open");

        TriggerBossStage1.gameObject.SetActive(true);
        TriggerBossStage2.gameObject.SetActive(true);

        Player.Get().Cutscene = false;
        Player.Get().FreezedTimer = false;
    }

    /// <summary>
    /// Unlike SkipIntro, this keeps Cutscene and FreezedTimer on, so the player stays locked while
    /// the shortened outro plays on.
    /// </summary>
    void SkipOutro()
    {
        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Player.Get().Cutscene = true;
        Player.Get().FreezedTimer = true;
        Main.Get().BubbleManagerInstance.InitSkip(false);
        Main.Get().BubbleManagerInstance.HideBubble();

        //Stop Cutscene
        if(coroutineOutro != null)
        {
            Player.Get().EndLevel(false);
            Player.Get().ShowPlayer(true);
            if (!playerOnTeleportPosition)
            {
                Player.Get().SetGoToPosition(ZXOutroPos.transform.position);
            }
            else
            {
                Player.Get().PlayerAnimator.SetTrigger("Idle");
            }


        }
        

    }
}
