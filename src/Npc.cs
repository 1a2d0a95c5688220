/*
 * Walks an NPC along the x axis to a target and sets its facing through the sign of its global x
 * scale, -1 meaning left, firing the Walk and Idle animator triggers. Update moves it at WalkSpeed
 * until it passes the target, then snaps it to the target's x. While it is idle with
 * LookingAtPlayer set, it turns toward the player every frame.
 */
using UnityEngine;

public class Npc : MonoBehaviour {

    public Animator NpcAnimator;

    public bool IsWalking;
    public float WalkSpeed;
    public bool LookingAtPlayer;

    Vector2 GoToPosition;
    float GoToDirection;

    //-------------------------------------------
    //  Void

    // Update is called once per frame
    void Update () {

        if (IsWalking) {

            // Arrival is detected when the remaining distance changes sign from the starting
            // direction. Mathf.Sign of 0 is 1, so an NPC approaching from the left steps once past
            // the target before snapping.
            if (Mathf.Sign(GoToPosition.x - transform.position.x) != Mathf.Sign(GoToDirection)) {
                Vector2 pos = GoToPosition;
                // Only x is taken from the target; y is kept and z becomes 0.
                pos.y = transform.position.y;
                transform.position = pos;
                StopWalking();
            }
            else {
                transform.position += WalkSpeed * Time.deltaTime * Mathf.Sign(GoToDirection) * Vector3.right;
            }

        }
        else if (LookingAtPlayer) {
            if (PlayerIsOnLeftSide()) {
                SwitchPosition(true);
            }
            else {
                SwitchPosition(false);
            }
        }

    }

    bool PlayerIsOnLeftSide() {
        if (Player.Get().transform.position.x < transform.position.x) {
            return true;
        }
        else {
            return false;
        }
    }

    //--------------------------------------
    //  Control

    public void SetPosition(Vector3 where, bool left) {
        transform.position = where;
        StopWalking();
        SwitchPosition(left);
    }

    public void WalkToPosition(Vector3 where) {

        if (transform.position != where) {
            // The Walk trigger fires only when starting from rest, so retargeting mid-walk does
            // not restart the animation.
            if (!IsWalking) {
                NpcAnimator.SetTrigger("Walk");
            }
            IsWalking = true;
            GoToPosition = where;
            GoToDirection = where.x - transform.position.x;
            Helper.SetGlobalScale(transform, new Vector3( Mathf.Sign(GoToDirection), 1, 1));
        }

    }

    public void StopWalking() {
        IsWalking = false;
        NpcAnimator.SetTrigger("Idle");
    }

    public void SwitchPosition(bool left) {
        if (left) {
            Helper.SetGlobalScale(transform, new Vector3(-1, 1, 1));
        }
        else {
            Helper.SetGlobalScale(transform, new Vector3(1, 1, 1));
        }
    }
}
