/*
 * Plays a timed firing pattern over the EnemyGun children of GunsParent. Each GunSequence fires
 * every gun whose GunSequencerId matches, starting at its Time, BurstCount times, BurstDeltaTime
 * apart, within a loop of SequenceLoopTime seconds. OnEnable wraps TimeShift into the loop and
 * marks shots already past as launched without firing them. Update advances time, resets all
 * sequences when the loop wraps, and fires the shots that are due.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyGunSequencer : MonoBehaviour
{
    private float ActualTime = 0;
    public float TimeShift = 0;
    public float SequenceLoopTime = 0;
    public bool HideWhenPerformed = false;
    public GameObject GunsParent;

    [System.Serializable]
    public class GunSequence
    {
        public int GunId;
        public float Time;
        public int BurstCount = 1;
        public float BurstDeltaTime;

        /// <summary>
        /// Launched counts the burst's shots already handled this loop; BurstDone stops counting
        /// after BurstCount.
        /// </summary>
        [HideInInspector]
        public int Launched;
        [HideInInspector]
        public bool BurstDone = false;
    }

    public GunSequence[] GunSequences;
    private EnemyGun[] GunInstances;

    private void OnEnable()
    {
        if(GunsParent == null)
        {
            GunsParent = this.gameObject;
        }
        GunInstances = GunsParent.GetComponentsInChildren<EnemyGun>();

        ResetSequence();

        ActualTime = TimeShift;
        // Example: a TimeShift of 2.5 with a loop of 2 becomes 0.5, and -0.5 becomes 1.5.
        while (SequenceLoopTime > 0 && (ActualTime < 0 || ActualTime > SequenceLoopTime))
        {
            if (ActualTime < 0)
            {
                ActualTime += SequenceLoopTime;
            }
            if (ActualTime > SequenceLoopTime)
            {
                ActualTime -= SequenceLoopTime;
            }
        }
        if (ActualTime > SequenceLoopTime)
        {
            ActualTime -= SequenceLoopTime;
        }
        FireCheck(false);
    }

    private List<EnemyGun> GetGunById(int id)
    {
        List<EnemyGun> ret = new List<EnemyGun>();
        for (int i = 0; i < GunInstances.Length; i++)
        {
            if(GunInstances[i].GunSequencerId == id)
            {
                ret.Add(GunInstances[i]);
            }
        }
        return ret;
    }

    private void FireCheck(bool animate)
    {
        // Example: at time 0.5, a sequence with Time 0.3 and three shots 0.1 apart counts the
        // shots at 0.3, 0.4 and 0.5 and is marked done; with animate false, none of them fire.
        for (int i = 0; i < GunSequences.Length; i++)
        {
            // At enable, a shot exactly at the current time is left uncounted, so the first Update
            // fires it.
            if (ActualTime == GunSequences[i].Time && animate == false)
            {
                this.GunSequences[i].Launched = 0;
            }
            else while (ActualTime >= GunSequences[i].Time + GunSequences[i].Launched*GunSequences[i].BurstDeltaTime && GunSequences[i].BurstDone == false)
            {
                if (animate)
                {
                    List<EnemyGun> ls = GetGunById(GunSequences[i].GunId);
                    for (int j = 0; j < ls.Count; j++)
                    {
                        ls[j].Fire();
                    }
                }
                GunSequences[i].Launched++;
                if (GunSequences[i].Launched >= GunSequences[i].BurstCount)
                {
                    GunSequences[i].BurstDone = true;
                }
            }
        }
    }

    private void ResetSequence()
    {
        for (int i = 0; i < GunSequences.Length; i++)
        {
            this.GunSequences[i].Launched = 0;
            this.GunSequences[i].BurstDone = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        ActualTime += Time.deltaTime;
        if (ActualTime > SequenceLoopTime)
        {
            ActualTime -= SequenceLoopTime;
            this.ResetSequence();
            if (HideWhenPerformed)
            {
                // Deactivating ends the pattern; re-enabling runs OnEnable again and restarts it
                // from TimeShift.
                this.gameObject.SetActive(false);
            }
        }

        FireCheck(true);
    }
}
