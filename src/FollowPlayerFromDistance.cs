using UnityEngine;

public class FollowPlayerFromDistance : MonoBehaviour
{
    public float RadiusFromPlayer = 128;
    public float ShiftY = 64;
    public float ShiftX = 40;
    public float Speed = 1.0f;


    Rigidbody2D MyRB;
    float ActualRadius;
    float ActualShiftX;
    Vector3 ActualCoor;

    void Start()
    {
        MyRB = GetComponent<Rigidbody2D>();
        ActualShiftX = 0;
        ActualRadius = RadiusFromPlayer;
    }

    void MoveToPosition(float deltaTime)
    {
        ActualRadius = Mathf.Lerp(ActualRadius, RadiusFromPlayer, deltaTime * Speed);
        ActualShiftX = Mathf.Lerp(ActualShiftX, Player.Get().transform.localScale.x * ShiftX, deltaTime * Speed);

        // The target keeps this object's bearing from the player and corrects only its distance.
        // If the object sits exactly on the player, the normalized offset is zero and only the
        // shifts remain.
        ActualCoor = Player.Get().transform.position +
            (transform.position - Player.Get().transform.position).normalized * ActualRadius +
            Vector3.up * ShiftY + Vector3.left * ActualShiftX;
        // Moving deltaTime * Speed of the gap each step gives an eased approach. With a 0.02 s
        // step and Speed 1, 2% of the gap closes per step.
        MyRB.MovePosition(Vector2.Lerp(transform.position, ActualCoor, deltaTime * Speed));
    }

    void FixedUpdate()
    {
        MoveToPosition(Time.fixedDeltaTime);
    }
}
