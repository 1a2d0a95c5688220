/*
 * Shows an actor's speech bubbles through the shared bubble manager. A sentence comes either from
 * SentencesArray, when the watched trigger is at 1 and the player is jumping, or from a caller of
 * ManualTalk. Each utterance runs as the Talk coroutine, and its handle is kept so that a new
 * utterance stops the running one first. Talk plays the talk animation, shows the bubble, waits,
 * then hides it and marks the actor Idle. FixedUpdate times that idle period and, when
 * SwitchOffTime is not negative, plays the off animation and hides the bubble once the time has
 * passed. While Cutscene is set, FixedUpdate does nothing.
 */
using System;
using System.Collections;
using UnityEngine;

public class TalkativeActor : MonoBehaviour
{
    public TriggerOutput TriggerToCheck;
    public GameObject BubbleParent;
    public Animator TalkingAnimator;
    public string TalkAnimTrigger = "";
    public string IdleAnimTrigger = "";
    public string OffAnimTrigger = "";
    private float ActualTime;
    private bool Idle;
    private bool Talking;
    private int SentenceId;
    public bool RandomSentences;
    public bool CanMirrorBubble;
    public bool StartWithRandomAfterAllReaded;
    private bool CanUseRandom;
    public string[] SentencesArray;
    public bool Cutscene;
    private IEnumerator coroutineBubble;
    public float SentenceTime = 1.5f;
    public float SwitchOffTime = -1f;
    public float SwitchOnBubbleDelay = 0.5f;

    private void Start()
    {
        this.Cutscene = false;
        this.Idle = false;
        this.Talking = false;
        // Sentences play in order first. With StartWithRandomAfterAllReaded set, random picking is
        // turned on only once Talk has wrapped past the end of the array.
        if (this.RandomSentences && !this.StartWithRandomAfterAllReaded)
        {
            this.CanUseRandom = true;
        }
        else
        {
            this.CanUseRandom = false;
        }
        this.SentenceId = 0;
    }

    public void ManualTalk(string sentence, float sentenceTime)
    {
        if (this.coroutineBubble != null)
        {
            base.StopCoroutine(this.coroutineBubble);
        }
        this.coroutineBubble = this.Talk(sentence, sentenceTime);
        base.StartCoroutine(this.coroutineBubble);
    }

    private void FixedUpdate()
    {
        if (this.Cutscene)
        {
            return;
        }
        if (this.Talking)
        {
            // While a bubble is up the idle timer stays at zero, so SwitchOffTime is measured from
            // the end of the last utterance.
            this.ActualTime = 0f;
        }
        if (this.SwitchOffTime >= 0f)
        {
            this.ActualTime += Time.fixedDeltaTime;
        }
        if (this.SwitchOffTime >= 0f && this.ActualTime >= this.SwitchOffTime && this.Idle)
        {
            this.Idle = false;
            this.TalkingAnimator.SetTrigger(this.OffAnimTrigger);
            Main.Get().BubbleManagerInstance.HideBubble();
        }
        // A new utterance starts only when none is running, so holding the trigger while jumping
        // does not restart the coroutine every step.
        if (this.TriggerToCheck.TriggerState == 1 && !this.Talking && Player.Get().IsJumping)
        {
            if (this.coroutineBubble != null)
            {
                base.StopCoroutine(this.coroutineBubble);
            }
            this.coroutineBubble = this.Talk("", 0f);
            base.StartCoroutine(this.coroutineBubble);
        }
    }

    public IEnumerator Talk(string sentence, float sentenceTime)
    {
        // The bubble delay applies only when coming from the off state, which gives the talk
        // animation time to start. From Idle the bubble appears at once.
        bool NeedsSwitchFromIdle = false;
        if (!this.Idle && !this.Talking)
        {
            NeedsSwitchFromIdle = true;
        }
        string newSentence = sentence;
        // An empty sentence means one is taken from SentencesArray. For example, with 3 sentences
        // a SentenceId of 3 wraps to 0 before indexing.
        if (sentence == "")
        {
            if (this.SentenceId >= this.SentencesArray.Length)
            {
                this.SentenceId = 0;
                if (this.StartWithRandomAfterAllReaded)
                {
                    this.CanUseRandom = true;
                }
            }
            if (this.CanUseRandom)
            {
                this.SentenceId = UnityEngine.Random.Range(0, this.SentencesArray.Length);
            }
            newSentence = this.SentencesArray[this.SentenceId];
        }
        this.Idle = false;
        this.Talking = true;
        this.TalkingAnimator.SetTrigger(this.TalkAnimTrigger);
        if (NeedsSwitchFromIdle)
        {
            yield return new WaitForSeconds(this.SwitchOnBubbleDelay);
        }
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.ShowBubbleID(
            newSentence,
            this.BubbleParent.transform,
            this.CanMirrorBubble,
            false,
            1,
            false
        );
        // The index advances only for sentences taken from the array, so a ManualTalk call does
        // not skip one.
        if (sentence == "")
        {
            this.SentenceId++;
        }
        float SentWaitTime = sentenceTime;
        // A time of 0 falls back to the SentenceTime field, which is 1.5 seconds by default.
        if (sentenceTime == 0f)
        {
            SentWaitTime = this.SentenceTime;
        }
        yield return new WaitForSeconds(SentWaitTime);
        Main.Get().BubbleManagerInstance.HideBubble();
        this.TalkingAnimator.SetTrigger(this.IdleAnimTrigger);
        this.Talking = false;
        this.Idle = true;
        // Clearing the handle leaves ManualTalk and FixedUpdate with no coroutine to stop.
        this.coroutineBubble = null;
        yield break;
    }
}
