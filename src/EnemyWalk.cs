using UnityEngine;

public class EnemyWalk : MonoBehaviour
{
    public Rigidbody2D RB;
    public float Speed;
    public bool Flipped;

    private void FixedUpdate()
    {
        var vel = RB.velocity;
        // A positive x scale moves left unless Flipped is set. For example, scale 1 and Speed 3,
        // not flipped, gives -3.
        vel.x = Mathf.Sign(RB.transform.localScale.x) * Speed * (Flipped ? 1 : -1);
        RB.velocity = vel;
    }

    private void OnDisable()
    {
        var vel = RB.velocity;
        vel.x = 0;
        RB.velocity = vel;
    }
}
