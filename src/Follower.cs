using System.Collections.Generic;
using UnityEngine;

public class Follower : MonoBehaviour
{
    float Delay;
    float ActualDelayTime;
    bool Activated;
    public float UpdateFrequency = 0.1f;
    float ActualTime;
    int CurrentPositionID;

    public List<Vector2> Positions;
    public List<Quaternion> Rotations;

    public GameObject ObjectToMove;
    SetFollower ObjectToFollow;

    /// <summary>
    /// Must be called before Update does anything, since Positions stays null until then. Calling
    /// it again restarts the replay from the current pose.
    /// </summary>
    public void Init(SetFollower follower)
    {
        ObjectToFollow = follower;
        Delay = follower.Delay;
        ObjectToMove.SetActive(false);
        Activated = false;

        Positions = new List<Vector2>();
        Rotations = new List<Quaternion>();
        Positions.Add(ObjectToFollow.transform.position);
        Rotations.Add(ObjectToFollow.transform.rotation);

        ObjectToMove.transform.position = ObjectToFollow.transform.position;
        ObjectToMove.transform.rotation = ObjectToFollow.transform.rotation;

        CurrentPositionID = 0;

        ActualDelayTime = 0;
        ActualTime = 0;
    }

    void SetPosition()
    {
        if (!Activated)
        {
            return;
        }

        // Index 0 has no previous sample, so nothing moves before the first advance. At ActualTime
        // 0.05 with the default 0.1 s interval, the pose is halfway between the last two samples.
        if (CurrentPositionID > 0)
        {
            ObjectToMove.transform.position = Vector2.Lerp(
                Positions[CurrentPositionID - 1],
                Positions[CurrentPositionID],
                ActualTime / UpdateFrequency);
            ObjectToMove.transform.rotation = Quaternion.Lerp(
                Rotations[CurrentPositionID - 1],
                Rotations[CurrentPositionID],
                ActualTime / UpdateFrequency);
        }
    }

    void Update()
    {
        if (Positions == null)
        {
            return;
        }

        ActualDelayTime += Time.deltaTime;

        if (ActualDelayTime >= Delay)
        {
            Activated = true;
            ObjectToMove.SetActive(true);
        }

        ActualTime += Time.deltaTime;

        if (ActualTime >= UpdateFrequency)
        {
            // Subtracting keeps the leftover time instead of discarding it. A long frame still
            // advances only one sample, and the catch-up happens on later frames.
            ActualTime -= UpdateFrequency;

            if (ObjectToFollow != null && ObjectToFollow.isActiveAndEnabled)
            {
                Positions.Add(ObjectToFollow.transform.position);
                Rotations.Add(ObjectToFollow.transform.rotation);
            }

            if (Activated)
            {
                CurrentPositionID += 1;
            }

            // Reaching the end of the lists means nothing is left to replay, so the follower is
            // removed before it indexes past the last sample.
            if (CurrentPositionID >= Positions.Count)
            {
                Destroy(gameObject);
                return;
            }
        }

        SetPosition();
    }
}
