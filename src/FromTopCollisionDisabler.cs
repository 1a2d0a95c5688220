using UnityEngine;

public class FromTopCollisionDisabler : MonoBehaviour
{
    public float Shift;
    Collider2D Coll;


    void Start()
    {
        Coll = GetComponent<Collider2D>();
    }

    void FixedUpdate()
    {
        // Without a Collider2D on this object, the component does nothing.
        if (Coll == null)
        {
            return;
        }

        if (PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot &&
            Player.Get().transform.position.y < (transform.position.y + Shift))
        {
            Coll.enabled = false;
        }
        else
        {
            Coll.enabled = true;
        }
    }
}
