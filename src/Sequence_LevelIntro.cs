using System.Collections;
using UnityEngine;

/// <summary>
/// Title-menu idle loop for both characters, the opening cutscene started by PlayIntro, and a skip
/// path that jumps to the cutscene's end state.
/// </summary>
public class Sequence_LevelIntro : MonoBehaviour
{
    public Animator RobotStorageDoor;
    public Animator Teleport;

    public Npc Norbert;
    public Npc Emily;

    public LeverController DisableBarrier;
    public LeverController ScanSystems;
    public LeverController OpenRoboStorage;
    public LeverController TransferEnergy;
    public LeverController OpenTeleport;

    public Animator Arrows;
    public Animator ShellMovement;
    public Animator ShellDoor;
    public Animator Energy;
    public Animator Steam;
    public Animator Computer;
    public Animator EnergyTransfer;

    public GameObject EndNorbertPosition;
    public GameObject EndEmilyPosition;

    public GameObject CanYouHearUsEmilyPosition;
    public GameObject LookAtThatNorbertPosition;
    public GameObject CameraBoundingBox;

    public AudioSource SoundEnergyAppear;
    public AudioSource SoundEnergyTalk;

    public AudioSource TeleportAppear;

    IEnumerator coroutineMenuAnimationNorbert;
    IEnumerator coroutineMenuAnimationEmily;
    IEnumerator coroutineIntro;

    bool StartedIntro;

    private void Start()
    {
        // Reset on every load of this scene.
        Main.Get().LevelCutsceneWasPlayed = false;

        // The main menu appears when the active slot has no save or this is the first launch of
        // the session; FirstTime is cleared afterwards so later reloads depend only on the save
        // state.
        if (!SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].IsSaved || Main.Get().FirstTime)
            Main.Get().MainMenuInstance.ShowMenu(MenuType.ID.MainMenuDefault);
        Main.Get().FirstTime = false;

        Teleport.SetTrigger("Inactive");

        Main.Get().MainMenuInstance.Logo.SetTrigger("Show");

        coroutineMenuAnimationNorbert = MenuAnimationNorbert();
        StartCoroutine(coroutineMenuAnimationNorbert);

        coroutineMenuAnimationEmily = MenuAnimationEmily();
        StartCoroutine(coroutineMenuAnimationEmily);

        StartedIntro = false;
    }

    private void Update()
    {
        // Stays inert until the intro has started, since coroutineIntro is null before PlayIntro.
        if(Main.Get().BubbleManagerInstance.SkipAllPressed)
        {
            Debug.Log("SKIPPING CUTSCENE");
            if (coroutineIntro != null)
            {
                // SkipIntro may run on more than one frame while SkipAllPressed remains set; its
                // calls only set end states, so repeats give the same result.
                StopCoroutine(coroutineIntro);
                SkipIntro();
            }
        }


        Vector3 pos = CameraBoundingBox.transform.localPosition;
        // Once the intro has started, the camera bounds rise at 10 units per second until local y
        // reaches 0; for example, starting at -5 takes about half a second. The camera region is
        // refreshed each frame so the camera follows the moving box.
        if(pos.y < 0 && StartedIntro)
        {
            // Can overshoot slightly past 0 on the last frame; the condition then fails and
            // movement stops.
            pos.y += Time.deltaTime * 10;
            CameraBoundingBox.transform.localPosition = pos;

            Main.Get().MainCamera.SetCameraRegion();
        }
    }

    public void PlayIntro()
    {
        // Both menu loops run forever and must be stopped, or they would keep steering the
        // characters against the cutscene.
        if(coroutineMenuAnimationNorbert != null)
            StopCoroutine(coroutineMenuAnimationNorbert);

        if (coroutineMenuAnimationEmily != null)
            StopCoroutine(coroutineMenuAnimationEmily);

        Player.Get().LoadAbilities();

        StartedIntro = true;
        coroutineIntro = IntroAnimation();
        StartCoroutine(coroutineIntro);
    }

    /// <summary>
    /// Endless idle loop: walk to the teleport, pull the lever, walk back to the storage door, face
    /// away, wait 3 s.
    /// </summary>
    public IEnumerator MenuAnimationNorbert()
    {
        while(true)
        {
            Norbert.WalkToPosition(Teleport.transform.position);

            yield return new WaitUntil(() => { return !Norbert.IsWalking; });
            yield return new WaitForSeconds(1);

            Norbert.NpcAnimator.SetTrigger("LeverNoSound");
            yield return new WaitForSeconds(1);
            Norbert.WalkToPosition(RobotStorageDoor.transform.position);

            yield return new WaitUntil(() => { return !Norbert.IsWalking; });
            // Waits one frame after arriving so the idle-back trigger is not overridden by the
            // walk animation ending.
            yield return null;
            Norbert.NpcAnimator.SetTrigger("IdleBack");
            yield return new WaitForSeconds(2);

            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Endless idle loop that picks one of three stations at random, never the same one twice in a
    /// row.
    /// </summary>
    public IEnumerator MenuAnimationEmily()
    {
        // oldr starts at 0, so the first pick is always station 1 or 2.
        int oldr = 0;
        int r = 0;

        yield return new WaitForSeconds(1);

        while (true)
        {
            // Re-rolls until the result differs from the last pick; with 3 choices this ends
            // quickly.
            do
            {
                r = Random.Range(0, 3);
            }
            while (oldr == r);

            oldr = r;

            switch (r)
            {
                case 0:
                    Emily.WalkToPosition(DisableBarrier.transform.position);
                    yield return new WaitUntil(() => { return !Emily.IsWalking; });
                    Emily.SwitchPosition(false);
                    yield return null;
                    Emily.NpcAnimator.SetTrigger("IdleBack");
                    yield return new WaitForSeconds(3);
                    // Each case ends in continue, so the 0.5 s wait after the switch is never
                    // reached.
                    continue;

                case 1:
                    Emily.WalkToPosition(OpenRoboStorage.transform.position);
                    yield return new WaitUntil(() => { return !Emily.IsWalking; });
                    yield return null;
                    Emily.NpcAnimator.SetTrigger("IdleBack");
                    yield return new WaitForSeconds(1);

                    Emily.NpcAnimator.SetTrigger("SurpriseNoSound");
                    yield return new WaitForSeconds(3);

                    continue;

                case 2:
                    Emily.WalkToPosition(Arrows.transform.position);
                    yield return new WaitUntil(() => { return !Emily.IsWalking; });
                    yield return null;
                    Emily.NpcAnimator.SetTrigger("IdleBack");
                    yield return new WaitForSeconds(1);
                    continue;
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    public IEnumerator IntroAnimation()
    {
        // Enables skipping for the cutscene; the final part turns it off again before the ending
        // plays.
        Main.Get().BubbleManagerInstance.InitSkip(true);
        
        Main.Get().IsInMainMenu = false;
        Main.Get().IsInSubMenu = false;
        Player.Get().ShowPlayer(true, true);
        Player.Get().PlayerAnimator.SetTrigger("Storage");

        Emily.StopWalking();

        Norbert.WalkToPosition(OpenTeleport.transform.position);
        ShellMovement.SetTrigger("Show");
        yield return new WaitForSeconds(1.5f);
        Steam.SetTrigger("Show");
        yield return new WaitForSeconds(0.5f);

        Norbert.StopWalking();
        Norbert.NpcAnimator.SetTrigger("Surprise");
        Emily.NpcAnimator.SetTrigger("Surprise");
        Norbert.SwitchPosition(true);

        yield return new WaitForSeconds(1);
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro1-norbert", Norbert.transform, true);
        yield return new WaitForSeconds(1);
        
        Emily.WalkToPosition(DisableBarrier.transform.position);
        Main.Get().BubbleManagerInstance.EnableButtonInfoText(4, "hintButton_skipDialog");
        yield return new WaitUntil(() => { return !Emily.IsWalking; });
        Emily.SwitchPosition(false);
        // Each WaitUntil on TextShown holds the script until the current bubble is dismissed or
        // finishes, so the dialogue sets the pace.
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro2-emily", Emily.transform, true);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Emily.NpcAnimator.SetTrigger("Lever");
        yield return new WaitForSeconds(0.5f);
        DisableBarrier.SwitchLever();
        yield return new WaitForSeconds(0.2f);
        Steam.SetTrigger("Show");
        yield return new WaitForSeconds(0.5f);
        ShellDoor.SetTrigger("Open");
        yield return new WaitForSeconds(0.75f);
        Energy.SetTrigger("Show");
        Norbert.WalkToPosition(LookAtThatNorbertPosition.transform.position);

        yield return new WaitUntil(() => { return !Norbert.IsWalking; });
        yield return new WaitForSeconds(0.5f);
        Norbert.SwitchPosition(true);
        Norbert.NpcAnimator.SetTrigger("Surprise");
        Emily.NpcAnimator.SetTrigger("Surprise");
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro3-norbert", Norbert.transform, true);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro4-norbert", Norbert.transform, true);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro5-emily", Emily.transform, true);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro6-norbert", Norbert.transform, true);
        Norbert.WalkToPosition(ScanSystems.transform.position);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro7-norbert", Norbert.transform, true);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        // Both the dialogue and Norbert's walk must be finished before he uses the lever.
        yield return new WaitUntil(() => { return !Norbert.IsWalking; });
        Norbert.NpcAnimator.SetTrigger("Lever");
        yield return new WaitForSeconds(0.5f);
        ScanSystems.SwitchLever();
        yield return new WaitForSeconds(0.5f);

        Animator anim = Camera.main.GetComponent<Animator>();
        // The main camera may have no Animator, so the blur is optional.
        if (anim != null)
            anim.SetTrigger("BlurredInit");
        yield return new WaitForSeconds(1);
        Computer.SetTrigger("On");
        yield return new WaitForSeconds(0.5f);

        Main.Get().BubbleManagerInstance.ShowBubbleID("intro8-norbert", Norbert.transform, true);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Emily.WalkToPosition(CanYouHearUsEmilyPosition.transform.position);
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro9-emily", Emily.transform, true);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });

        MusicJukebox.Get().PlaySingleSound(SoundEnergyTalk, ShellMovement.transform.position);
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro10-ZX", ShellMovement.transform, true);

        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro11-emily", Emily.transform, true);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });

        Norbert.NpcAnimator.SetTrigger("Surprise");
        Norbert.SwitchPosition(true);
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro12-norbert", Norbert.transform, true);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });

        Emily.WalkToPosition(OpenRoboStorage.transform.position);
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro13-norbert", Norbert.transform, true);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });

        yield return new WaitUntil(() => { return !Emily.IsWalking; });
        Emily.NpcAnimator.SetTrigger("Lever");
        yield return new WaitForSeconds(0.5f);
        OpenRoboStorage.SwitchLever();
        RobotStorageDoor.SetTrigger("OpenIntro");
        yield return new WaitForSeconds(2);

        Main.Get().BubbleManagerInstance.ShowBubbleID("intro14-norbert", Norbert.transform, true);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro15-norbert", Norbert.transform, true);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });

        MusicJukebox.Get().PlaySingleSound(SoundEnergyTalk, ShellMovement.transform.position);
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro16-ZX", ShellMovement.transform, true);

        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        Emily.WalkToPosition(TransferEnergy.transform.position);
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro17-emily", Emily.transform, true);

        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });
        yield return new WaitUntil(() => { return !Emily.IsWalking; });
        Emily.NpcAnimator.SetTrigger("Lever");
        yield return new WaitForSeconds(0.5f);
        TransferEnergy.SwitchLever();
        yield return new WaitForSeconds(0.5f);
        Arrows.SetTrigger("On");
        EnergyTransfer.SetTrigger("Show");
        MusicJukebox.Get().PlaySingleSound(SoundEnergyAppear, EnergyTransfer.transform.position);
        yield return new WaitForSeconds(0.5f);
        // Hidden 0.5 s after the transfer effect begins, so the energy seems to move into the
        // robot.
        Energy.gameObject.SetActive(false);
        yield return new WaitForSeconds(2);
        Arrows.SetTrigger("Off");
        EnergyTransfer.SetTrigger("Hide");
        yield return new WaitForSeconds(0.5f);
        Player.Get().PlayerAnimator.SetTrigger("FromStorage");

        yield return new WaitForSeconds(1);

        Emily.SwitchPosition(false);
        Emily.NpcAnimator.SetTrigger("Idle");
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro18-emily", Emily.transform, true);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });

        Norbert.WalkToPosition(OpenTeleport.transform.position);
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro19-norbert", Norbert.transform, true);
        yield return new WaitUntil(() => { return !Main.Get().BubbleManagerInstance.TextShown; });

        yield return new WaitUntil(() => { return !Norbert.IsWalking; });
        Norbert.NpcAnimator.SetTrigger("Lever");
        yield return new WaitForSeconds(0.5f);
        OpenTeleport.SwitchLever();
        yield return new WaitForSeconds(0.5f);
        Teleport.SetTrigger("Active");
        MusicJukebox.Get().PlaySingleSound(TeleportAppear, Teleport.transform.position);
        // From here on the ending cannot be skipped, and the player regains control.
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro20-norbert", Norbert.transform, true);
        Emily.WalkToPosition(EndEmilyPosition.transform.position);
        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Player.Get().Cutscene = false;
        Main.Get().BubbleManagerInstance.InitSkip(false);

        yield return new WaitForSeconds(2);
        Norbert.WalkToPosition(EndNorbertPosition.transform.position);
        yield return new WaitUntil(() => { return !Norbert.IsWalking; });
        Norbert.SwitchPosition(true);
        Norbert.LookingAtPlayer = true;
        Emily.LookingAtPlayer = true;
    }
    /// <summary>
    /// Puts the scene straight into the cutscene's end state: final positions, doors and teleport
    /// open, player idle and released. It mirrors the last steps of IntroAnimation.
    /// </summary>
    void SkipIntro()
    {
        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.ShowBubbleID("intro20-norbert", Norbert.transform, true);
        Norbert.WalkToPosition(EndNorbertPosition.transform.position);
        Emily.WalkToPosition(EndEmilyPosition.transform.position);
        Norbert.LookingAtPlayer = true;
        Emily.LookingAtPlayer = true;
        RobotStorageDoor.SetTrigger("OpenState");
        // Replaces the Storage/FromStorage animation sequence that the skipped cutscene would have
        // played.
        Player.Get().PlayAnimTriggers(Player.AnimStates.Idle, true);
        Arrows.SetTrigger("Off");
        EnergyTransfer.SetTrigger("Hide");
        Energy.gameObject.SetActive(false);
        Teleport.SetTrigger("Active");
        Player.Get().Cutscene = false;
        Main.Get().BubbleManagerInstance.InitSkip(false);
    }
}
