/*
 * Drives the final boss level from arrival to credits. Start resets the scene objects and launches
 * Intro, one long coroutine that runs three button-platform phases, a capture scene and a laser
 * phase, then ends the level. Each frame, Update polls trigger zones to start dialogue cutscenes A
 * and B and the closing cutscene, turns on the machine guns and lasers once, and refreshes the
 * energy-path animators. ActivePhasePlatformsAndObjects holds the indices in play, so the
 * platform, defender and energy-path arrays are indexed in parallel. The bubble manager's skip
 * flag can cut the closing cutscene short, jumping straight to its final state and the credits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Every array indexed through ActivePhasePlatformsAndObjects (BossPlatforms, BossDeffenders,
/// EnergyPathsBackground, EnergyPathsActivation) needs at least six entries, because the third
/// phase uses indices 0 to 5. BottomPlatforms needs at least five, since indices 0 to 4 are used.
/// CrystalHits must be at least as long as AttackingCrystals, because it is looped over with that
/// array's length.
/// </summary>
public class Sequence_Outro : MonoBehaviour
{
    //Auto
    public GameObject ZXIntroPos;

    //References
    public GameObject   CameraRegionStage1;

    public GameObject ShowOutroA;
    public GameObject ShowOutroB;
    public GameObject ShowOutroC;

    public TriggerOutput CutsceneATrigger;
    public TriggerOutput CutsceneBTrigger;
    public TriggerOutput CutsceneCTrigger;
    public Animator      CameraPos;
    public Animator      CameraFade;
    public Animator      BigDoorAnimator;
    public Animator      AvatariOutroAnimator;
    public Animator      EnergyAnimator;
    public Animator      EnergyTransferAnimator;
    public GameObject    StarsParticle;
    public GameObject    MoveCameraScript;
    public GameObject    MoveCameraEarth;
    public GameObject    MoveCameraDown;
    public GameObject    Distortion;
    public Animator      ZXOutroAnimator;
    public Animator      ZXBubble;
    public GameObject OutroTvNorbert;
    public GameObject OutroTvEmily;
    public GameObject OutroTvBadbert;
    public Animator   NorbertInTVAnimator;
    public Animator   EmilyInTVAnimator;
    public Animator   BadbertInTVAnimator;

    //Auto
    private IEnumerator coroutineOutro;
    /// <summary>
    /// One-shot guards so that each cutscene trigger starts its coroutine at most once, even though
    /// Update keeps seeing the trigger's state as 1 on later frames.
    /// </summary>
    private bool        OutroAWasLaunched;
    private bool        OutroBWasLaunched;
    private bool        OutroCWasLaunched;

    /// <summary>
    /// A pair of objects whose activation plays a bottom platform's appear or disappear animation;
    /// Intro only ever calls SetActive(true) on them.
    /// </summary>
    [Serializable]
    public class BottomPlatform
    {
        public GameObject ShowAnimation;
        public GameObject HideAnimation;
    }

    public FinalBossPlatformsWithButtons[] BossPlatforms;
    public FinalBossDefender[] BossDeffenders;
    public GameObject JumpPointCentralUp;
    public GameObject JumpPointCentralDown;
    public GameObject JumpPointsSideUp;
    public GameObject JumpPointsSideDown;
    public GameObject JumpPointsSideOriginal;
    public GameObject RotatorReset;
    public GameObject RotatorStep10;
    public GameObject Rotator360;
    public GameObject RotatorAttack;
    public GameObject RotatorElectricityAttack;
    public GameObject RotatorScaleUp;
    public GameObject RotatorScaleDown;
    public BottomPlatform [] BottomPlatforms;
    public Animator ZXCatched;
    public GameObject ZXMoveToCatched;
    public GameObject ZXOutOfTheScreen;
    public GameObject ZXOutOfTheScreenOutro;
    public GameObject AvatariParticles;
    public GameObject AvatariGlowBehind;
    public GameObject AvatariGlowAttack;
    public GameObject AvatariBubblePos;

    public GameObject BossStageOneObjects;
    public GameObject BossStageOneTilemap;
    public GameObject BossStageTwoObjects;
    public GameObject BossStageTwoTilemap;

    public FinalBossDangerZones[] DangerZones;
    public FinalBossDangerZones[] LaserPhases;

    public TriggerStayFiller[] TriggersToFill;

    public Animator[] EnergyPathsBackground;
    public Animator[] EnergyPathsActivation;
    public GameObject ParticleHitAvatari;
    public Animator AvatariPhaseA;
    public Animator CrystalsAttackWhole;
    public Animator[] AttackingCrystals;
    public Animator[] CrystalHits;

    public GameObject LaserPhasesParent;

    public GameObject MachineGuns;
    public GameObject EndHitParticle;


    public GameObject SecondPhaseDistortions;
    public GameObject AvatariFlyIn;
    public Animator EmilyHologram;

    public TriggerOutput StartPhase2;
    /// <summary>
    /// Keeps the machine guns and lasers from being switched on more than once.
    /// </summary>
    private bool Phase2Started;
    /// <summary>
    /// While true, Update copies each active platform's button state to its energy path every
    /// frame. Only PhaseObjectsVisibility sets it to true, and that happens after
    /// ActivePhasePlatformsAndObjects has been assigned, so the per-frame call cannot reach a null
    /// array before Intro sets it.
    /// </summary>
    private bool PathCanBeSwitched;

    public GameObject ArrivalSound;

    //AUTO
    private int[] ActivePhasePlatformsAndObjects;

    /// <summary>
    /// Puts the scene into its stage-one state: phase-two objects, lasers, guns, TV screens, the
    /// captured-ZX double and end particles start hidden, so Intro can reveal each at its own step.
    /// </summary>
    private void Start()
    {
        StartPhase2.gameObject.SetActive(false);
        MachineGuns.SetActive(false);
        LaserPhasesParent.SetActive(false);

        OutroTvNorbert.SetActive(false);
        OutroTvEmily.SetActive(false);
        OutroTvBadbert.SetActive(false);
        BossStageOneObjects.SetActive(true);
        BossStageOneTilemap.SetActive(true);
        BossStageTwoObjects.SetActive(false);
        BossStageTwoTilemap.SetActive(false);
        SecondPhaseDistortions.SetActive(false);

        ZXCatched.gameObject.SetActive(false);
        AvatariParticles.SetActive(false);

        BigDoorAnimator.gameObject.SetActive(true);
        StarsParticle.SetActive(false);
        EndHitParticle.SetActive(false);

        StartCoroutine(Intro());
    }

    /// <summary>
    /// Keeps the handle to the coroutine in coroutineOutro so a later skip can stop this exact
    /// instance, and sets the launch guard so Update does not start a second copy.
    /// </summary>
    public void LaunchOutro()
    {
        Helper.Log("STARTING CUTSCENE C");
        coroutineOutro   = OutroAnimation();
        StartCoroutine(coroutineOutro);
        OutroCWasLaunched = true;
    }

    /// <summary>
    /// Cutscenes A, B and C start only while the game is not paused. A trigger that fires during a
    /// pause is picked up on the first unpaused frame, because the guard flag is still false.
    /// </summary>
    private void Update()
    {
        //Launch Animation
        if (CutsceneCTrigger.TriggerState == 1 && !OutroCWasLaunched && !Main.Get().Pause)
        {
            LaunchOutro();
        }

        //Skip
        //Skip Pressed?
        if (Main.Get().BubbleManagerInstance.SkipAllPressed)
        {
            Helper.Log("SKIPPING CUTSCENE C");
            //if it's playing right now, cancel the coroutine and skip
            if (coroutineOutro != null)
            {
                StopCoroutine(coroutineOutro);
                coroutineOutro = null;
                SkipOutro();
            }
        }

        if(CutsceneATrigger.TriggerState == 1 && !OutroAWasLaunched && !Main.Get().Pause)
        {
            Helper.Log("STARTING CUTSCENE A");
            StartCoroutine(OutroAnimationA());
            OutroAWasLaunched = true;
        }

        if (CutsceneBTrigger.TriggerState == 1 && !OutroBWasLaunched && !Main.Get().Pause)
        {
            Helper.Log("STARTING CUTSCENE A");
            StartCoroutine(OutroAnimationB());
            OutroBWasLaunched = true;
        }

        // This only runs once Intro has activated StartPhase2 after the capture scene, because
        // activeInHierarchy is checked. The lasers fire only after this has happened, since Intro
        // cycles LaserPhases only while LaserPhasesParent is active.
        if(StartPhase2.TriggerState == 0 && !Phase2Started && StartPhase2.gameObject.activeInHierarchy)
        {
            Phase2Started = true;
            MachineGuns.SetActive(true);
            LaserPhasesParent.SetActive(true);
        }
        // Runs every frame, but returns at once unless PathCanBeSwitched is true or a forced state
        // is passed.
        SwitchPaths();

    }

    /// <summary>
    /// With force set, it writes forceState to every active energy path, whatever the buttons show;
    /// HitAvatari uses this to light all paths (1) and then clear them (0). Without force, each
    /// active path shows 1 while its platform's button is pressed and 0 otherwise. For example,
    /// with active indices {1,2,4,5} and only platform 4 pressed, path 4 gets 1 and paths 1, 2 and
    /// 5 get 0.
    /// </summary>
    void SwitchPaths(bool force = false, int forceState = 0)
    {
        if (force)
        {
            for (int i = 0; i < ActivePhasePlatformsAndObjects.Length; i++)
            {
                EnergyPathsActivation[ActivePhasePlatformsAndObjects[i]].SetInteger("State", forceState);
            }
            return;
        }

        // HitAvatari clears this flag before forcing the paths, so the per-frame refresh cannot
        // overwrite the forced state while the hit plays.
        if (!PathCanBeSwitched)
            return;
        
        for (int i = 0; i < ActivePhasePlatformsAndObjects.Length; i++)
        {
            if (BossPlatforms[ActivePhasePlatformsAndObjects[i]].IsButtonPressed())
            {
                EnergyPathsActivation[ActivePhasePlatformsAndObjects[i]].SetInteger("State", 1);
            }
            else
            {
                EnergyPathsActivation[ActivePhasePlatformsAndObjects[i]].SetInteger("State", 0);
            }
        }
    }

    /// <summary>
    /// Applies the same change to every active index. platformsVisibility and defendersVisibility
    /// pick which groups are affected, and active picks show or hide. Showing platforms also sets
    /// the background path to state 1 and allows path switching. Hiding them sets state 0 and stops
    /// switching. Passing false for both groups changes nothing.
    /// </summary>
    void PhaseObjectsVisibility(bool active, bool platformsVisibility, bool defendersVisibility)
    {
        for (int i = 0; i < ActivePhasePlatformsAndObjects.Length; i++)
        {
            if (active)
            {
                if (platformsVisibility)
                {
                    BossPlatforms[ActivePhasePlatformsAndObjects[i]].Show();

                    EnergyPathsBackground[ActivePhasePlatformsAndObjects[i]].SetBool("Background", true);
                    EnergyPathsBackground[ActivePhasePlatformsAndObjects[i]].SetInteger("State", 1);

                    PathCanBeSwitched = true;
                }

                if (defendersVisibility)
                {
                    BossDeffenders[ActivePhasePlatformsAndObjects[i]].Show();
                }
            }
            else
            {
                if (platformsVisibility)
                {
                    BossPlatforms[ActivePhasePlatformsAndObjects[i]].Hide();

                    // The Background bool is set to true when hiding as well as when showing; only
                    // the State integer tells the two cases apart.
                    EnergyPathsBackground[ActivePhasePlatformsAndObjects[i]].SetBool("Background", true);
                    EnergyPathsBackground[ActivePhasePlatformsAndObjects[i]].SetInteger("State", 0);

                    PathCanBeSwitched = false;
                }

                if (defendersVisibility)
                {
                    BossDeffenders[ActivePhasePlatformsAndObjects[i]].Hide();
                }
            }
        }
    }

    /// <summary>
    /// True only when every active platform's button is pressed at once; one unpressed platform
    /// makes it false. With an empty index array it returns true.
    /// </summary>
    bool ButtonsPressed()
    {
        for (int i = 0; i < ActivePhasePlatformsAndObjects.Length; i++)
        {
            if(!BossPlatforms[ActivePhasePlatformsAndObjects[i]].IsButtonPressed())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// True only when every TriggerStayFiller reports filled. An empty TriggersToFill array ends
    /// the laser phase on its first check.
    /// </summary>
    bool TriggersFilled()
    {
        for (int i = 0; i < TriggersToFill.Length; i++)
        {
            if (!TriggersToFill[i].IsFilled())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Set for the length of HitAvatari; Intro waits for it to go false before moving to the next
    /// step.
    /// </summary>
    private bool AvatariBeingHit;

    /// <summary>
    /// Lights all active energy paths for about 3.5 seconds: the hit particle plays, and after 2.5
    /// s the camera shakes and the boss animator gets its Hit trigger; 1 s later the paths are
    /// cleared. PathCanBeSwitched is left false afterwards, so the paths stay dark until the next
    /// PhaseObjectsVisibility call that shows platforms.
    /// </summary>
    public IEnumerator HitAvatari()
    {
        AvatariBeingHit = true;
        PathCanBeSwitched = false;
        SwitchPaths(true, 1);

        ParticleHitAvatari.SetActive(true);
        yield return new WaitForSeconds(2.5f);
        Main.Get().MainCamera.ShakeCamera(20,false, true);
        AvatariPhaseA.SetTrigger("Hit");
        yield return new WaitForSeconds(1);
        SwitchPaths(true, 0);
        AvatariBeingHit = false;

    }

    /// <summary>
    /// Runs the whole boss fight as one sequence. It covers the arrival, phase one on platforms
    /// {0,3}, phase two on {1,2,4,5} and phase three on all six, each ending in a hit on the boss.
    /// Then come the capture cutscene, the energy-form phase with cycling lasers until every fill
    /// trigger is full, and finally EndLevel. Each phase waits on the frame loop, so timing depends
    /// on yields and Time.deltaTime.
    /// </summary>
    public IEnumerator Intro()
    {
        //Auto
        bool debug = false;
        bool skip = false;

        // With debug set, every fill trigger needs only 1 unit of TimeToFill, which shortens the
        // final phase.
        if(debug)
        {
            for (int i = 0; i < TriggersToFill.Length; i++)
            {
                TriggersToFill[i].TimeToFill = 1;
            }
        }

        // With skip set, it waits one second, hides both boss stages, ends the level and stops the
        // coroutines started by this component.
        if(skip)
        {
            yield return new WaitForSeconds(1);
            BossStageOneObjects.SetActive(false);
            BossStageOneTilemap.SetActive(false);
            BossStageTwoObjects.SetActive(false);
            BossStageTwoTilemap.SetActive(false);
            Player.Get().EndLevel(false);
            StopAllCoroutines();
        }

        //ON JUMP CONTROL
        float activeFiringTime = -1;
        // activeFiringTime, activeGun and gunSequenceTime drive the timed firing loops below. Time
        // builds up per frame, and each time it passes gunSequenceTime one shot fires and the
        // period is subtracted, so any extra time carries over: 3.02 s becomes 0.02 s.
        int activeGun = 0;
        int gunSequenceTime = 2;

        // Locks the player and timer for the walk-in. The camera follows the player inside the
        // stage bounding box.
        Player.Get().FreezedTimer               = true;
        Player.Get().Cutscene                   = true;
        Main.Get().MainCamera.SetObjectToFollow(Player.Get().CameraFollowPlayer, 0.5f);
        Main.Get().MainCamera.ExactPosition     = false;
        Main.Get().MainCamera.UseCameraBoundingBox = true;
        Player.Get().ShowPlayer(true, true);
        CameraRegionStage1.gameObject.SetActive(true);

        Player.Get().SetGoToPosition(ZXIntroPos.transform.position);
        yield return new WaitForSeconds(1.0f);
        ArrivalSound.SetActive(true);
        // The normal start plays the boss's arrival dialogue alongside this sequence, sets the
        // phase-one indices {0,3}, and shows only the defenders. Platforms appear later, after the
        // player regains control. The debug start loads all six indices, hides platforms and
        // defenders, and skips straight to the capture scene.
        if (!debug)
        {
            StartCoroutine(OutroAnimationA());
            ActivePhasePlatformsAndObjects = new int[] { 0, 3 };
            yield return new WaitForSeconds(4f);
            Rotator360.SetActive(true);
            PhaseObjectsVisibility(true, false, true);
        }
        else
        {
            ActivePhasePlatformsAndObjects = new int[] { 0, 1, 2, 3, 4, 5 };
            PhaseObjectsVisibility(false, true, true);
            JumpPointsSideDown.SetActive(true);
        }

        // Waits until the player has finished walking to ZXIntroPos before giving back control.
        yield return new WaitUntil(() => !Player.Get().GoToPositionIsSet());

        Player.Get().Cutscene           = false;
        Player.Get().FreezedTimer       = false;
        yield return new WaitForSeconds(1.0f);


        //------------------------------------------------------
        //FIRST PHASE--------------------------------------------
        //------------------------------------------------------

        bool canStartNextPhase;
        if (!debug)//Normal Start
        { 
            // Phase one has no firing loop. The player only has to press both buttons on platforms
            // 0 and 3, which is checked once per frame.
            canStartNextPhase = false;
            PhaseObjectsVisibility(true, true, false);
            while (!canStartNextPhase)
            {
                if (ButtonsPressed())
                {
                    canStartNextPhase = true;
                }
                yield return null;
            }

            StartCoroutine(HitAvatari());
            yield return new WaitUntil(() => !AvatariBeingHit);
            yield return new WaitForSeconds(1f);

            PhaseObjectsVisibility(false, true, false);

            //Launch A1 deffenders
            for (int i = 0; i < 9; i++)
            {
                BossDeffenders[0].Fire();
                BossDeffenders[3].Fire();
                yield return new WaitForSeconds(0.1f);
                RotatorStep10.SetActive(true);
                yield return new WaitForSeconds(1f);
            }

            yield return new WaitForSeconds(0.5f);
            PhaseObjectsVisibility(false, false, true);
            yield return new WaitForSeconds(1.0f);
            RotatorReset.SetActive(true);
            yield return new WaitForSeconds(0.2f);

            //------------------------------------------------------
            //PHASE 2--------------------------------------------
            //------------------------------------------------------

            canStartNextPhase = false;
            BottomPlatforms[2].HideAnimation.SetActive(true);

            
            yield return new WaitForSeconds(2f);
            Rotator360.SetActive(true);

            // Phase two. The loop below checks the buttons before its yield, so firing can still
            // happen in the frame the phase ends.
            ActivePhasePlatformsAndObjects = new int[] { 1, 2, 4, 5 };
            PhaseObjectsVisibility(true, true, true);

            // Starting the timer at -1 with a 3 s period delays the first shot to 4 s. activeGun
            // goes up before firing, so the order is defender 2, 4, 5, then 1 (index 0 after the
            // wrap), and it repeats.
            activeFiringTime = -1;
            activeGun = 0;
            gunSequenceTime = 3;
            while (!canStartNextPhase)
            {
                if (ButtonsPressed())
                {
                    canStartNextPhase = true;
                }
                
                yield return null;

                activeFiringTime += Time.deltaTime;
                if (activeFiringTime > gunSequenceTime)
                {
                    activeFiringTime -= gunSequenceTime;
                    activeGun++;
                    if (activeGun > ActivePhasePlatformsAndObjects.Length - 1)
                    {
                        activeGun = 0;
                    }
                    BossDeffenders[ActivePhasePlatformsAndObjects[activeGun]].Fire();
                }
            }


            StartCoroutine(HitAvatari());
            yield return new WaitUntil(() => !AvatariBeingHit);
            PhaseObjectsVisibility(false, true, false);
            // Swaps the bottom floor layout: platforms 0 and 4 appear, and 1 and 3 disappear 2 s
            // later as the rotator attacks.
            BottomPlatforms[0].ShowAnimation.SetActive(true);
            BottomPlatforms[4].ShowAnimation.SetActive(true);
            yield return new WaitForSeconds(2.0f);
            RotatorAttack.SetActive(true);
            BottomPlatforms[1].HideAnimation.SetActive(true);
            BottomPlatforms[3].HideAnimation.SetActive(true);

            activeGun = 0;
            // Ten aimed shots, one per second, rotating through the four active defenders from the
            // second index, just as the timed loop does.
            for (int i = 0; i < 10; i++)
            {
                yield return new WaitForSeconds(1f);
                activeGun++;
                if (activeGun > ActivePhasePlatformsAndObjects.Length - 1)
                {
                    activeGun = 0;
                }
                BossDeffenders[ActivePhasePlatformsAndObjects[activeGun]].FireAtPlayer();
            }

            yield return new WaitForSeconds(3);

            JumpPointCentralUp.SetActive(true);

            BottomPlatforms[1].ShowAnimation.SetActive(true);
            BottomPlatforms[2].ShowAnimation.SetActive(true);
            BottomPlatforms[3].ShowAnimation.SetActive(true);

            PhaseObjectsVisibility(false, false, true);
            yield return new WaitForSeconds(1f);
            JumpPointsSideUp.SetActive(true);
            yield return new WaitForSeconds(1);

            //-----------------------------
            canStartNextPhase = false;

            BottomPlatforms[0].HideAnimation.SetActive(true);
            BottomPlatforms[4].HideAnimation.SetActive(true);

            yield return new WaitForSeconds(1);
            Rotator360.SetActive(true);

            // Phase three uses all six indices. A timer start of -2 with a 2 s period again delays
            // the first aimed shot to 4 s, starting with defender index 1.
            ActivePhasePlatformsAndObjects = new int[] { 0, 1, 2, 3, 4, 5 };
            PhaseObjectsVisibility(true, true, true);

            activeFiringTime    = -2;
            gunSequenceTime     = 2;
            activeGun = 0;
            while (!canStartNextPhase)
            {
                if (ButtonsPressed())
                {
                    canStartNextPhase = true;
                }

                yield return null;

                activeFiringTime += Time.deltaTime;
                if (activeFiringTime > gunSequenceTime)
                {
                    activeFiringTime -= gunSequenceTime;
                    activeGun++;
                    if (activeGun > ActivePhasePlatformsAndObjects.Length - 1)
                    {
                        activeGun = 0;
                    }
                    BossDeffenders[ActivePhasePlatformsAndObjects[activeGun]].FireAtPlayer();
                }
            }

            
            StartCoroutine(HitAvatari());
            yield return new WaitUntil(() => !AvatariBeingHit);
            JumpPointsSideOriginal.SetActive(true);
            yield return new WaitForSeconds(2f);
            PhaseObjectsVisibility(false, true, false);
            RotatorElectricityAttack.SetActive(true);
            RotatorScaleUp.SetActive(true);

            yield return new WaitForSeconds(2f);

            // Switches each defender's energy on with a 0.2 s stagger, holds for 10 s, then
            // removes them in the same staggered order.
            for(int i = 0; i < ActivePhasePlatformsAndObjects.Length; i++)
            {
                BossDeffenders[ActivePhasePlatformsAndObjects[i]].ShowEnergy();
                
                yield return new WaitForSeconds(0.2f);
            }

            yield return new WaitForSeconds(10f);

            for (int i = 0; i < ActivePhasePlatformsAndObjects.Length; i++)
            {
                BossDeffenders[ActivePhasePlatformsAndObjects[i]].HideEnergy();
                BossDeffenders[ActivePhasePlatformsAndObjects[i]].Hide();
                yield return new WaitForSeconds(0.2f);
            }
        }

        //SKIP TO CATCH
        Player.Get().FreezedTimer = true;
        Player.Get().Cutscene = true;
        MachineGuns.SetActive(false);
        AvatariGlowBehind.SetActive(true);

        ZXCatched.gameObject.SetActive(true);
        ZXCatched.transform.position = Player.Get().PlayerAnimator.transform.position;

        // The camera is fetched from Camera.main here, while other steps use
        // Main.Get().MainCamera.
        Camera.main.GetComponent<CameraMovement>().SetObjectToFollow(ZXCatched.gameObject, 0.5f);

        Player.Get().PlayerAnimator.gameObject.layer = 21;

        Player.Get().TeleportPlayerToNewPos(ZXOutOfTheScreen.transform.position);
        Player.Get().joypad = Vector2.zero;

        ZXMoveToCatched.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        AvatariPhaseA.SetTrigger("Catch");
        yield return new WaitForSeconds(0.2f);
        AvatariParticles.SetActive(true);
        yield return new WaitForSeconds(0.5f);

        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.ShowBubbleID("FF3-Avatari", AvatariBubblePos.transform, false, false);

        yield return new WaitForSeconds(1f);

        // Crystals appear one by one 0.1 s apart, attack in the same order, and then hit effects
        // play, using the crystal array's length for CrystalHits as well.
        for(int i = 0; i < AttackingCrystals.Length; i++)
        {
            AttackingCrystals[i].SetTrigger("Show");
            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(1f);
        Main.Get().BubbleManagerInstance.HideBubble();
        yield return new WaitForSeconds(0.5f);
        CrystalsAttackWhole.SetTrigger("Show");

        yield return new WaitForSeconds(2f);

        for (int i = 0; i < AttackingCrystals.Length; i++)
        {
            AttackingCrystals[i].SetTrigger("AttackZX");
            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < AttackingCrystals.Length; i++)
        {
            CrystalHits[i].SetTrigger("Show");
            yield return new WaitForSeconds(0.1f);
        }

        // Turns the player into the energy form at the captured double's position. It also enables
        // the phase-two start trigger that Update watches to turn on guns and lasers, and swaps
        // the stage-one tilemap and objects for stage two.
        PlayerStates.Instance.ShowForm(PlayerStates.Type.Energy, ZXCatched.transform.position);
        StartPhase2.gameObject.SetActive(true);
        ZXCatched.SetTrigger("Dead");
        AvatariGlowAttack.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);
        Player.Get().transform.parent = null;
        Player.Get().gameObject.SetActive(true);
        BossStageOneObjects.SetActive(false);
        BossStageOneTilemap.SetActive(false);
        BossStageTwoObjects.SetActive(true);
        BossStageTwoTilemap.SetActive(true);
        SecondPhaseDistortions.SetActive(true);
        PlayerStates.Instance.ShowEffects(true);

        Player.Get().FreezedTimer = false;
        Player.Get().Cutscene = false;
        yield return new WaitForSeconds(1f);

        for (int i = 0; i < DangerZones.Length; i++)
        {
            DangerZones[i].Show(false);
        }
        StartCoroutine(OutroAnimationB());

        yield return new WaitForSeconds(2f);

        // Final phase. It runs until every fill trigger is full. One laser group shows every 9 s:
        // the first at 9 s is LaserPhases[1], because the index goes up before use, and then the
        // order wraps round.
        canStartNextPhase = false;
        activeFiringTime = 0;
        gunSequenceTime = 9;
        activeGun = 0;
        while (!canStartNextPhase)
        {
            if (TriggersFilled())
            {
                canStartNextPhase = true;
            }
            yield return null;

            activeFiringTime += Time.deltaTime;
            if (activeFiringTime > gunSequenceTime)
            {
                activeFiringTime -= gunSequenceTime;
                activeGun++;
                if (activeGun > LaserPhases.Length - 1)
                {
                    activeGun = 0;
                }
                if(LaserPhasesParent.activeInHierarchy)
                    LaserPhases[activeGun].Show(false);
            }
        }

        // Ends the fight: the player is frozen, guns are removed, all laser groups are hidden, and
        // the energy object is turned off if there is one, before EndLevel is called.
        Player.Get().Cutscene = true;
        Player.Get().FreezedTimer = true;
        MachineGuns.SetActive(false);

        for(int i = 0; i < LaserPhases.Length; i++)
        {
            LaserPhases[i].Hide(true);
        }
        EndHitParticle.SetActive(true);
        yield return new WaitForSeconds(2.6f);
        BossStageTwoObjects.SetActive(false);
        BossStageTwoTilemap.SetActive(false);
        if(PlayerStates.Instance.GetEnergyObject() != null)
            PlayerStates.Instance.GetEnergyObject().gameObject.SetActive(false);
        Player.Get().EndLevel(false);
    }

    /// <summary>
    /// Boss arrival dialogue: the fly-in plays, then two bubbles over 7 s that cannot be skipped,
    /// then the bubble is hidden. Intro starts it, and so can cutscene trigger A.
    /// </summary>
    public IEnumerator OutroAnimationA()
    {

        AvatariFlyIn.SetActive(true);
        yield return new WaitForSeconds(2);

        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.ShowBubbleID("FF1-Avatari", AvatariBubblePos.transform, false, false);
        yield return new WaitForSeconds(3f);

        Main.Get().BubbleManagerInstance.ShowBubbleID("FF2-Avatari", AvatariBubblePos.transform, false, false);
        yield return new WaitForSeconds(4f);
        Main.Get().BubbleManagerInstance.HideBubble();
    }

    /// <summary>
    /// Hologram dialogue for the energy-form phase: one unskippable 4 s bubble between the
    /// hologram's show and hide triggers. Intro starts it, and so can cutscene trigger B.
    /// </summary>
    public IEnumerator OutroAnimationB()
    {
        Main.Get().BubbleManagerInstance.CanSkip = false;
        EmilyHologram.SetTrigger("Show");
        yield return new WaitForSeconds(1f);
        Main.Get().BubbleManagerInstance.ShowBubbleID("FF4-Emily", EmilyHologram.transform, true, false);
        yield return new WaitForSeconds(4f);
        Main.Get().BubbleManagerInstance.HideBubble();
        EmilyHologram.SetTrigger("Hide");
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Closing cutscene: a camera and animator sequence, then TV dialogue that moves on each time
    /// the bubble manager reports TextShown false, then credits. InitSkip(true) here is what lets
    /// Update's skip check see SkipAllPressed during this sequence.
    /// </summary>
    public IEnumerator OutroAnimation()
    {
        Main.Get().Pause = false;
        Player.Get().Cutscene = true;
        PlayerStates.Instance.ShowEffects(false);
        Distortion.SetActive(true);
        CameraFade.SetTrigger("On");

        Player.Get().ShowPlayer(false, true);
        Main.Get().BubbleManagerInstance.InitSkip(true);
        Player.Get().FreezedTimer = true;
        Player.Get().Cutscene = true;  
        Player.Get().TeleportPlayerToNewPos(ZXOutOfTheScreenOutro.transform.position);
        // The energy-form object, when present, is moved with the player so it is not left on
        // screen during the cutscene.
        if (PlayerStates.Instance.GetEnergyObject() != null)
            PlayerStates.Instance.GetEnergyObject().transform.position = ZXOutOfTheScreenOutro.transform.position;
        Main.Get().MainCamera.UseCameraBoundingBox = false;
        Main.Get().MainCamera.SetObjectToFollow(CameraPos.gameObject, 0.0f);
        Main.Get().BubbleManagerInstance.EnableButtonInfoText(4, "hintButton_skipDialog");
        MoveCameraDown.SetActive(true);

        yield return new WaitForSeconds(1.0f);
        EnergyAnimator.SetTrigger("GoDown");

        yield return new WaitForSeconds(10);
        AvatariOutroAnimator.SetTrigger("FlyIn");
        yield return new WaitForSeconds(2.5f);
        yield return new WaitForSeconds(2.5f);

        AvatariOutroAnimator.SetTrigger("NextPhase");

        MusicJukebox.Get().PlayMusic(17, 0.0f, false);

        yield return new WaitForSeconds(3.0f);
        AvatariOutroAnimator.SetTrigger("NextPhase");

        yield return new WaitForSeconds(0.3f);
        EnergyTransferAnimator.SetTrigger("Show");

        yield return new WaitForSeconds(1.0f);
        AvatariOutroAnimator.SetTrigger("StopFloating");
        yield return new WaitForSeconds(1f);

        AvatariOutroAnimator.SetTrigger("NextPhase");
        yield return new WaitForSeconds(1f);

        EnergyAnimator.gameObject.SetActive(false);
        EnergyTransferAnimator.SetTrigger("Hide");

        yield return new WaitForSeconds(0.4f);
        ZXOutroAnimator.SetTrigger("JumpUp");
        yield return new WaitForSeconds(1f);
        ZXBubble.SetTrigger("Show");

        yield return new WaitForSeconds(2.5f);
        BigDoorAnimator.SetTrigger("Open");

        yield return new WaitForSeconds(0.2f);
        AvatariOutroAnimator.SetTrigger("NextPhase");

        yield return new WaitForSeconds(0.8f);

        ZXOutroAnimator.SetTrigger("JumpUp");

        yield return new WaitForSeconds(1.0f);
        CameraFade.SetTrigger("FadeToOffPlanet");

        yield return new WaitForSeconds(4.0f);
        MoveCameraEarth.SetActive(true);

        yield return new WaitForSeconds(6f);
        Distortion.SetActive(false);
        yield return new WaitForSeconds(1f);


        OutroTvEmily.SetActive(true);
        EmilyInTVAnimator.SetTrigger("SmileIdle");
        yield return new WaitForSeconds(1f);


        OutroTvNorbert.SetActive(true);
        yield return new WaitForSeconds(2f);


        EmilyInTVAnimator.SetTrigger("SmileTalk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("End1-Emily", OutroTvEmily.transform, true, false);
        yield return new WaitForSeconds(1f);
        OutroTvBadbert.SetActive(true);
        BadbertInTVAnimator.SetTrigger("IdleSmile");
       
        // Each WaitUntil holds the cutscene until the current bubble has been closed, so the
        // dialogue moves at the player's pace and not on a timer.
        yield return new WaitUntil(()=> !Main.Get().BubbleManagerInstance.TextShown);

        Main.Get().BubbleManagerInstance.ShowBubbleID("End2-Emily", OutroTvEmily.transform, true, false);

        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        EmilyInTVAnimator.SetTrigger("SmileIdle");
        NorbertInTVAnimator.SetTrigger("SmileTalk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("End3-Norbert", OutroTvNorbert.transform, true, false);

        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

       
        NorbertInTVAnimator.SetTrigger("SmileTalk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("End4-Norbert", OutroTvNorbert.transform, true, false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

       
        NorbertInTVAnimator.SetTrigger("Idle");
        BadbertInTVAnimator.SetTrigger("SmileTalk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("End5-Badbert", OutroTvBadbert.transform, true, false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);


        EmilyInTVAnimator.SetTrigger("Idle");
        Main.Get().BubbleManagerInstance.ShowBubbleID("End6-Emily", OutroTvEmily.transform, true, false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        EmilyInTVAnimator.SetTrigger("SmileIdle");
        BadbertInTVAnimator.SetTrigger("SmileTalk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("End7-Badbert", OutroTvBadbert.transform, true, false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

      
        BadbertInTVAnimator.SetTrigger("UncertainTalk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("End8-Badbert", OutroTvBadbert.transform, true, false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        BadbertInTVAnimator.SetTrigger("UncertainTalk");
        EmilyInTVAnimator.SetTrigger("ShockedIdle");
        Main.Get().BubbleManagerInstance.ShowBubbleID("End9-Badbert", OutroTvBadbert.transform, true, false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        
        BadbertInTVAnimator.SetTrigger("UncertainTalk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("End10-Badbert", OutroTvBadbert.transform, true, false);
        yield return new WaitUntil(() => !Main.Get().BubbleManagerInstance.TextShown);

        MoveCameraScript.SetActive(true);
       

        EmilyInTVAnimator.SetTrigger("Shocked");
        NorbertInTVAnimator.SetTrigger("Shock");
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.ShowBubbleID("End11-Emily", OutroTvEmily.transform, true, false, 3, true);
        yield return new WaitForSeconds(1f);
        BadbertInTVAnimator.SetTrigger("Laugh");
        yield return new WaitForSeconds(1);
        // Clearing the handle here makes the rest of the cutscene, including the credits, play on
        // even if skip is pressed.
        coroutineOutro = null;

        Main.Get().BubbleManagerInstance.HideBubble();
        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.InitSkip(false);
        yield return new WaitForSeconds(5f);
        StarsParticle.SetActive(true);
        Main.Get().CreditsInstance.ShowCredits(false);
    }


    /// <summary>
    /// Jumps straight to the closing cutscene's end state: music, stars, camera at the final script
    /// position, door opened, boss ended, fade and distortion off, skip disabled, credits shown. If
    /// a handle to the running cutscene is still stored, it is stopped first so the two cannot both
    /// drive the scene.
    /// </summary>
    void SkipOutro()
    {
        //Cancel Coroutine
        if (coroutineOutro != null)
        {
            StopCoroutine(coroutineOutro);
            coroutineOutro = null;
        }

        MusicJukebox.Get().PlayMusic(17, 0.0f, false);
        StarsParticle.SetActive(true);

        CameraPos.transform.position = MoveCameraScript.transform.position;
        PlayerStates.Instance.ShowEffects(false);
        BigDoorAnimator.SetTrigger("Opened");

        AvatariOutroAnimator.SetTrigger("StopFloating");
        AvatariOutroAnimator.SetTrigger("End");

        CameraFade.SetTrigger("Off");

        EnergyAnimator.gameObject.SetActive(false);

        Distortion.SetActive(false);

        MoveCameraScript.SetActive(true);
        Main.Get().BubbleManagerInstance.HideBubble();
        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.InitSkip(false);

        Main.Get().CreditsInstance.ShowCredits(false);
    }

}
