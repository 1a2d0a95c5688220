/*
 * When enabled, it writes NewLimitMinMax into the path's CropTimeMinMax and switches itself off.
 * Without a path it stays active.
 */
using UnityEngine;

public class LimitPathMovement : MonoBehaviour
{
    public PathMovement PathToSet;
    public Vector2 NewLimitMinMax;

    void OnEnable()
    {
        if (PathToSet == null) return;
        PathToSet.CropTimeMinMax = NewLimitMinMax;
        gameObject.SetActive(false);
    }

}
