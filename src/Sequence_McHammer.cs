/*
 * Runs a boss fight that begins when the player enters a trigger zone. Start parks the boss and
 * prepares the stored StartSequence enumerator. FixedUpdate polls several TriggerOutput zones each
 * tick and launches each coroutine or TV line at most once, gated by its own flag. StartSequence
 * plays an intro jump, then loops, alternating leg-gun and rocket rounds, with two jumps toward
 * the player after each round. Jump and rocket targeting share FindEmptyPlace, which walks 32-unit
 * grid columns from the player and raycasts down to DestructibleProp ground; OccupiedPlaces keeps
 * one volley's rockets on separate cells. The fight ends when the boss lands over a column with no
 * such ground.
 */
using System.Collections;
using UnityEngine;

public class Sequence_McHammer : MonoBehaviour
{
    public MoveToPositionInTimeLerp MoveScript;
    public Animator BossAnimator;
    /// <summary>
    /// Holds the single StartSequence enumerator so the same instance can be started from
    /// FixedUpdate and later stopped from inside itself when the boss crashes.
    /// </summary>
    private IEnumerator coroutineBoss;

    public GameObject StartPosition;
    public GameObject StartPosition2;
    private CameraMovement cam;
    public Animator RocketUpPrefab;
    public GameObject FiringPlace;
    public Animator RocketDownPrefab;
    public GameObject ExplosionPrefab;
    /// <summary>
    /// An empty GameObject created in Start and reused as the movement target passed to MoveScript;
    /// only its position changes between jumps.
    /// </summary>
    private GameObject PlaceToJump;
    public GameObject EdgeLeft;
    public GameObject EdgeRight;

    public TriggerOutput TriggerEnter;
    public TriggerOutput TriggerOutro;
    public TriggerOutput TriggerExit;

    private bool Destroyed;
    private bool Entered;
    private bool OutroLaunched;
    private bool ExitLaunched;

    public EnemyGun[] LegGuns;
    public Animator[] GunsCoverAnimators;
    public GameObject Sparks;
    public Animator TvAnimator;
    public Animator ExplosionAnimator;
    public GameObject TvBubblePos;
    /// <summary>
    /// Seconds left before the first TV line. FixedUpdate counts it down and clamps it at zero.
    /// </summary>
    public float TvDelay = 2f;

    private bool TalkA;
    private bool TalkAEnd;
    public TriggerOutput TriggerTvMove;

    public Animator GeneratorAnim;
    public Animator BossExplosionAnimator;

    public GameObject TvFloating;
    public TalkativeActor TalkativeTV;
    public Animator Carl;

    public GameObject ArrowDown;


    private void Start()
    {
        Player.Get().FreezedTimer = true;
        OutroLaunched = false;
        Destroyed = false;
        ExitLaunched = false;
        Entered = false;
        TalkA = false;
        TalkAEnd = false;
        // Only creates the enumerator; nothing runs until FixedUpdate starts it once TriggerEnter
        // reports state 1.
        coroutineBoss = StartSequence();

        TvFloating.SetActive(false);

        cam = Camera.main.GetComponent<CameraMovement>();
        PlaceToJump = new GameObject();
        BossAnimator.transform.parent.transform.position = StartPosition.transform.position;
        BossAnimator.SetTrigger("IsUp");
        TvAnimator.SetTrigger("NextPhase");

        ArrowDown.SetActive(false);
    }

    private void FixedUpdate()
    {
        // Each trigger block fires once because its flag is set at launch, so a trigger that stays
        // at state 1 never restarts its coroutine.
        if (TriggerEnter.TriggerState == 1 && !Entered)
        {
            StartCoroutine(coroutineBoss);
            Entered = true;
        }

        TvDelay -= Time.fixedDeltaTime;
        if (TvDelay < 0)
            TvDelay = 0;
        if (TvDelay <= 0 && !TalkA)
        {
            TalkA = true;
            TvAnimator.SetTrigger("NextPhase");
            Main.Get().BubbleManagerInstance.CanSkip = false;
            Main.Get().BubbleManagerInstance.ShowBubbleID("hammerIntro1-emily", TvBubblePos.transform);
        }

        if (TriggerTvMove.TriggerState == 1 && !TalkAEnd)
        {
            TalkAEnd = true;
            TvAnimator.SetTrigger("NextPhase");
            Main.Get().BubbleManagerInstance.HideBubble();
        }

        if (TriggerOutro.TriggerState == 1 && !OutroLaunched)
        {
            OutroLaunched = true;
            StartCoroutine(CoroutineOutro());
        }
        if (TriggerExit.TriggerState == 1 && !ExitLaunched)
        {
            ExitLaunched = true;
            StartCoroutine(CoroutineExit());
        }
    }

    public IEnumerator CoroutineExit()
    {
        Helper.Log("EnteredExitCorutine");

        TalkativeTV.Cutscene = true;
        TalkativeTV.ManualTalk("hammerOutro1-emily", 5f);
        // Waits 0.2 s past the 5 s line so the talk finishes before Cutscene is released.
        yield return new WaitForSeconds(5.2f);
        TalkativeTV.Cutscene = false;
    }

    public IEnumerator CoroutineOutro()
    {
        TvFloating.SetActive(true);
        yield return new WaitForSeconds(0.5f);

        TalkativeTV.Cutscene = true;

        yield return new WaitForSeconds(1.5f);
        // Each wait after a ManualTalk covers that line's duration plus a small gap (2 s line then
        // 3 s, 4 s then 4.2 s, 2.5 s then 2.7 s), so the lines never overlap.
        TalkativeTV.ManualTalk("hammerOutro1-emily", 2f);

        yield return new WaitForSeconds(3f);
        TalkativeTV.ManualTalk("hammerOutro2-emily", 4f);

        yield return new WaitForSeconds(4.2f);
        TalkativeTV.ManualTalk("hammerOutro3-emily", 2.5f);

        yield return new WaitForSeconds(2.7f);
        Carl.SetTrigger("Talk");
        Main.Get().BubbleManagerInstance.ShowBubbleID("hammerOutro4-carl", Carl.transform);

        yield return new WaitForSeconds(1.5f);
        Main.Get().BubbleManagerInstance.HideBubble();
        Carl.SetTrigger("Idle");

        yield return new WaitForSeconds(2f);
        // The last TV line plays only if the player is not in a cutscene at that moment; the TV's
        // Cutscene flag is released either way.
        if (!Player.Get().Cutscene)
        {
            TalkativeTV.ManualTalk("hammerOutro5-emily", 5f);
            yield return new WaitForSeconds(5.2f);
        }

        TalkativeTV.Cutscene = false;
    }

    private Vector3 RoundPosition(Vector3 vec)
    {
        Vector3 newVec = vec;
        // Snaps x and y to the nearest multiple of 32 and leaves z alone. For x = 50: 50/32 =
        // 1.5625, which rounds to 2, giving 64. For x = -20: -0.625 rounds to -1, giving -32.
        // Mathf.RoundToInt rounds exact halves to the even integer, so 16 becomes 0 and 48 becomes
        // 64.
        newVec.x = (Mathf.RoundToInt(newVec.x / 32) * 32);
        newVec.y = (Mathf.RoundToInt(newVec.y / 32) * 32);
        return newVec;
    }

    private Vector3 CropPosition(Vector3 vec, float distanceFromEdge)
    {
        Vector3 newVec = vec;
        // Clamps x into the range from EdgeLeft.x + distanceFromEdge to EdgeRight.x -
        // distanceFromEdge. If the edges are closer than twice the distance, the right-hand clamp
        // runs last and wins.
        if (newVec.x < EdgeLeft.transform.position.x + distanceFromEdge)
            newVec.x = EdgeLeft.transform.position.x + distanceFromEdge;
        if (newVec.x > EdgeRight.transform.position.x - distanceFromEdge)
            newVec.x = EdgeRight.transform.position.x - distanceFromEdge;
        return newVec;
    }

    private Vector3 RaycastPlayerPos(float x)
    {
        int layerMask = LayerMask.GetMask("DestructibleProp");
        // Casts straight down from y = 100 at the given x and tests only DestructibleProp
        // colliders, so a hit is the top of that ground in this column.
        var pos = new Vector3(x, 100, 0);
        RaycastHit2D hit = Physics2D.Raycast(pos, Vector3.down, Mathf.Infinity, layerMask);
        // A miss returns Vector3.zero, and every caller treats zero as "no ground here".
        if (hit.collider != null)
        {
            Debug.DrawLine(pos, hit.point);
            return hit.point;
        }
        else
            return Vector3.zero;
    }

    public IEnumerator Jump()
    {
        Vector3[] HeightPositons = new Vector3[3];
        var direction = (int)Mathf.Sign(Player.Get().transform.localScale.x);
        // Searches first in the direction the player faces (the sign of localScale.x), then the
        // opposite way. BossSpaceCheck is false here, so the boss's own column is allowed.
        Vector3 finalPlace = FindEmptyPlace(direction, 48f, false);
        if (finalPlace == Vector3.zero)
            finalPlace = FindEmptyPlace(-direction, 48f, false);

        // If both searches return zero, the coroutine ends without jumping, but StartSequence
        // still waits its full 2.5 s plus 0.5 s for this jump.
        if (finalPlace != Vector3.zero)
        {
            for (int i = -1; i <= 1; i++)
            {
                if (i != 0)
                    HeightPositons[i + 1] = RaycastPlayerPos(finalPlace.x + i * 32);
                else
                    HeightPositons[i + 1] = finalPlace;
            }

            // Takes the lowest non-zero ground height among the target column and its two
            // neighbours. For heights 96 (target), 64 and a miss, finalPlace.y becomes 64.
            for (int i = 0; i < 3; i++)
                if (HeightPositons[i].y < finalPlace.y && HeightPositons[i].y != 0)
                    finalPlace.y = HeightPositons[i].y;

            BossAnimator.SetTrigger("Jump");
            yield return new WaitForSeconds(0.35f);
            // After the 0.35 s take-off, the target is kept 48 units inside the edges, lowered by
            // 32 and snapped to the grid before it goes to MoveScript.
            finalPlace = CropPosition(finalPlace, 48f);
            finalPlace.y -= 32;
            PlaceToJump.transform.position = RoundPosition(finalPlace);
            var distance = Mathf.Abs(PlaceToJump.transform.position.x - BossAnimator.transform.position.x);
            // Flight time grows with horizontal distance from 1.2 s to 2 s and stops growing at
            // 250 units. A 125-unit jump gives 125/250 = 0.5 and lasts 1.6 s.
            var LerpTimer = Mathf.Lerp(1.2f, 2f, Mathf.Clamp(distance / 250f, 0f, 1f));
            MoveScript.ManualInit(BossAnimator.transform.parent.gameObject, PlaceToJump, LerpTimer, MoveToPositionInTimeLerp.Eases.InOut);

            // The 2 s wait covers the longest flight, so the shake comes after the boss arrives.
            yield return new WaitForSeconds(2f);
            cam.ShakeCamera(10, true, true);
            yield return new WaitForSeconds(0.5f);
        }
    }

    public IEnumerator FireUp()
    {
        // Fires three rockets 0.5 s apart. This runs alongside StartSequence, which starts
        // choosing down-rocket targets after the first 0.5 s.
        for (int i = 0; i < 3; i++)
        {
            BossAnimator.SetTrigger("Fire");
            cam.ShakeCamera(2, true, true);
            var clone = Instantiate(RocketUpPrefab, FiringPlace.transform);
            Destroy(clone.gameObject, 3f);

            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Cells already targeted in the current rocket volley. StartSequence zeroes them before each
    /// volley, and FindEmptyPlace rejects any candidate equal to one of them.
    /// </summary>
    private Vector3[] OccupiedPlaces = new Vector3[3];
    public IEnumerator Fire(Vector3 position)
    {
        // The falling rocket spawns 472 units above its target and is parented to the level
        // object. Its explosion appears at the target 1.5 s later, and the rocket itself is
        // destroyed after 3 s.
        var clone = Instantiate(RocketDownPrefab, position + (Vector3.up * 472), Quaternion.identity);
        clone.transform.parent = Player.Get().LevelDefinitionScript.transform;
        Destroy(clone.gameObject, 3f);

        yield return new WaitForSeconds(1.5f);
        var explosion = Instantiate(ExplosionPrefab, position, Quaternion.identity);
        explosion.transform.parent = Player.Get().LevelDefinitionScript.transform;
    }

    private Vector3 FindEmptyPlace(int direction, float spaceFromEdge, bool BossSpaceCheck)
    {
        Vector3 finalPlace = Vector3.zero;
        Vector3 good = Vector3.zero;
        // Starts at the player's grid-snapped x and steps 32 units per try in direction, stopping
        // once x comes within 16 of either edge. Returns Vector3.zero when no column qualifies.
        var playerPos = RoundPosition(Player.Get().transform.position).x;

        while (playerPos >= EdgeLeft.transform.position.x + 16 && playerPos <= EdgeRight.transform.position.x - 16)
        {
            // Each candidate is the ground hit in the column, kept 16 units inside the edges and
            // snapped, so matching cells compare equal against OccupiedPlaces.
            finalPlace = RaycastPlayerPos(playerPos);

            finalPlace = CropPosition(finalPlace, 16f);
            finalPlace = RoundPosition(finalPlace);
            var freePlace = true;
            for (int i = 0; i < 3; i++)
            {
                if (finalPlace == OccupiedPlaces[i])
                    freePlace = false;
                // With BossSpaceCheck set, columns strictly within 48 units of the boss are
                // refused. With the boss at x 320, the columns at 288, 320 and 352 are rejected,
                // while 272 and 368 are allowed.
                if (finalPlace.x > BossAnimator.transform.position.x - 48 && finalPlace.x < BossAnimator.transform.position.x + 48 && BossSpaceCheck)
                    freePlace = false;
            }

            if (freePlace)
            {
                good = finalPlace;
                break;
            }
            playerPos += 32 * direction;
        }
        return good;
    }

    public IEnumerator StartSequence()
    {
        // Releases the timer that Start froze, now that the fight has begun.
        Player.Get().FreezedTimer = false;
        BossAnimator.SetTrigger("JumpDown");

        yield return new WaitForSeconds(1f);

        TvAnimator.SetTrigger("NextPhase");
        Main.Get().BubbleManagerInstance.CanSkip = false;
        Main.Get().BubbleManagerInstance.ShowBubbleID("hammerIntro2-emily", TvBubblePos.transform);

        yield return new WaitForSeconds(1f);

        BossAnimator.SetTrigger("Jump");


        yield return new WaitForSeconds(0.35f);

        // The intro jump goes to the fixed StartPosition2 with a linear 1.3 s move, not through
        // the grid search used in Jump.
        PlaceToJump.transform.position = StartPosition2.transform.position;

        MoveScript.ManualInit(BossAnimator.transform.parent.gameObject, PlaceToJump, 1.3f, MoveToPositionInTimeLerp.Eases.Linear);

        yield return new WaitForSeconds(2f);
        cam.ShakeCamera(10, true, true);

        ExplosionAnimator.SetTrigger("Explode");
        GeneratorAnim.SetTrigger("Destroy");

        TvAnimator.SetTrigger("NextPhase");
        Sparks.SetActive(true);

        Main.Get().BubbleManagerInstance.HideBubble();
        // fireCycle alternates between 0 and 1, starting at 0. Round 0 fires the leg guns and
        // round 1 fires rockets, and each round is followed by jumpCycles jumps.
        int jumpCycles = 2;
        int fireCycle = 0;

        while (!Destroyed)
        {
            if (fireCycle == 1)
            {
                // Clears the previous volley's cells so the new volley can reuse them.
                OccupiedPlaces[0] = Vector3.zero;
                OccupiedPlaces[1] = Vector3.zero;
                OccupiedPlaces[2] = Vector3.zero;

                StartCoroutine(FireUp());

                yield return new WaitForSeconds(0.5f);

                for (int i = 0; i < 3; i++)
                {
                    // Facing is re-read for each of the three rockets, so targets follow the
                    // player's current side. A search that finds nothing skips that rocket and
                    // leaves its slot at zero.
                    var direction = (int)Mathf.Sign(Player.Get().transform.localScale.x);
                    Vector3 toFire = FindEmptyPlace(direction, 0f, true);

                    if (toFire == Vector3.zero)
                        toFire = FindEmptyPlace(-direction, 0f, true);

                    if (toFire != Vector3.zero)
                    {
                        OccupiedPlaces[i] = toFire;
                        StartCoroutine(Fire(toFire));
                    }
                    yield return new WaitForSeconds(0.5f);
                }

                yield return new WaitForSeconds(1.5f);
            }
            else
            {
                GunsCoverAnimators[0].SetTrigger("Open");
                GunsCoverAnimators[1].SetTrigger("Open");

                yield return new WaitForSeconds(1f);

                // Alternates the two leg guns, two shots each, 0.5 s apart.
                for (int i = 0; i < 2; i++)
                {
                    LegGuns[0].Fire();
                    yield return new WaitForSeconds(0.5f);
                    LegGuns[1].Fire();
                    yield return new WaitForSeconds(0.5f);
                }

                yield return new WaitForSeconds(1f);

                GunsCoverAnimators[0].SetTrigger("Close");
                GunsCoverAnimators[1].SetTrigger("Close");

                yield return new WaitForSeconds(1.5f);
            }

            for (int i = 0; i < jumpCycles; i++)
            {
                StartCoroutine(Jump());
                // Waits 2.5 s. If Jump did jump, this falls after its landing shake at 2.35 s but
                // before its own final wait ends.
                yield return new WaitForSeconds(2.5f);

                // If there is no DestructibleProp ground under the boss's snapped column, the boss
                // has landed over a gap. This is what ends the fight, because Destroyed is never
                // set to true.
                Vector3 HeightCheck = RaycastPlayerPos(RoundPosition(BossAnimator.transform.position).x);
                if (HeightCheck == Vector3.zero)
                {
                    BossAnimator.SetTrigger("Crash");
                    yield return new WaitForSeconds(2f);
                    BossExplosionAnimator.SetTrigger("Explode");
                    cam.ShakeCamera(10, true, true);
                    BossAnimator.gameObject.SetActive(false);
                    ArrowDown.SetActive(true);
                    Player.Get().FreezedTimer = true;
                    // Stops the stored enumerator, which is this coroutine, so the loop does not
                    // resume after its next yield.
                    StopCoroutine(coroutineBoss);
                }
                yield return new WaitForSeconds(0.5f);
            }

            fireCycle++;
            if (fireCycle > 1)
                fireCycle = 0;
        }
    }
}
