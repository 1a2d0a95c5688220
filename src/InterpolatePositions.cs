/*
 * Moves ObjectToMove to a weighted average of the positions of a list of anchor objects. SetNewPos
 * stores each anchor's current weight as its start weight and picks its end weight. GetPos blends
 * start to end weight by an eased time factor and divides by the weight sum. Update writes the
 * result each frame, either snapping or smoothing toward it. Awake may insert a ZeroPos anchor at
 * the object's starting point, which moves every caller's index up by one slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class InterpolatePositions : MonoBehaviour
{
    public enum Transitions
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut
    }

    [System.Serializable]
    public class PositionObject
    {
        public GameObject PosObj;
        public float InWeight;
        public float OutWeight;
        public float ActualWeight;
    }

    public List<PositionObject> Positions;
    public Transitions ActualTransition = Transitions.Linear;
    public float TimeToReachPos = 0;
    public float LerpMovement = 2;
    public int NextPosIndexToReach = 0;

    float ActualTime = 0;
    public GameObject ObjectToMove;

    GameObject ZeroPos;

    void Awake()
    {
        // Positions must hold at least one entry here. The start anchor is only added when the
        // first entry is not already an object named "ZeroPos".
        if (Positions[0].PosObj.name != "ZeroPos")
        {
            ZeroPos = new GameObject("ZeroPos");
            ZeroPos.transform.parent = transform;
            ZeroPos.transform.position = ObjectToMove.transform.position;

            PositionObject zeroPositionObject = new PositionObject();
            zeroPositionObject.PosObj = ZeroPos;
            // Giving the start anchor a weight of 1 makes it the blend's starting point for the
            // first SetNewPos call.
            zeroPositionObject.ActualWeight = 1;
            Positions.Insert(0, zeroPositionObject);
        }

        SetNewPos(NextPosIndexToReach, ActualTransition, TimeToReachPos);
        // This snaps the object into place at once. At ActualTime 0 with a nonzero duration, only
        // the start weights count.
        ObjectToMove.transform.position = GetPos();
    }

    float GetWeightFromTime(float actualTime, float transitionTime)
    {
        float weight = 0;
        // A zero duration returns the end weight at once, which also avoids dividing by zero.
        if (transitionTime == 0) return 1;

        switch (ActualTransition)
        {
            case Transitions.Linear:
                weight = actualTime / transitionTime;
                break;
            // Slow start: sin(t·π/2 − π/2) + 1 gives 0 at t=0, about 0.29 halfway through and 1 at
            // the end.
            case Transitions.EaseIn:
                weight = actualTime / transitionTime * (Mathf.PI / 2.0f) - (Mathf.PI / 2.0f);
                weight = Mathf.Sin(weight) + 1;
                break;
            // Fast start: sin(t·π/2) gives about 0.71 halfway through.
            case Transitions.EaseOut:
                weight = actualTime / transitionTime * (Mathf.PI / 2.0f);
                weight = Mathf.Sin(weight);
                break;
            // Smooth at both ends: sin(t·π − π/2)/2 + 0.5 gives 0, then 0.5 halfway, then 1.
            case Transitions.EaseInOut:
                weight = actualTime / transitionTime * (Mathf.PI) - (Mathf.PI / 2.0f);
                weight = (Mathf.Sin(weight) / 2) + .5f;
                break;
        }

        return weight;
    }


    float GetTransitionWeight(float inWeight, float outWeight, float actualWeight)
    {
        // Mathf.Lerp clamps its factor to 0..1.
        return Mathf.Lerp(inWeight, outWeight, actualWeight);
    }

    Vector3 GetPos()
    {
        Vector3 newPos = Vector3.zero;
        float weight = GetWeightFromTime(ActualTime, TimeToReachPos);
        float sum = 0;

        for (int i = 0; i < Positions.Count; i++)
        {
            Positions[i].ActualWeight = GetTransitionWeight(Positions[i].InWeight, Positions[i].OutWeight, weight);
            sum += Positions[i].ActualWeight;
        }

        // Weights are divided by their sum, so they do not have to add up to 1. Anchors at x=0 and
        // x=10, each weighted 0.5 halfway through a linear move, give x=5. With all weights at
        // zero the object stays where it is.
        if (sum > 0)
        {
            for (int i = 0; i < Positions.Count; i++)
            {
                newPos += Positions[i].PosObj.transform.position * Positions[i].ActualWeight / sum;
            }
        }
        else
        {
            newPos = ObjectToMove.transform.position;
        }

        return newPos;

    }

    /// <summary>
    /// Because of the inserted start anchor, index n aims at list slot n+1.
    /// </summary>
    public void SetNewPos(int newPosIndex, Transitions trans, float time)
    {
        NextPosIndexToReach = newPosIndex;
        TimeToReachPos = time;
        ActualTime = 0;
        ActualTransition = trans;

        for (int i = 0; i < Positions.Count; i++)
        {
            // The current blended weight becomes the new start weight, so a move begun
            // mid-transition continues from where the object is.
            Positions[i].InWeight = Positions[i].ActualWeight;

            if ((newPosIndex + 1) == i)
            {
                Positions[i].OutWeight = 1;
            }
            else if (newPosIndex == -1) //to origin pos
            {
                Positions[i].OutWeight = Positions[i].ActualWeight;
            }
            else
            {
                Positions[i].OutWeight = 0;
            }

        }
    }

    void Update()
    {
        ActualTime += Time.deltaTime;
        // Clamping holds the time at the duration, so every easing curve stays on its end value.
        if (ActualTime > TimeToReachPos)
        {
            ActualTime = TimeToReachPos;
        }

        // Smoothing covers deltaTime·LerpMovement of the remaining gap each frame, about 3% per
        // frame at 60 fps with LerpMovement 2. With no smoothing or a zero duration, the object
        // snaps.
        if(LerpMovement > 0 && TimeToReachPos > 0)
        {
            ObjectToMove.transform.position = Vector3.Lerp(ObjectToMove.transform.position, GetPos(), Time.deltaTime * LerpMovement);
        }
        else
        {
            ObjectToMove.transform.position = GetPos();
        }


    }
}
