/*
 * Each time its object is enabled, it sends one target index, transition and duration to the
 * linked InterpolatePositions and then switches itself off again.
 */
using UnityEngine;

public class InterpolatePositionSetNew : MonoBehaviour
{
    public InterpolatePositions InterpolatePositionsScript;
    public int PosIndexToReach = 0;

    public float TimeToReach = 0;
    public InterpolatePositions.Transitions Transition = InterpolatePositions.Transitions.Linear;

    void OnEnable()
    {
        InterpolatePositionsScript.SetNewPos(PosIndexToReach, Transition, TimeToReach);
        gameObject.SetActive(false);
    }

}
