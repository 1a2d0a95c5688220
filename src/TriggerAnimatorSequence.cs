/*
 * Runs a timed list of actions when a watched TriggerOutput reaches LaunchingTriggerValue. Each
 * Sequence entry fires once when the scaled clock passes its Delay. It can toggle an object, set
 * an animator trigger, switch music, and point the camera at the player or at another object.
 * Update tracks the trigger value, decides whether the clock runs, fires due entries and restarts
 * the list when looping. ResetAnimation clears the entries only while InitDone is false, so with
 * RepeatReset off only the first reset (from OnEnable) takes effect and later ones are ignored.
 */
using System;
using UnityEngine;

public class TriggerAnimatorSequence : MonoBehaviour
{
    public string TriggerComment;
    public TriggerOutput TriggerToCheck;
    public int ActualTriggerValue = 0;
    public int LaunchingTriggerValue = 0;
    public bool Looped;
    // negative value - unlimited loops
    public int NumberOfLoops = -1;
    // if true - if sequence is playing and status changes, sequence will reset
    public bool InterruptLoop = true;
    // if true - animator sequence will repeat if status changes
    public bool RepeatReset = true;
    // speed-up animation with parameter, default => 1f
    public float TimeMultiplier = 1f;
    private bool InitDone;
    /// <summary>
    /// Launched is set once the clock has run, or when a reset found the trigger at its launching
    /// value. It gates interrupt restarts and non-interrupting loops.
    /// </summary>
    private bool Launched;
    private float EndTime;
    public float ActualTime;
    public TriggerAnimatorSequence.Animation[] Sequence;

    private void OnEnable()
    {
        // EndTime is the largest Delay, so one pass ends when the last entry is due. With an empty
        // Sequence it stays 0.
        for (int i = 0; i < this.Sequence.Length; i++)
        {
            if (this.Sequence[i].Delay > this.EndTime)
            {
                this.EndTime = this.Sequence[i].Delay;
            }
        }
        this.ResetAnimation();
    }

    private void Update()
    {
        // With no trigger assigned, the sequence counts as always at its launching value.
        if (this.TriggerToCheck == null)
        {
            this.ActualTriggerValue = this.LaunchingTriggerValue;
        }
        else if (this.TriggerToCheck.TriggerState != this.ActualTriggerValue)
        {
            this.ActualTriggerValue = this.TriggerToCheck.TriggerState;
            // When the trigger changes back to the launching value, a sequence that has already
            // started restarts from zero if InterruptLoop is set.
            if (this.LaunchingTriggerValue == this.ActualTriggerValue && this.InterruptLoop && this.Launched)
            {
                this.ResetAnimation();
            }
        }
        // Away from the launching value the clock stops. The exception is a looped sequence that
        // has started with InterruptLoop off, which keeps playing.
        if (this.LaunchingTriggerValue != this.ActualTriggerValue)
        {
            bool ExitFlag = true;
            if (this.Looped && this.Launched && !this.InterruptLoop)
            {
                ExitFlag = false;
            }
            if (ExitFlag)
            {
                return;
            }
        }
        // TimeMultiplier scales the clock; with 2, an entry with a 4-second Delay fires after 2
        // seconds.
        this.ActualTime += Time.deltaTime * this.TimeMultiplier;
        this.Launched = true;
        for (int i = 0; i < this.Sequence.Length; i++)
        {
            if (this.ActualTime >= this.Sequence[i].Delay && !this.Sequence[i].WasLaunched)
            {
                this.Sequence[i].WasLaunched = true;
                if (this.Sequence[i].GameObjectToActivate != null)
                {
                    this.Sequence[i].GameObjectToActivate.SetActive(this.Sequence[i].GameObjectVisibility);
                }
                if(this.Sequence[i].ObjectAnimator != null)
                {
                    this.Sequence[i].ObjectAnimator.SetTrigger(this.Sequence[i].AnimTriggerName);
                }
                // Any non-negative Music value switches the track, and -1 leaves the music alone.
                if(this.Sequence[i].Music >= 0)
                {
                    MusicJukebox.Get().PlayMusic(this.Sequence[i].Music, 0f, false);
                }
                // In Energy form the camera follows the energy object; otherwise it follows the
                // player's camera target. In an entry with both, ObjectToFollowByCamera is set
                // after this.
                if (this.Sequence[i].FollowPlayer)
                {
                    if(PlayerStates.Instance.ActualForm == PlayerStates.Type.Energy)
                    {
                        GameObject goAim = PlayerStates.Instance.GetEnergyObject().gameObject;
                        if (goAim != null)
                        {
                            Main.Get().MainCamera.SetObjectToFollow(goAim, this.Sequence[i].CameraTransitionTime);
                        }
                    }
                    else
                    {
                        Main.Get().MainCamera.SetObjectToFollow(Player.Get().CameraFollowPlayer, this.Sequence[i].CameraTransitionTime);
                    }
                }
                if(this.Sequence[i].ObjectToFollowByCamera != null)
                {
                    Main.Get().MainCamera.SetObjectToFollow(this.Sequence[i].ObjectToFollowByCamera, this.Sequence[i].CameraTransitionTime);
                }
            }
        }
        // NumberOfLoops counts passes. Below 1 it loops forever while still being decremented, and
        // above 1 it allows another pass. For example, 3 becomes 2 and then 1, giving three passes
        // in all, and at 1 the list stops after its pass.
        if (this.Looped && this.ActualTime >= this.EndTime && (this.NumberOfLoops < 1 || this.NumberOfLoops > 1))
        {
            this.NumberOfLoops--;
            this.ResetAnimation();
        }
    }

    private void ResetAnimation()
    {
        // Launched mirrors whether the trigger already holds the launching value when the reset
        // happens.
        if (!this.InitDone)
        {
            for (int i = 0; i < this.Sequence.Length; i++)
            {
                this.Sequence[i].WasLaunched = false;
            }

            this.ActualTime = 0f;
            if (this.LaunchingTriggerValue == this.ActualTriggerValue)
            {
                this.Launched = true;
            }
            else
            {
                this.Launched = false;
            }
        }
        if (this.RepeatReset)
        {
            this.InitDone = false;
            return;
        }
        this.InitDone = true;
    }

    [Serializable]
    public class Animation
    {
        public string SequenceComment;
        // delay before action
        public float Delay;

        public Animator ObjectAnimator;
        // animator trigger to set
        public string AnimTriggerName;

        // object to switch by game object visibility
        public GameObject GameObjectToActivate;
        public bool GameObjectVisibility;

        // music to output, (-1 = no music switch)
        public int Music = -1;

        [HideInInspector]
        public bool WasLaunched;
        
        //object to follow by camera
        public GameObject ObjectToFollowByCamera;
        // camera transition time
        public float CameraTransitionTime = 2f;
        public bool FollowPlayer;
    }
}
