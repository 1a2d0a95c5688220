/*
 * Eases a PathMovement's TimeMultiplier toward FinalMultipier while a TriggerOutput holds the
 * launch value, and back toward zero otherwise. When PA is not assigned, it is taken from the
 * parent of ParentObject.
 */
using UnityEngine;



public class TriggerTrackMultiplierControl : MonoBehaviour
{
    public TriggerOutput TriggerToCheck;
    public int TriggerValueToLaunch = 1;
    public float LerpMultiplierSpeedUp = 0.5f;
    public float LerpMultiplierSpeedDown = 2f;
    public GameObject ParentObject;
    public PathMovement PA;

    public float FinalMultipier;

    private void Awake()
    {
        if (PA == null)
        {
            PA = ParentObject.transform.parent.GetComponent<PathMovement>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (PA == null)
        {
            return;
        }

        float speed = PA.TimeMultiplier;

        if (TriggerToCheck.TriggerState == TriggerValueToLaunch)
        {
            // Each frame closes deltaTime times the speed factor of the remaining gap; at 0.02 s
            // and 0.5 that is 1 percent.
            speed = Mathf.Lerp(speed, FinalMultipier, Time.deltaTime * LerpMultiplierSpeedUp);
        } else if ((FinalMultipier > 0 && speed > 0) || (FinalMultipier < 0 && speed < 0))
        {
            speed = Mathf.Lerp(speed, 0, Time.deltaTime * LerpMultiplierSpeedDown);
        }

        PA.TimeMultiplier = speed;
    }
}
