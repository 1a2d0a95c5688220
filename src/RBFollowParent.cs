/*
 * Keeps this object on another object's position. A plain transform is snapped there, while a
 * Rigidbody2D is steered by velocity in FixedUpdate so that physics still applies.
 */
using UnityEngine;

public class RBFollowParent : MonoBehaviour
{
    public bool SpeedLimit=true;
    public GameObject ObjectToFollow;
    Rigidbody2D RB;
    // Start is called before the first frame update
    void Start()
    {
        RB = GetComponent<Rigidbody2D>();
        if (ObjectToFollow == null)
        {
            return;
        }
        if (RB == null)
        {
            transform.position = ObjectToFollow.transform.position;
        }
        else
        {
            RB.transform.position = ObjectToFollow.transform.position;
        }
    }

    void FixedUpdate()
    {
        if (ObjectToFollow == null)
        {
            return;
        }
        if (RB == null) {
            transform.position = ObjectToFollow.transform.position;
        } else 
        {
            // The velocity covers 80% of the gap in one physics step; for example, a 1 unit gap
            // with a 0.02 s step gives 40 units per second.
            Vector2 Speed = (ObjectToFollow.transform.position - RB.transform.position ) / Time.fixedDeltaTime*0.8f;
            // The 150 cap applies only when SpeedLimit is set.
            if (Speed.magnitude > 150&&SpeedLimit)
            {
                Speed = Speed.normalized * 150;
            }
            // Below 5 units per second the body is placed on the target and its velocity is
            // zeroed, so it doesn't keep creeping toward it.
            if (Speed.magnitude<5)
            {
                Speed = Vector2.zero;
                RB.MovePosition(ObjectToFollow.transform.position );
            }
            RB.velocity = Speed;
        }
        
    }
}
