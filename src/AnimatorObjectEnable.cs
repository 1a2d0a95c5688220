/*
 * Activates one object from a list by index, then ignores further requests until ProtectionTime
 * seconds have been counted down in Update.
 */
using UnityEngine;

public class AnimatorObjectEnable : MonoBehaviour
{
    public GameObject[] ObjectsToShow;
    public float ProtectionTime = 0.2f;
    private float ActualTime;

    private void ShowObject(int index)
    {
        if(ObjectsToShow != null && ObjectsToShow.Length > index && ActualTime <= 0)
        {
            ObjectsToShow[index].SetActive(true);
            ActualTime = ProtectionTime;
        }
    }

    private void Update()
    {
        ActualTime -= Time.deltaTime;
        // Clamping keeps the countdown between 0 and ProtectionTime.
        ActualTime = Mathf.Clamp(ActualTime, 0, ProtectionTime);
    }
}
