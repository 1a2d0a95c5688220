/*
 * Places this object at the target's offset from ParentPosition, clamped to MaxDistance, or at its
 * local origin when there is no parent reference.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class StaringAtObject : MonoBehaviour
{
    public GameObject ParentPosition;
    public GameObject ObjectToFollow;
    public float MaxDistance;
    public bool FollowPlayer;

    private void Start()
    {
        if (FollowPlayer)
        {
            ObjectToFollow = Player.Get().gameObject;
        }
    }

    void Update()
    {
        if(ParentPosition == null)
        {
            transform.localPosition = Vector3.zero;
            return;
        }
        // With an offset of (30, 40) and MaxDistance 10, the length of 50 is cut to 10, giving (6,
        // 8).
        Vector2 Position = ObjectToFollow.transform.position - ParentPosition.transform.position;
        if (Position.magnitude > MaxDistance)
        {
            Position = Position.normalized * MaxDistance;
        }
        transform.localPosition = Position;
    }
}
