/*
 * Scrolls this object along one local axis at Speed, wrapping the offset back into 0 to Length so
 * the motion loops forever in either direction.
 */
using UnityEngine;

public class CloudsScrolling : MonoBehaviour
{
    public bool X_Axis = true;

    public float Length;
    public float Speed;
    private float ActualPosition;

    void Start()
    {

    }

    void Update()
    {
        ActualPosition += Time.deltaTime * Speed;
        // With Length 100, a position of 101 wraps to 1 and a position of -2 wraps to 98.
        if (ActualPosition > Length)
        {
            ActualPosition -= Length;
        } else if (ActualPosition < 0) {
            ActualPosition += Length;
        }

        if (X_Axis)
        {
            // Assigning a Vector2 also sets the local z to zero.
            transform.localPosition = new Vector2(ActualPosition, transform.localPosition.y);
        }
        else
        {
            transform.localPosition = new Vector2(transform.localPosition.x, ActualPosition);
        }
    }
}
