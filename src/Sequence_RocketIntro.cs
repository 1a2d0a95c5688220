/*
 * Drives the cutscene before the rocket section and then watches for the level's end. On the first
 * pass, when Main's LevelCutsceneWasPlayed flag is still false, it plays the full IntroAnimation.
 * Otherwise, or when skip-all is pressed mid-intro, it runs the short SkipIntro. Both paths finish
 * the same way: they activate the Sequence_Rocket object, the squadrons, the camera bounds and
 * player control. coroutineIntro stays non-null only while the full intro runs. Once it is null,
 * Update checks each frame whether the screw goal or the time limit is reached, and if so launches
 * the rocket off to the right and ends the level, at most once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Sequence_RocketIntro : MonoBehaviour
{
    //Start
    private IEnumerator coroutineIntro;
    public Npc Norbert;
    public Npc Emily;
    public Animator DrillAnimator;
    public Animator Badbert;
    public Animator NorbertTeleport;
    public GameObject CameraRoomStart;
    public GameObject MoveBadbertDownToRoom;
    public GameObject MoveBadbertAway;
    public GameObject BadbertBubblePos;

    /// <summary>
    /// Its Start, which spawns RocketInstance, runs once the object is activated by either intro
    /// path; Update's launch step reads RocketInstance from it.
    /// </summary>
    public Sequence_Rocket RocketFlightObject;

    public TriggerOutput DoorTrigger;
    public GameObject ZXWalkShaftEdgePos;
    public GameObject ZXFallFromShaftDown;
    public GameObject ZXWalkAway;
    public GameObject WallDebris;

    public GameObject EmilyPos2;
    public GameObject EmilyPos3;


    public GameObject SquadronsToActivate;

    /// <summary>
    /// Latches true after the launch so the end-of-level block in Update runs only once.
    /// </summary>
    private bool endLaunchedTest;


	// Use this for initialization
	void Start()
    {
        // Kept off until the intro or the skip path has handed over to the rocket section.
        SquadronsToActivate.SetActive(false);

        // Stored so Update can stop this exact coroutine with StopCoroutine when skip-all is
        // pressed.
        coroutineIntro = IntroAnimation();

        // The flag is set before the intro starts, so any later Start that finds it set takes the
        // skip path instead.
        if (!Main.Get().LevelCutsceneWasPlayed)
        {
            Main.Get().LevelCutsceneWasPlayed = true;
            StartCoroutine(coroutineIntro);
        }
        else
        {
            // A null coroutineIntro means no full intro is running, which also lets Update's end
            // check run from the first frame of the skip path.
            coroutineIntro = null;
            StartCoroutine(SkipIntro());
        }
        
    }
	
	// Update is called once per frame
	void Update()
    {
        // A press only has an effect while the full intro is still running; once coroutineIntro is
        // null, the check inside does nothing.
        if (Main.Get().BubbleManagerInstance.SkipAllPressed)
        {
            Helper.Log("SKIPPING CUTSCENE");
            if (coroutineIntro != null)
            {
                StopCoroutine(coroutineIntro);
                coroutineIntro = null;
                StartCoroutine(SkipIntro());
            }
        }

        if (coroutineIntro == null && !endLaunchedTest)
        {
            bool coinsSuccess = false;
            //Launch rocket when all gatherables has been collected
            if (Main.Get().IngameBarInstance.ActualScrews >= Main.Get().IngameBarInstance.GoalScrews)
            {
                coinsSuccess = true;
            }

            // Either condition is enough. With a 0.05 tolerance, a TimeToFinish of 60 triggers at
            // 59.95, and the shown time is then snapped to exactly 60.
            if (Main.Get().IngameBarInstance.ActualTime >= Player.Get().LevelDefinitionScript.TimeToFinish - 0.05f)
            {
                coinsSuccess = true;
                Main.Get().IngameBarInstance.ActualTime = Player.Get().LevelDefinitionScript.TimeToFinish;
                Main.Get().IngameBarInstance.DisplayTime();
            }

            if (coinsSuccess)
            {
                // Uses the same argument layout as the entry move in Sequence_Rocket.Start (450
                // left to zero, 1 s, ease out), here toward 1000 to the right over 3 s with ease
                // in.
                RocketFlightObject.RocketInstance.MoveToPosition(Vector3.one, Vector3.right * 1000, 3.0f, MoveToPositionInTimeLerp.Eases.In);

                endLaunchedTest = true;

                // Sequence_Rocket deactivated the player, so it is reactivated and put into
                // cutscene mode with a frozen timer before EndLevel is called.
                Player.Get().gameObject.SetActive(true);

                Player.Get().Cutscene = true;
                Player.Get().FreezedTimer = true;
                Player.Get().EndLevel(false);
            }
        }
        
	}

    /// <summary>
    /// Runs the full scripted scene: the player falls into the shaft, the drill breaks through, a
    /// long dialogue follows, Norbert is teleported, Badbert leaves and the player walks out. It
    /// then fades to the rocket section and enables play. It clears coroutineIntro itself when it
    /// finishes so Update starts its end check.
    /// </summary>
    public IEnumerator IntroAnimation()
    {
        // Skip support is switched on for the duration of the intro and switched off again with
        // InitSkip(false) at the end.
        Main.Get().BubbleManagerInstance.InitSkip(true);

        // Waits one frame before touching the camera and player.
        yield return null;


        // Camera bounds are off for the whole cutscene and switched back on once the rocket
        // section starts.
        Main.Get().MainCamera.UseCameraBoundingBox = false;

        Player.Get().ShowPlayer(true, true);
        Player.Get().PlayAnimTriggers(Player.AnimStates.FreeFall, true);

        Player.Get().FreezedTimer = true;
        Player.Get().Cutscene = true;

        Main.Get().BubbleManagerInstance.EnableButtonInfoText(4, "hintButton_skipDialog");

        yield return new WaitForSeconds(2f);
        
        Player.Get().SetGoToPosition(ZXWalkShaftEdgePos.transform.position);
        Main.Get().MainCamera.SetObjectToFollow(CameraRoomStart.gameObject, 3.0f);

        // SkipIntro sets the drill to "AfterFall" instead, so both paths leave the drill in its
        // fallen state.
        DrillAnimator.SetTrigger("Fall");
        yield return new WaitForSeconds(1.5f);
        WallDebris.SetActive(true);

        yield return new WaitForSeconds(0.5f);
        Norbert.NpcAnimator.SetTrigger("Surprise");
        yield return new WaitForSeconds(0.3f);
        Emily.NpcAnimator.SetTrigger("Surprise");
        yield return new WaitForSeconds(0.8f);
        MoveBadbertDownToRoom.SetActive(true);

        yield return new WaitForSeconds(2.0f);

        // Each dialogue line is followed by a wait until TextShown is false, so the next step only
        // runs after the current bubble has been dismissed.
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro1-Badbert", BadbertBubblePos.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro2-Badbert", BadbertBubblePos.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro3-Norbert", Norbert.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro4-Badbert", BadbertBubblePos.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Emily.WalkToPosition(EmilyPos2.transform.position);
        yield return new WaitForSeconds(0.5f);
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro5-Emily", Emily.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro6-Emily", Emily.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro7-Badbert", BadbertBubblePos.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro7b-Badbert", BadbertBubblePos.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro8-Emily", Emily.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro9-Badbert", BadbertBubblePos.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro9b-Badbert", BadbertBubblePos.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro9c-Badbert", BadbertBubblePos.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro10-Emily", Emily.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro11-Badbert", BadbertBubblePos.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro12-Badbert", BadbertBubblePos.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro13-Norbert", Norbert.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro14-Badbert", BadbertBubblePos.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        // This bubble is not awaited right away: Badbert's button animation and Norbert's teleport
        // play while it is on screen, and the wait a few lines down covers it.
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro15-Badbert", BadbertBubblePos.transform, true, false);
        Badbert.SetTrigger("Button");
        yield return new WaitForSeconds(2.0f);
        Norbert.gameObject.SetActive(false);
        NorbertTeleport.SetTrigger("Show");
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro16-Badbert", BadbertBubblePos.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        NorbertTeleport.SetTrigger("Show2");
        yield return new WaitForSeconds(1.0f);
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro17-Badbert", BadbertBubblePos.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        MoveBadbertAway.SetActive(true);
        yield return new WaitForSeconds(1.0f);
        Emily.WalkToPosition(EmilyPos3.transform.position);
        yield return new WaitForSeconds(2.0f);
        Player.Get().SetGoToPosition(ZXFallFromShaftDown.transform.position);
        
        yield return new WaitForSeconds(2.0f);
        Emily.LookingAtPlayer = true;
        Emily.NpcAnimator.SetTrigger("Surprise");
        yield return new WaitForSeconds(0.5f);
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro18-Emily", Emily.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro19-Emily", Emily.transform, true, false);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        // Skipping is turned off before the player's own line. That line is not awaited; fixed
        // waits carry the scene on to the fade and the bubble is hidden later with HideBubble.
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.ShowBubbleID("UnderOutro20-ZX", Player.Get().transform, false, false);
        yield return new WaitForSeconds(1.0f);
        
        Player.Get().SetGoToPosition(ZXWalkAway.transform.position);
        yield return new WaitForSeconds(1f);
        DoorTrigger.SetTrigger(1);
        yield return new WaitForSeconds(1.3f);

        Main.Get().BubbleManagerInstance.HideBubble();
        yield return new WaitForSeconds(0.3f);
        
        // The fade covers the screen around the room before the rocket object is activated and the
        // camera is snapped to the scroll anchor with a 0.0 follow value. The fade is then lifted
        // at the anchor, so the jump between scenes stays hidden.
        Main.Get().FadeScreenInstance.Show(true, CameraRoomStart.transform, false);

        MusicJukebox.Get().PlayMusic(2, 0, false);

        yield return new WaitForSeconds(1f);

        RocketFlightObject.gameObject.SetActive(true);
        Main.Get().MainCamera.SetObjectToFollow(RocketFlightObject.ScrollingPosition.gameObject, 0.0f);

        

        Main.Get().FadeScreenInstance.Show(false, RocketFlightObject.ScrollingPosition.transform, false);
        SquadronsToActivate.SetActive(true);

        //Enable camera bounderies
        Main.Get().MainCamera.UseCameraBoundingBox = true;


        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.DisableButtonInfo();

        //Enable player
        Player.Get().Cutscene = false;
        Player.Get().FreezedTimer = false;
        Main.Get().BubbleManagerInstance.InitSkip(false);
        // Handing over to Update: with coroutineIntro null, the screw and time end checks begin.
        coroutineIntro = null;
    }

    /// <summary>
    /// Shortened path to the same end state as the intro. The drill is set to its fallen state, the
    /// camera shake is called with 0.0, and a fade is briefly shown over the rocket's scroll anchor
    /// for 0.1 s. After that it repeats the intro's closing setup. It does not clear
    /// coroutineIntro, because both callers have already set it to null.
    /// </summary>
    public IEnumerator SkipIntro()
    {
        DrillAnimator.SetTrigger("AfterFall");
        Main.Get().MainCamera.ShakeCamera(0.0f, true, true);
        Main.Get().FadeScreenInstance.Show(true, RocketFlightObject.ScrollingPosition.transform, true);

        yield return new WaitForSeconds(0.1f);

        Main.Get().FadeScreenInstance.Show(false, RocketFlightObject.ScrollingPosition.transform, false);

        MusicJukebox.Get().PlayMusic(2, 0, false);

        // Clears any bubble still open from an intro that was interrupted by skip-all.
        Main.Get().BubbleManagerInstance.HideBubble();

        RocketFlightObject.gameObject.SetActive(true);
        Main.Get().MainCamera.SetObjectToFollow(RocketFlightObject.ScrollingPosition.gameObject, 0.0f);



        SquadronsToActivate.SetActive(true);

        

        //Enable camera bounderies
        Main.Get().MainCamera.UseCameraBoundingBox = true;


        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.DisableButtonInfo();

        //Enable player
        Player.Get().Cutscene = false;
        Player.Get().FreezedTimer = false;
        Main.Get().BubbleManagerInstance.InitSkip(false);
    }
}
