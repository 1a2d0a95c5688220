/*
 * Copies a parent transform's world rotation and position in every LateUpdate, optionally snapping
 * each axis to a multiple of a step size, so the object follows its target in coarse jumps.
 */
using UnityEngine;

public class PixelPerfectParentTransform : MonoBehaviour 
{
    public Transform Parent;
    public bool LinkToPlayer;
    public float RotationApproximation = 1.0f;
    public float PositionApproximation = 1.0f;
    private void OnEnable()
    {
        // LinkToPlayer overrides any assigned Parent; otherwise the hierarchy parent is used only
        // when none was set.
        if (LinkToPlayer)
        {
            Parent = Player.Get().transform;
        }
        else
        {
            if (Parent == null)
            {
                Parent = transform.parent;
            }
        }
    }

    private void LateUpdate()
    {
        Vector3 rot = Parent.eulerAngles;
        // Steps below 1 copy values unsnapped; a step of 45 turns a yaw of 100 into 90.
        if (RotationApproximation >= 1.0f)
        {
            transform.eulerAngles = new Vector3(Mathf.RoundToInt(rot.x / RotationApproximation) * RotationApproximation, Mathf.RoundToInt(rot.y / RotationApproximation) * RotationApproximation, Mathf.RoundToInt(rot.z / RotationApproximation) * RotationApproximation);
        }
        else
        {
            transform.eulerAngles = rot;
        }
    
        Vector3 pos = Parent.position;
        if (PositionApproximation >= 1.0f)
        {
            transform.position = new Vector3(Mathf.RoundToInt(pos.x / PositionApproximation) * PositionApproximation, Mathf.RoundToInt(pos.y / PositionApproximation) * PositionApproximation, Mathf.RoundToInt(pos.z / PositionApproximation) * PositionApproximation);
        }
        else
        {
            transform.position = pos;
        }
    }
}
