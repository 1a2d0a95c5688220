/*
 * Plays a scripted system failure when the scene starts. Start shows the big lasers and launches a
 * timed coroutine in which Norbert and Emily move and speak in bubbles on fixed delays, without
 * waiting for them to be dismissed. The coroutine then stops the two-state scripts, hides their
 * sprites and the lasers, and disables the force field. Setting Shutdown there makes Update wind
 * every rotator down over ShutDownTime seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sequence_ShutDownSystem : MonoBehaviour
{
    public Npc Norbert;
    public Npc Emily;

    public GameObject NorbertPosIntro2;
    public GameObject EmilyPosIntro3;
    public GameObject NorbertPosIntro3;

    public float ShutDownTime = 2;
    public RotateInTime[] Rotators;
    public Animator[] RotatorAnimators;

    public TimedAnimTwoStates[] TwoStatesScripts;

    public Animator[] BigLasers;

    public Animator ForceFieldAnimator;

    private bool Shutdown = false;

    private float ActualShutDownTime;

    private IEnumerator coroutineIntro;

    private void Start()
    {
        coroutineIntro = IntroAnimation();

        StartCoroutine(coroutineIntro);

        ActualShutDownTime = ShutDownTime;

        for (int i = 0; i < BigLasers.Length; ++i)
        {
            BigLasers[i].SetTrigger("Shown");
        }
    }

    // Update is called once per frame
    void Update ()
    {
		if (Shutdown)
        {
            ActualShutDownTime -= Time.deltaTime;
            // The clamp keeps the ratio within 0 to 1. With ShutDownTime 2, after 1 s the ratio is
            // 0.5, so rotators spin at 100 and their animator Speed is 0.5; at 0 both stop.
            // RotatorAnimators needs at least as many entries as Rotators.
            ActualShutDownTime = Mathf.Clamp(ActualShutDownTime, 0.0f, ShutDownTime);

            for (int i=0; i<Rotators.Length; i++)
            {
                Rotators[i].RotationSpeed = new Vector3(0, 0, Mathf.Lerp(0,200, ActualShutDownTime/ ShutDownTime));
                RotatorAnimators[i].SetFloat("Speed", ActualShutDownTime / ShutDownTime);
            }
        }
	}

    private IEnumerator IntroAnimation()
    {
        yield return new WaitForSeconds(1f);

        Main.Get().BubbleManagerInstance.CanSkip = false;

        Norbert.WalkToPosition(NorbertPosIntro2.transform.position);
        yield return new WaitForSeconds(1f);
        Main.Get().BubbleManagerInstance.ShowBubbleID("failure1-norbert", Norbert.transform, true, false);

        yield return new WaitForSeconds(2f);
        Main.Get().BubbleManagerInstance.ShowBubbleID("failure2-norbert", Norbert.transform, true, false);

        yield return new WaitForSeconds(3.0f);
        Main.Get().BubbleManagerInstance.ShowBubbleID("failure3-emily", Emily.transform, true, false);

        yield return new WaitForSeconds(1f);

        // These scripts are disabled a second before their animators receive "Hide".
        for (int i = 0; i < TwoStatesScripts.Length; i++)
        {
            TwoStatesScripts[i].enabled = false;
        }

        yield return new WaitForSeconds(1f);

        for (int i = 0; i < TwoStatesScripts.Length; i++)
        {
            TwoStatesScripts[i].spriteAnimator.SetTrigger("Hide");
        }

        for (int i = 0; i < BigLasers.Length; ++i)
        {
            BigLasers[i].SetTrigger("Hide");
        }

        Shutdown = true;

        ForceFieldAnimator.SetTrigger("Disable");

        yield return new WaitForSeconds(1f);

        Main.Get().BubbleManagerInstance.HideBubble();

        yield return new WaitForSeconds(1f);
        Norbert.NpcAnimator.SetTrigger("Surprise");
        Main.Get().BubbleManagerInstance.ShowBubbleID("failure4-norbert", Norbert.transform, true, false);

        yield return new WaitForSeconds(1f);

        // The force field gets "Deffect" two seconds after "Disable", while Norbert starts walking
        // to his final spot.
        ForceFieldAnimator.SetTrigger("Deffect");
        Norbert.WalkToPosition(NorbertPosIntro3.transform.position);
        yield return new WaitForSeconds(2f);
        Emily.WalkToPosition(EmilyPosIntro3.transform.position);

        Main.Get().BubbleManagerInstance.HideBubble();
    }

}
