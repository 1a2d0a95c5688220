/*
 * Cancels out the local scale of a chosen object by dividing this object's starting local scale by
 * it, axis by axis, every frame.
 */
using UnityEngine;

public class ResetHiearchyScale : MonoBehaviour
{
    public GameObject ParentScale;
    Vector3 InitialScale;
    // Start is called before the first frame update
    void Start()
    {

        InitialScale = transform.localScale;
        SetScale();
    }

    void Update()
    {
        SetScale();
    }
    void SetScale()
    {

        // Example: a starting scale of 1 under a ParentScale of 2 gives 0.5. A zero component on
        // ParentScale gives an infinite or NaN value on that axis.
        Vector3 FalseScale = Vector3.zero;
        FalseScale.x = (InitialScale.x / ParentScale.transform.localScale.x);
        FalseScale.y = (InitialScale.y / ParentScale.transform.localScale.y);

        FalseScale.z = (InitialScale.z / ParentScale.transform.localScale.z);
        transform.localScale = FalseScale;
    }
}
