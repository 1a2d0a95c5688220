/*
 * Turns bodies inside a trigger into values sent to a TriggerOutput. The physics callbacks keep a
 * count of qualifying bodies, and LateUpdate watches that count for edges. When the count rises
 * from zero, the enter value is sent at once; when it falls to zero, the exit value waits for the
 * timeout. With OnlyOnce set, counting stops after the first value is sent until the component is
 * re-enabled.
 */
using System;
using UnityEngine;



public class TriggerEnter : MonoBehaviour
{
    /// <summary>
    /// Seconds the zone must stay empty before the exit value is sent; zero or less sends it on the
    /// frame the count reaches zero.
    /// </summary>
    public float TriggerTimeOut;
    [HideInInspector] public float ActualTime;
    [HideInInspector] public int IsInTrigger;
    int IsInTriggerLast;
    public bool ForRobot = true;
    public bool ForEnergy = true;
    public bool OnlyOnce = true;
    bool Visited;
    public bool ForProps = true;


    public int OnEnterTriggerValue;
    public int OnExitTriggerValue;


    public TriggerOutput Trigger;

    private void OnEnable()
    {
        IsInTrigger = 0;
        IsInTriggerLast = 0;
        ActualTime = TriggerTimeOut;
        if (OnlyOnce)
        {
            Visited = false;
        }
    }

    private void Awake()
    {
        if (Trigger == null)
        {
            Trigger = GetComponent<TriggerOutput>();
        }
    }

    private void LateUpdate()
    {
        if (IsInTrigger > 0 && TriggerTimeOut > 0)
        {
            ActualTime = 0;
        }
        else
        {
            ActualTime += Time.deltaTime;
            if (ActualTime > TriggerTimeOut)
            {
                ActualTime = TriggerTimeOut;
            }
        }

        if ((IsInTrigger > 0 && IsInTriggerLast == 0)
            || (IsInTrigger == 0 && IsInTriggerLast > 0))
        {
            if (IsInTrigger > 0)
            {
                SetOutputTrigger(OnEnterTriggerValue);
            }
            else
            {
                // Returning early skips updating IsInTriggerLast, so the falling edge is seen
                // again each frame until the timer is full. For example, with a 1 s timeout the
                // exit value goes out about a second after the last body leaves. If a body returns
                // first, no edge is seen and nothing is sent.
                if (ActualTime < TriggerTimeOut)
                {
                    return;
                }
                SetOutputTrigger(OnExitTriggerValue);
            }
        }
        IsInTriggerLast = IsInTrigger;
    }

    
    void SetOutputTrigger(int newValue)
    {
        Visited = true;
        Trigger.SetTrigger(newValue);
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        // Enters are ignored once a value has been sent under OnlyOnce, and also when there is no
        // TriggerOutput to receive a value.
        if ((OnlyOnce && Visited) || (Trigger == null)) return;

        if (col.gameObject.layer == (int)PhysicsLayer.PLAYER && col.gameObject.tag == "Player" && PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot && ForRobot)
        {
            IsInTrigger++;
        }

        if (col.gameObject.layer == (int)PhysicsLayer.PLAYERDEBRIS && col.gameObject.tag == "Energy" && PlayerStates.Instance.ActualForm == PlayerStates.Type.Energy && ForEnergy)
        {
            IsInTrigger++;
        }

        // Any object on layer 10 counts when ForProps is set, with no tag or form check.
        if (col.gameObject.layer == 10 && ForProps)
        {
            IsInTrigger++;
        }

    }
    void OnTriggerExit2D(Collider2D col)
    {
        if ((OnlyOnce && Visited) || (Trigger == null)) return;

        // An exit counts whatever the form is now, so a body that entered before a form change
        // still leaves.
        if (col.gameObject.layer == (int)PhysicsLayer.PLAYER && col.gameObject.tag == "Player" && ForRobot)
        {
            IsInTrigger--;
        }

        if (col.gameObject.layer == (int)PhysicsLayer.PLAYERDEBRIS && col.gameObject.tag == "Energy" && ForEnergy)
        {
            IsInTrigger--;
        }

        if (col.gameObject.layer == 10 && ForProps)
        {
            IsInTrigger--;
            Debug.Log("Prop Exited Trigger");
        }


        // Exits can outnumber counted enters, for example when a body entered in the other form,
        // so the count is floored at zero.
        if (IsInTrigger < 0) IsInTrigger = 0;
    }
}
