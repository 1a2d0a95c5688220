using UnityEngine;

public class FollowPlayerPositionOnLine : MonoBehaviour
{
    public GameObject LimitA;
    public GameObject LimitB;

    private void OnEnable()
    {
        MoveToPos();
    }

    private void FixedUpdate()
    {
        MoveToPos();
    }

    void MoveToPos()
    {
        // The final true is passed to Helper.NearestPointOnLine together with the two limits.
        transform.position = Helper.NearestPointOnLine(LimitA.transform.position,
            LimitB.transform.position, Player.Get().transform.position, true);
    }
}
