/*
 * Moves ObjectToMove over TimeToReachPos seconds from where it was when enabled to Destination's
 * current position, shaped by the chosen ease. Along the same curve it can also rotate it by
 * EndRotation degrees and scale it to EndScale. Local works in local coordinates; otherwise a
 * Rigidbody2D on this GameObject is moved with MovePosition. When time is up it snaps to the end
 * state and deactivates itself, so enabling it again restarts from the current position.
 */
using UnityEngine;


public class MoveToPositionInTimeLerp : MonoBehaviour
{

    public enum Eases { InOut, In, Out, Linear, };
    public Eases EaseInOut = Eases.Linear;
    public float TimeToReachPos;

    public GameObject Destination;
    public GameObject ObjectToMove;
    public Vector2 EndScale = Vector2.one;
    private Rigidbody2D MovingRB;


    private float ActualTime;
    
    private Vector3 InitialPosition;
    private Vector3 InitialScale;
    private float InitialRotation;
    public float EndRotation;
    public bool ResetRotationAtEnd;


    public bool Local;    // pouzit lokalne premenne

    bool Available()
    {
        bool available = true;

        if (ObjectToMove == null || Destination == null)
            available = false;

        return available;

    }

    private void OnEnable()
    {
        if (!Available())
            return;

        ActualTime = 0;
        MovingRB = GetComponent<Rigidbody2D>();



        if (Local)
        {
            InitialPosition = ObjectToMove.transform.localPosition;
        }
        else
        {
            InitialPosition = ObjectToMove.transform.position;
        }

        InitialRotation = ObjectToMove.transform.localEulerAngles.z;
        InitialScale = ObjectToMove.transform.localScale;
        ManualInit(ObjectToMove, Destination, TimeToReachPos, EaseInOut);
    }

    private void Start()
    {
       
    }

    /// <summary>
    /// Local mode writes localPosition even when a Rigidbody2D is present.
    /// </summary>
    void SetPos(Vector3 where)
    {
        if(Local)
        {
            ObjectToMove.transform.localPosition = where;
        } else
        {
            if (MovingRB)
                MovingRB.MovePosition(where);
            else
                ObjectToMove.transform.position = where;
        }
    }

    void Update()
    {

        ActualTime += Time.deltaTime;

        // This is checked before any division by TimeToReachPos, so a time of zero or less
        // finishes on the first frame.
        if (ActualTime >= TimeToReachPos)
        {
            if (Local)
                SetPos(Destination.transform.localPosition);
            else
                SetPos(Destination.transform.position);

            // The end rotation and scale are set as the end position is.
            if (EndRotation != 0)
                ObjectToMove.transform.localEulerAngles = new Vector3(0, 0, InitialRotation + EndRotation);
            if (EndScale != Vector2.one)
                ObjectToMove.transform.localScale = EndScale;

            // Applied after EndRotation, so it wins when both are set.
            if (ResetRotationAtEnd)
                ObjectToMove.transform.localEulerAngles = Vector3.zero;

            gameObject.SetActive(false);
            return;
        }
        Vector3 Pos = Vector3.zero;
        float t = 0;

        // Each ease maps x = ActualTime/TimeToReachPos. InOut is (1 - cos πx)/2, In is 1 -
        // cos(πx/2), and Out is sin(πx/2). At x = 0.5 they give 0.5, about 0.29 and about 0.71,
        // and Linear gives 0.5.
        if (EaseInOut == Eases.InOut)
        {
            t = 1 - (Mathf.Cos(Mathf.PI * ActualTime / TimeToReachPos) / 2 + 0.5f);
        }
        else if (EaseInOut == Eases.In)
        {
            t = (1 - Mathf.Cos(Mathf.PI / 2 * ActualTime / TimeToReachPos));
        }
        else if (EaseInOut == Eases.Out)
        {
            t = (Mathf.Sin(Mathf.PI / 2 * ActualTime / TimeToReachPos));
        }
        else
        {
            t = (ActualTime / TimeToReachPos);
        }

        // The end point is read every frame, so a moving Destination is followed.
        if (Local)
            Pos = Vector3.Lerp(InitialPosition, Destination.transform.localPosition, t);
        else
            Pos = Vector3.Lerp(InitialPosition, Destination.transform.position, t);

        // EndRotation 0 and EndScale (1,1) mean rotation and scale are left alone.
        if (EndRotation != 0)
        {
            float rotation = Mathf.Lerp(InitialRotation, InitialRotation + EndRotation, t);
            ObjectToMove.transform.localEulerAngles = new Vector3(0, 0, rotation);

        }

        if (EndScale != Vector2.one)
        {
            Vector2 scale = Vector2.Lerp(InitialScale,EndScale, t);
            ObjectToMove.transform.localScale = scale;



        }
        SetPos(Pos);
    }

    public void ManualInit(GameObject objectToMove, GameObject where, float timeToReachPos, Eases easeInOut)
    {
        ObjectToMove = objectToMove;
        Destination = where;
        TimeToReachPos = timeToReachPos;
        ActualTime = 0;
        EaseInOut = easeInOut;

        gameObject.SetActive(true);
    }

}
