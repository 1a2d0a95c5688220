/*
 * Each time this object is enabled, it turns ObjectToReset off after TimeToHide, then back on
 * after TimeToReset. It then disables itself, so re-enabling it starts the cycle again.
 */
using UnityEngine;

public class ResetObjectInTime : MonoBehaviour
{
    public float TimeToReset=0.5f;
    public float TimeToHide=0.1f;

    public GameObject ObjectToReset;
    bool Hidden = false;
    float ActualTime = 0;
    private void OnEnable()
    {
        Hidden = false;
        ActualTime = 0;
    }
    void Update()
    {
        ActualTime += Time.deltaTime;
        // Hidden limits the deactivation to once per cycle.
        if (ActualTime >= TimeToHide && Hidden == false)
        {
            Hidden = true;
            ObjectToReset.SetActive(false);
        }
        if (ActualTime >= TimeToReset)
        {
            ObjectToReset.SetActive(true);
            gameObject.SetActive(false);
        }
    }
}
