/*
 * Once enabled, waits Delay seconds, then sets each listed object's active state to its
 * StateAfterDelay and deactivates itself, so it acts once per enable.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class ShowWithDelay : MonoBehaviour
{
    [System.Serializable]
    public class ObjectElement
    {
        public GameObject ObjectToShow;
        public bool StateAfterDelay;
    }

    public float Delay;

    public ObjectElement[] ObjectsToShow;
    public bool CheckOnEnabled = true;

    private float ActualTime;

    /*
     * Another option to activate is using Trigger Object
     * It is then checked on every update
     * If left empty no checking is performed (old behavior)
     */
    public TriggerContactUniversal TriggerToCheck;

    private void OnEnable()
    {
        ActualTime = 0f;

        if(CheckOnEnabled)
        {
            // With CheckOnEnabled set and Delay 0, the objects are applied on the enable frame
            // rather than at the first Update.
            Check();
        }
    }

    private void Update()
    {
        ActualTime += Time.deltaTime;
        Check();
    }

    private void Check()
    {
        // Without TriggerToCheck the check always proceeds; with one, it proceeds only while
        // something is in contact, while the timer keeps running either way.
        bool canPerformCheck = false;
        if(TriggerToCheck == null)
        {
            canPerformCheck = true;
        }
        if (TriggerToCheck != null && TriggerToCheck.InContact > 0)
        {
            canPerformCheck = true;
        }

        if(!canPerformCheck)
        {
            return;
        }

        if (ActualTime >= Delay)
        {
            for (int i = 0; i < ObjectsToShow.Length; i++)
            {
                ObjectsToShow[i].ObjectToShow.SetActive(ObjectsToShow[i].StateAfterDelay);
            }
            gameObject.SetActive(false);
        }
    }
}
