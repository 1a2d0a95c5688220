/*
 * Every frame, enables a trigger object while a path movement's relative time is at or beyond the
 * x value of a limit component's NewLimitMinMax, and disables it otherwise.
 */
using UnityEngine;

public class Sequence_AmbushWithMovingPlatform : MonoBehaviour
{
    public PathMovement PathToCheck;
    public LimitPathMovement Limits;
    public GameObject TriggerToEnable;
    void Update()
    {

        if (PathToCheck.ActualRelativeTime>=Limits.NewLimitMinMax.x)
        {
            TriggerToEnable.SetActive(true);
        }
        else
        {
            TriggerToEnable.SetActive(false);
        }
    }
}
