/*
 * Runs a timed cutscene in which a talking TV moves to a spot, speaks, and is swapped for a
 * destroyed version with explosions and speech bubbles. Start picks the full sequence on first
 * play, or a short version once Main records the cutscene as played. Both coroutines drive the
 * same bubble manager through Main and end with three explode-and-bubble cycles.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class Sequence_TVDead : MonoBehaviour
{
    /*
     * Object references
     */
    public TalkativeActor TalkativeTV;
    public GameObject MoveToDeadPos;
    public FollowPlayerFromDistance FollowScript;
    public FlippingToPlayer FlippingScript;
    public GameObject DeadTV;
    public GameObject Explosion;
    public GameObject CameraShakeObject;

    void Start()
    {
        // Hidden until a sequence deactivates the object holding the follow script and activates
        // this one in its place.
        DeadTV.gameObject.SetActive(false);

        // The flag is set partway through SequenceIntro, so a restart after that point plays the
        // short version.
        if (!Main.Get().LevelCutsceneWasPlayed)
        {
            StartCoroutine(SequenceIntro());
        }
        else
        {
            StartCoroutine(SequenceIntroSkipped());
        }
    }

    void Update()
    {
    }

    public IEnumerator SequenceIntroSkipped()
    {
        // Bubble skipping is turned off in this short path only.
        Main.Get().BubbleManagerInstance.CanSkip = false;

        TalkativeTV.Cutscene = true;

        FollowScript.gameObject.SetActive(false);
        DeadTV.gameObject.SetActive(true);

        yield return new WaitForSeconds(4.2f);

        // Each cycle shows the bubble for 2 s and then waits 2.4 s, so the three cycles take 13.2
        // s before the coroutine ends.
        for (int cycle = 3; cycle > 0; cycle--)
        {
            Explosion.gameObject.SetActive(true);

            Main.Get().BubbleManagerInstance.ShowBubbleID("BigTVEmily3", DeadTV.transform);

            yield return new WaitForSeconds(2f);

            Main.Get().BubbleManagerInstance.HideBubble();

            yield return new WaitForSeconds(2.4f);
        }
    }

    public IEnumerator SequenceIntro()
    {
        TalkativeTV.Cutscene = true;

        yield return new WaitForSeconds(1f);
        TalkativeTV.ManualTalk("BigTVEmily1", 4f);
        yield return new WaitForSeconds(2f);

        // Both scripts are turned off so they stop acting on the TV while the activated
        // MoveToDeadPos object is in effect.
        FollowScript.enabled = false;
        FlippingScript.enabled = false;

        MoveToDeadPos.SetActive(true);
        // Facing is forced to a positive x scale for the 3 s move, then flipped to a negative x
        // scale for the next line.
        FlippingScript.transform.localScale = new Vector3(1f, 1f, 1f);
        yield return new WaitForSeconds(3f);
        FlippingScript.transform.localScale = new Vector3(-1f, 1f, 1f);

        TalkativeTV.ManualTalk("BigTVEmily2", 4f);
        yield return new WaitForSeconds(2.5f);
        Main.Get().BubbleManagerInstance.HideBubble();

        FollowScript.gameObject.SetActive(false);
        DeadTV.gameObject.SetActive(true);
        Explosion.gameObject.SetActive(true);
        CameraShakeObject.gameObject.SetActive(true);
        // Marked as played here, after the swap to the destroyed TV, so restarting from this point
        // on takes SequenceIntroSkipped.
        Main.Get().LevelCutsceneWasPlayed = true;

        Main.Get().BubbleManagerInstance.ShowBubbleID("BigTVEmily3", DeadTV.transform);
        yield return new WaitForSeconds(2f);
        Main.Get().BubbleManagerInstance.HideBubble();


        yield return new WaitForSeconds(2.4f);

        Explosion.gameObject.SetActive(true);

        Main.Get().BubbleManagerInstance.ShowBubbleID("BigTVEmily3", DeadTV.transform);
        yield return new WaitForSeconds(2f);

        Main.Get().BubbleManagerInstance.ShowBubbleID("BigTVEmily4", DeadTV.transform);

        yield return new WaitForSeconds(2.4f);

        Explosion.gameObject.SetActive(true);

        Main.Get().BubbleManagerInstance.ShowBubbleID("BigTVEmily3", DeadTV.transform);
        yield return new WaitForSeconds(2f);

        Main.Get().BubbleManagerInstance.ShowBubbleID("BigTVEmily5", DeadTV.transform);

        yield return new WaitForSeconds(2.4f);

        Explosion.gameObject.SetActive(true);

        Main.Get().BubbleManagerInstance.ShowBubbleID("BigTVEmily3", DeadTV.transform);

        yield return new WaitForSeconds(2f);
        
        yield return new WaitForSeconds(2.4f);

        Main.Get().BubbleManagerInstance.ShowBubbleID("BigTVEmily3", DeadTV.transform);
        yield return new WaitForSeconds(2f);

        Main.Get().BubbleManagerInstance.ShowBubbleID("BigTVEmily6", DeadTV.transform);

        yield return new WaitForSeconds(2.4f);

        // Granted only in the full sequence, after the last line bubble has had 2.4 s on screen.
        Achievements.CompleteAchievement(Achievements.Stat.ACHIEVEMENT_EMILY_DEATH);

        for (int cycle = 3; cycle > 0; cycle--)
        {
            Explosion.gameObject.SetActive(true);

            Main.Get().BubbleManagerInstance.ShowBubbleID("BigTVEmily3", DeadTV.transform);

            yield return new WaitForSeconds(2f);

            Main.Get().BubbleManagerInstance.HideBubble();

            yield return new WaitForSeconds(2.4f);
        }
    }
}
