/*
 * On each physics step, blends the crate's velocity toward a per-axis scaled copy, damping axes
 * whose SlowingVector weight is below one. It then caps the speed at VelocityLimit when that is
 * positive.
 */
using UnityEngine;

public class MovingCrate : MonoBehaviour
{
    public Vector2 SlowingVector = new Vector2(0,1);
    public float SlowingStrength = 5;

    Rigidbody2D Rb;
    public float VelocityLimit;

    // Start is called before the first frame update
    void Start()
    {
        Rb = GetComponent<Rigidbody2D>();
    }

    void FixedUpdate()
    {
        Vector3 slowedVelocity = Rb.velocity;
        slowedVelocity.x *= SlowingVector.x;
        slowedVelocity.y *= SlowingVector.y;


        // Example: strength 5 and a 0.02 s step give a blend of 0.1, so with the default vector an
        // x speed of 10 drops to 9.
        Rb.velocity = Vector3.Lerp(Rb.velocity, slowedVelocity, Time.deltaTime * SlowingStrength);

        if(VelocityLimit > 0)
        {
            if(Rb.velocity.magnitude > VelocityLimit)
            {
                Rb.velocity = Rb.velocity.normalized * VelocityLimit;
            }
        }
    }

}
