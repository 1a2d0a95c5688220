using UnityEngine;

public class FlippingToPlayer : MonoBehaviour
{
    public Transform Parent;
    private int Flip = 1;
    public bool FlippedX = false;

    void Start()
    {
        if (FlippedX)
        {
            Flip = 1;
        }
        else
        {
            Flip = -1;
        }
        FlipObject();
    }

    private void FlipObject()
    {
        // With FlippedX off, a parent to the right of the player gets scale -1. A parent level
        // with or to the left of the player gets 1.
        if (Parent.position.x - Player.Get().transform.position.x > 0)
        {
            transform.localScale = new Vector3(Flip, 1, 1);
        }
        else
        {
            transform.localScale = new Vector3(-Flip, 1, 1);
        }
    }

    void FixedUpdate()
    {
        FlipObject();
    }
}
