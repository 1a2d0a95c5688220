/*
 * Removes its own object on load, in Awake when OnAwake is set and otherwise in Start, either
 * deactivating it (HideOnly) or destroying it after DestroyTime seconds.
 */
using UnityEngine;

public class DestroyOnLoad : MonoBehaviour
{
    public bool OnAwake = true;
    public bool HideOnly = false;
    public float DestroyTime = 0;

    private void Awake()
    {
        if(OnAwake)
        {
            HideObject();
        }
    }

    private void Start()
    {
        if(!OnAwake)
        {
            HideObject();
        }
    }

    void HideObject()
    {
        if(HideOnly)
        {
            this.gameObject.SetActive(false);
        }
        else
        {
            Destroy(this.gameObject, DestroyTime);
        }
    }
}
