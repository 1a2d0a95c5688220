/*
 * Sets one TriggerOutput to TriggerFinalState while every listed trigger holds its CorrectState,
 * and back to TriggerInitialState otherwise, writing only when the result changes.
 */
using System;
using UnityEngine;

public class TriggerCombiner : MonoBehaviour
{
    public TriggerOutput TriggerToSet;
    public int TriggerInitialState;
    public int TriggerFinalState;
    public TriggerCombiner.Triggers[] TriggersArray;
    private int TriggerLastState;

    private void Start()
    {
        this.TriggerToSet.SetTrigger(this.TriggerInitialState);
        // TriggerLastState caches what was last written, so SetTrigger is called only on
        // transitions. Any value written to TriggerToSet from elsewhere is not compared against.
        this.TriggerLastState = this.TriggerInitialState;
    }

    private bool CheckTriggers()
    {
        bool isCorrect = false;
        int correctTriggersNum = 0;
        for (int i = 0; i < this.TriggersArray.Length; i++)
        {
            if (this.TriggersArray[i].TriggerToCheck.TriggerState == this.TriggersArray[i].CorrectState)
            {
                correctTriggersNum++;
            }
        }
        // All entries must match. With an empty TriggersArray the count is 0 and so is the length,
        // so the result is always true.
        if (correctTriggersNum == this.TriggersArray.Length)
        {
            isCorrect = true;
        }
        return isCorrect;
    }

    private void Update()
    {
        if (this.CheckTriggers())
        {
            if (this.TriggerLastState != this.TriggerFinalState)
            {
                this.TriggerToSet.SetTrigger(this.TriggerFinalState);
                this.TriggerLastState = this.TriggerFinalState;
                return;
            }
        }
        else if (this.TriggerLastState != this.TriggerInitialState)
        {
            this.TriggerToSet.SetTrigger(this.TriggerInitialState);
            this.TriggerLastState = this.TriggerInitialState;
        }
    }

    [Serializable]
    public class Triggers
    {
        public TriggerOutput TriggerToCheck;
        public int CorrectState;
    }
}
