/*
 * Oscillates this object along MovementVector with a sine wave around its start position. It moves
 * the Rigidbody2D in FixedUpdate when one is present, and otherwise sets the local position in
 * Update.
 */
using UnityEngine;

public class SinusMovement : MonoBehaviour
{
    private Rigidbody2D Rb;
    private Vector2 InitialPos;
    private float ActualTime;

    public float Amplitude = 10f;
    public Vector2 MovementVector = new Vector2(0f, 1f);
    public float LoopTime = 1f;
    public float TimeDelay;
    public bool RandomStart;

    void Start()
    {
        Rb = GetComponent<Rigidbody2D>();

        if (RandomStart)
        {
            ActualTime = Random.Range(0f, 1f);
        }
        else
        {
            ActualTime = TimeDelay;
        }

        // Without a Rigidbody2D the local position is stored; with one, the world position is
        // stored, since MovePosition works in world space.
        if (Rb == null)
        {
            InitialPos = transform.localPosition;
        }
        else
        {
            InitialPos = transform.position;
        }
    }

    void Update()
    {
        // ActualTime is a phase from 0 to 1: with LoopTime 2, a frame of 0.1 s adds 0.05, and
        // passing 1 wraps it back.
        ActualTime += Time.deltaTime / LoopTime;
        if(ActualTime > 1f)
        {
            ActualTime--;
        }

        if (Rb == null)
        {
            Vector2 Shift = Mathf.Sin(Mathf.PI * 2 * ActualTime) * MovementVector * Amplitude;
            transform.localPosition = InitialPos + Shift;
        }
    }

    void FixedUpdate()
    {
        if (Rb == null)
        {
            return;
        }

        Vector2 Shift = Mathf.Sin(Mathf.PI * 2 * ActualTime) * MovementVector * Amplitude;

        Rb.MovePosition(InitialPos + Shift);
    }
}
