/*
 * Plays an animator trigger on the same GameObject whenever a watched TriggerOutput changes value,
 * using TriggerStates to map each value to a trigger name. Values with no entry are still tracked
 * but play nothing.
 */
using System;
using UnityEngine;

public class TriggerAnimatorStates : MonoBehaviour
{
    public TriggerOutput TriggerToCheck;
    private Animator AnimatorToSet;
    public TriggerAnimatorStates.TriggerState[] TriggerStates;
    private int ActualTriggerValue;
    public string InitialAnimationTriggerName = "";
    public int InitialTriggerValue;

    private int GetTriggerId(int triggerValue)
    {
        // Returns the first matching entry, so later entries with a duplicate State are never
        // used. -1 means no match.
        int id = -1;
        for (int i = 0; i < this.TriggerStates.Length; i++)
        {
            if (triggerValue == this.TriggerStates[i].State)
            {
                return i;
            }
        }
        return id;
    }

    private void PlayAnimation(int TriggerValue)
    {
        int triggerId = this.GetTriggerId(TriggerValue);
        if (triggerId >= 0)
        {
            this.AnimatorToSet.SetTrigger(this.TriggerStates[triggerId].AnimTriggerName);
        }
    }

    private void Start()
    {
        this.AnimatorToSet = base.GetComponent<Animator>();
        // Starting from InitialTriggerValue means a trigger already at that value plays nothing on
        // the first step, while any other value plays its mapped animation.
        this.ActualTriggerValue = this.InitialTriggerValue;
        if (this.InitialAnimationTriggerName != "")
        {
            this.AnimatorToSet.SetTrigger(this.InitialAnimationTriggerName);
        }
    }

    private void FixedUpdate()
    {
        // Comparing with the last seen value makes each change fire once, checked every physics
        // step.
        if (this.ActualTriggerValue != this.TriggerToCheck.TriggerState)
        {
            this.ActualTriggerValue = this.TriggerToCheck.TriggerState;
            this.PlayAnimation(this.ActualTriggerValue);
        }
    }

    [Serializable]
    public class TriggerState
    {
        public int State;
        public string AnimTriggerName;
    }
}
