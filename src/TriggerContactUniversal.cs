/*
 * Counts non-trigger colliders on either of two layers that overlap this trigger, and remembers
 * the last one to enter. Enter raises InContact and exit lowers it. OnEnable resets both fields,
 * and Initialized then shows whether any trigger event has run since.
 */
using UnityEngine;



public class TriggerContactUniversal : MonoBehaviour
{
    public int InContact;
    public int LayerToCheck;
    public int SecondaryLayerToCheck;
    public bool Initialized;
    public GameObject Parent;

    void OnTriggerEnter2D(Collider2D col)
    {
        Initialized = true;
        if (col.gameObject.layer == LayerToCheck || col.gameObject.layer == SecondaryLayerToCheck)
        {
            if (!col.isTrigger)
            {
                Parent = col.gameObject;
                InContact++;
            }
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        Initialized = true;
        if (col.gameObject.layer == LayerToCheck || col.gameObject.layer == SecondaryLayerToCheck)
        {
            if (!col.isTrigger)
            {
                Parent = null;
                InContact--;
            }
        }
    }

    private void OnEnable()
    {
        InContact = 0;
        Initialized = false;
    }
}
