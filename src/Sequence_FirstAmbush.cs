using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Scripted ambush scene: an intro coroutine runs on start and is replaced by the Ambush coroutine
/// once the player passes the shield trigger.
/// </summary>
public class Sequence_FirstAmbush: MonoBehaviour
{
    public Animator TvAnimator;
    public Animator ForceField;
    public TextMeshPro Credits;
    public Npc Norbert;
    public Npc Emily;
    public GameObject Confetti;

    public GameObject NorbertPosIntro1;

    public GameObject NorbertPosIntro2;
    public GameObject EmilyPosIntro2;

    public GameObject NorbertPosIntro3;
    public GameObject EmilyPosIntro3;

    IEnumerator coroutineIntro;
    /// <summary>
    /// Latches the shield transition so Ambush starts at most once per scene load.
    /// </summary>
    bool EnterRoom = false;
    public TriggerOutput TriggerShield;
    public GameObject TriggerEnterRoom;

    public GameObject CameraFollowObject;
    public GameObject TVBubblePos;

    // Start is called before the first frame update
    void Start()
    {
        Confetti.SetActive(false);

        Credits.text = Main.Get().Supporters.GetSupportersLite();
        TvAnimator.SetTrigger("NextPhaseAmbush");

        // The enumerator is kept in a field so Update can stop this same running instance.
        coroutineIntro = IntroAnimation();
        StartCoroutine(coroutineIntro);
    }

    // Update is called once per frame
    void Update()
    {
        // EnterRoom is set before starting Ambush, so later frames with the shield still inactive
        // do not start it again.
        if(TriggerShield.TriggerState == 1 && !EnterRoom)
        {
            EnterRoom = true;

            // The intro is stopped midway; whatever it already did (frozen timer, confetti, open
            // bubble) stays in effect, which is why Ambush hides the bubble and unfreezes the
            // timer itself.
            StopCoroutine(coroutineIntro);

            StartCoroutine(Ambush());
        }
    }

    public IEnumerator Ambush()
    {
        // Norbert walks fast here so he reaches his position within the one-second pause that
        // follows.
        Norbert.WalkSpeed = 100;

        Main.Get().MainCamera.SetObjectToFollow(CameraFollowObject, 1);
        Main.Get().BubbleManagerInstance.HideBubble();

        Norbert.WalkToPosition(NorbertPosIntro2.transform.position);

        ForceField.SetTrigger("Disable");

        yield return new WaitForSeconds(1);

        Norbert.NpcAnimator.SetTrigger("Surprise");
        Main.Get().BubbleManagerInstance.ShowBubbleID("ambush5-norbert", Norbert.transform, true);

        yield return new WaitForSeconds(1);

        // The room trigger is enabled only after the surprise reaction has started.
        TriggerEnterRoom.SetActive(true);

        yield return new WaitForSeconds(2);


        // Undoes the freeze set in IntroAnimation; this holds even if the intro was cut short
        // before reaching that step.
        Player.Get().FreezedTimer = false;

        Main.Get().BubbleManagerInstance.HideBubble();
        Main.Get().BubbleManagerInstance.ShowBubbleID("ambush6-emilyTV", TVBubblePos.transform, true);

        TvAnimator.SetTrigger("NextPhaseAmbush");

        // Six surprise triggers 0.6 s apart keep Norbert reacting for about 3.6 s while the TV
        // bubble is shown.
        for(int i = 0; i < 6; i++)
        {
            Norbert.NpcAnimator.SetTrigger("Surprise");
            yield return new WaitForSeconds(0.6f);
        }

        Main.Get().BubbleManagerInstance.HideBubble();

        Norbert.WalkToPosition(NorbertPosIntro3.transform.position);
        Emily.WalkToPosition(EmilyPosIntro3.transform.position);

        yield return new WaitForSeconds(1);

        TvAnimator.SetTrigger("NextPhaseAmbush");

        Main.Get().BubbleManagerInstance.ShowBubbleID("ambush7-emilyTV", TVBubblePos.transform, true);

        yield return new WaitForSeconds(4.0f);

        Main.Get().BubbleManagerInstance.ShowBubbleID("ambush8-emilyTV", TVBubblePos.transform, true);

        yield return new WaitForSeconds(4.0f);
        TvAnimator.SetTrigger("NextPhaseAmbush");

        Main.Get().BubbleManagerInstance.HideBubble();

    }

    public IEnumerator IntroAnimation()
    {
        // Dialogue cannot be skipped during this intro.
        Main.Get().BubbleManagerInstance.CanSkip = false;

        Norbert.WalkToPosition(NorbertPosIntro1.transform.position);

        // One frame passes before the timer is frozen, giving other Start methods time to run
        // first.
        yield return null;
        

        Player.Get().FreezedTimer = true;


        yield return new WaitForSeconds(1);
        Main.Get().BubbleManagerInstance.ShowBubbleID("ambush1-norbert", Norbert.transform);

        yield return new WaitForSeconds(6);

        Main.Get().BubbleManagerInstance.HideBubble();

        yield return new WaitForSeconds(0.5f);
        
        Main.Get().BubbleManagerInstance.ShowBubbleID("ambush2-emily", Emily.transform);
        Emily.NpcAnimator.SetTrigger("Surprise");

        yield return new WaitForSeconds(0.2f);


        Confetti.SetActive(true);


        yield return new WaitForSeconds(2.5f);

        Main.Get().BubbleManagerInstance.HideBubble();
        yield return new WaitForSeconds(1);

        Main.Get().BubbleManagerInstance.ShowBubbleID("ambush3-norbert", Norbert.transform);

        yield return new WaitForSeconds(1.5f);

        Emily.WalkToPosition(EmilyPosIntro2.transform.position);

        yield return new WaitForSeconds(4.5f);

        Main.Get().BubbleManagerInstance.ShowBubbleID("ambush3b-norbert", Norbert.transform);

        yield return new WaitForSeconds(5.5f);


        Main.Get().BubbleManagerInstance.ShowBubbleID("ambush4-emily", Emily.transform);

        yield return new WaitForSeconds(4.5f);

        Main.Get().BubbleManagerInstance.HideBubble();
    }

}
