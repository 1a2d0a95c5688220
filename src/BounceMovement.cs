/*
 * Stores a direction and a countdown set by Init, which starts a 10-second timer and shows
 * ObjectToShow, while Update counts the timer down to zero. OnEnable caches the Rigidbody2D of
 * ObjectToMove.
 */
using UnityEngine;

public class BounceMovement : MonoBehaviour
{
    Vector2 MovementDirection;
    public bool Cropping;
    public GameObject ObjectToMove;
    public GameObject ObjectToShow;
    public float ActualTime;
    Rigidbody2D MovingRB;

    void OnEnable()
    {
        if (ObjectToMove != null)
        {
            MovingRB = ObjectToMove.GetComponent<Rigidbody2D>();
        }
    }

    void Update()
    {
        if (ActualTime <= 0)
        {
            ActualTime = 0;
            return;
        }
        ActualTime -= Time.deltaTime;
    }

    public void Init(Vector2 direction)
    {
        ActualTime = 10;
        MovementDirection = direction;
        if(ObjectToShow != null)
        {
            ObjectToShow.SetActive(true);
        }
    }
}
