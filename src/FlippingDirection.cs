using UnityEngine;

public class FlippingDirection : MonoBehaviour
{
    public Transform Parent;

    bool isFlipped = true;
    public GameObject ObjectToFlip;
    public bool FlippedX = false;
    /// <summary>
    /// 1 when FlippedX is set, otherwise -1. Moving right uses this value and moving left uses its
    /// negative.
    /// </summary>
    private int FlippingMultiplier;

    private Vector2 lastPosition;

    void Start()
    {
        // The scale set below faces the right-moving way, so the first move left flips it.
        isFlipped = false;
        lastPosition = Parent.position;

        //если изначально объект нужно перевернуть
        FlippingMultiplier = (FlippedX) ? 1 : -1;
        transform.localScale = new Vector3(FlippingMultiplier, 1, 1);
    }

    private void FlipObject()
    {
        // An unchanged x matches neither branch, so standing still keeps the last facing.
        if (lastPosition.x < Parent.position.x && isFlipped)
        {
            if (ObjectToFlip == null)
            {
                transform.localScale = new Vector3(FlippingMultiplier, 1, 1);
            }
            else
            {
                ObjectToFlip.transform.localScale = new Vector3(FlippingMultiplier, 1, 1);
            }
            isFlipped = false;
        }
        else if (lastPosition.x > Parent.position.x && !isFlipped)
        {
            if (ObjectToFlip == null)
            {
                transform.localScale = new Vector3(-FlippingMultiplier, 1, 1);
            }
            else
            {
                ObjectToFlip.transform.localScale = new Vector3(-FlippingMultiplier, 1, 1);
            }
            isFlipped = true;
        }
    }

    void LateUpdate()
    {
        FlipObject();

        // Stored after flipping, so the next frame compares against this frame's position.
        lastPosition = Parent.position;
    }
}
