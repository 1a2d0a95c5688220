/*
 * Moves a spawned enemy along a path of grid points. InitTrack turns Positions, scaled by
 * gridSize, into TrackSegments: wait segments of fixed length and moving segments that split the
 * rest of TrackTime in proportion to their length. OnEnable builds the track, spawns EnemyPrefab
 * as a child and places it at the TimeShift point. Each frame, in Update or in FixedUpdate for a
 * Rigidbody2D, MoveEnemy advances ActualTime, wraps or stops at TrackTime, samples
 * GetPointOnTrackInTime, adds an optional sine offset, and either sets the transform or drives the
 * rigidbody's velocity.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathMovement : MonoBehaviour {

    /// <summary>
    /// World units per grid step; Positions and the track are scaled by it.
    /// </summary>
    public float gridSize = 4;

    [HideInInspector]
    public GameObject[] Helpers;

    [System.Serializable]
    public class IntPosition {
        [HideInInspector]
        public int x;
        [HideInInspector]
        public int y;
        /// <summary>
        /// For point 0, both waits are pauses at that point before any movement. For later points,
        /// WaitTimeAtBegin pauses at the previous point before moving here, and WaitTimeAtEnd
        /// pauses here after arriving.
        /// </summary>
        public float WaitTimeAtBegin;
        public float WaitTimeAtEnd;
    }
    public IntPosition[] Positions;
    /// <summary>
    /// When true, the whole GameObject is deactivated once time passes TrackTime.
    /// </summary>
    public bool OnlyOnce;

    /// <summary>
    /// Fractions of TrackTime; with CropActualTime set, time is held between x*TrackTime and just
    /// under y*TrackTime.
    /// </summary>
    public Vector2 CropTimeMinMax = Vector2.zero;
    public bool CropActualTime = false;
    /// <summary>
    /// Start time in seconds, applied on every OnEnable.
    /// </summary>
    public float TimeShift = 0;

    /// <summary>
    /// Length of one pass in seconds, shared by waits and moves.
    /// </summary>
    public float TrackTime = 4;
    /// <summary>
    /// Adds a closing segment from the last point back to the first and lets Bezier corners wrap
    /// round the ends.
    /// </summary>
    public bool Looped = true;
    public float TimeMultiplier = 1;

    public bool Bezier;

    public bool RotateToTrack;
    /// <summary>
    /// Slerp factor per second toward the direction of the track.
    /// </summary>
    public float RotationSpeed;

    public bool MirrorY = false;

    public Vector3 SinusAmplitude;

    //  SinPhase = fraction of sin wave timediff between 0 - 1. 
    //  Whole -1 to 1
    //  Up = 0 to 1
    //  Down = -1 to 0
    public enum SinTypes { Whole, Up, Down }
    /// <summary>
    /// Full sine periods per pass of TrackTime; 0 turns the offset off.
    /// </summary>
    public int NumberOfSinWaves;
    /// <summary>
    /// Keeps only the crest, as sine*(1+c)-c clamped to 0–1: with c = 1, a sine of 0.5 gives 0 and
    /// a sine of 1 gives 1.
    /// </summary>
    public float SineCropFactor;
    public SinTypes SinType;

    /// <summary>
    /// After InitTrack, the segments in order with absolute TimeStart and TimeEnd in seconds; a
    /// wait segment has equal start and end points.
    /// </summary>
    public List<TrackSegment> Track;

    public GameObject EnemyPrefab;
    public SwitchEnemiesCounter EnemiesCounter;
    public RBFollowParent RBFollower;

    [HideInInspector]
    public GameObject EnemyInstance;
    [HideInInspector]
    public Rigidbody2D RbToMove;

    //------------------------------------
    //  Classes

    public class TrackSegment {
        public Vector2 PointStart;
        public Vector2 PointEnd;
        public float TimeStart;
        public float TimeEnd;
    }

    //-----------------------------------
    //  Get.

    public float ActualRelativeTime;

    //-----------------------------------
    //  Local.

    float ActualTime;
    Vector3 ActualPosition;

    //======================================

    public void DestroyHelpers() {
        // Removes helper objects tagged Helpers whose HelperFolder name is this object's name plus
        // _TrackPoints, then resizes Helpers to one slot per position.
        var helperFolders = GameObject.FindGameObjectsWithTag("Helpers");
        foreach (var g in helperFolders) {
            HelperFolder hf = g.GetComponent<HelperFolder>();
            if (hf != null && hf.Name == gameObject.name + "_TrackPoints") {
                DestroyImmediate(g);
            }
        }

        Helpers = new GameObject[Positions.Length];
    }
    
    float GetSegmentLength(IntPosition from, IntPosition to) {
        return ((GetWorldCoor(to) - GetWorldCoor(from))).magnitude;
    }

    float GetSegmentLength(Vector2 from, Vector2 to) {
        return (to - from).magnitude;
    }

    public void InitTrack() {
        // Needs at least two points and a positive time; otherwise the track is left empty.
        if (TrackTime <= 0 || Positions.Length < 2) {
            Track = new List<TrackSegment>();
            return;
        }

        // First pass: waits store their duration in TimeEnd and are subtracted from TimeReserve,
        // while moving segments get zero times and add their length to TrackLength. Zero-length
        // moves are skipped.
        float ActualLength;
        float TrackLength = 0;
        float TimeReserve = TrackTime;
        TrackSegment ts = new TrackSegment();

        Track = new List<TrackSegment>();

        // do the first position explicitly:
        if (Positions[0].WaitTimeAtBegin > 0) {
            ts = new TrackSegment();
            ts.PointStart = GetWorldCoor(new Vector2(Positions[0].x, Positions[0].y));
            ts.PointEnd = GetWorldCoor(new Vector2(Positions[0].x, Positions[0].y));
            ts.TimeStart = 0;
            ts.TimeEnd = Positions[0].WaitTimeAtBegin;
            TimeReserve -= ts.TimeEnd;
            Track.Add(ts);
        }
        if (Positions[0].WaitTimeAtEnd > 0) {
            ts = new TrackSegment();
            ts.PointStart = GetWorldCoor(new Vector2(Positions[0].x, Positions[0].y));
            ts.PointEnd = GetWorldCoor(new Vector2(Positions[0].x, Positions[0].y));
            ts.TimeStart = 0;
            ts.TimeEnd = Positions[0].WaitTimeAtEnd;
            TimeReserve -= ts.TimeEnd;
            Track.Add(ts);
        }

        // the rest:
        for (int i = 1; i < Positions.Length; i++) {

            if (Positions[i].WaitTimeAtBegin > 0) {
                ts = new TrackSegment();
                ts.PointStart = GetWorldCoor(new Vector2(Positions[i - 1].x, Positions[i - 1].y));
                ts.PointEnd = GetWorldCoor(new Vector2(Positions[i - 1].x, Positions[i - 1].y));
                ts.TimeStart = 0;
                ts.TimeEnd = Positions[i].WaitTimeAtBegin;
                TimeReserve -= ts.TimeEnd;
                Track.Add(ts);
            }

            ActualLength = GetSegmentLength(Positions[i - 1], Positions[i]);
            if (ActualLength > 0) {
                ts = new TrackSegment();
                ts.PointStart = GetWorldCoor(new Vector2(Positions[i-1].x, Positions[i - 1].y));
                ts.PointEnd = GetWorldCoor(new Vector2(Positions[i].x, Positions[i].y));
                ts.TimeStart = 0;
                ts.TimeEnd = 0;
                Track.Add(ts);
                TrackLength += ActualLength;
            }

            if (Positions[i].WaitTimeAtEnd > 0) {
                ts = new TrackSegment();
                ts.PointStart = GetWorldCoor(new Vector2(Positions[i].x, Positions[i].y));
                ts.PointEnd = GetWorldCoor(new Vector2(Positions[i].x, Positions[i].y));
                ts.TimeStart = 0;
                ts.TimeEnd = Positions[i].WaitTimeAtEnd;
                TimeReserve -= ts.TimeEnd;
                Track.Add(ts);
            }

        }


        // the last segment:
        ActualLength = GetSegmentLength(Positions[Positions.Length - 1], Positions[0]);
        // Without Looped, the path ends at the last point at TrackTime.
        if (Looped && ActualLength > 0) {
            ts = new TrackSegment();
            ts.PointStart = GetWorldCoor(new Vector2(Positions[Positions.Length - 1].x, Positions[Positions.Length - 1].y));
            ts.PointEnd = GetWorldCoor(new Vector2(Positions[0].x, Positions[0].y));
            ts.TimeStart = 0;
            ts.TimeEnd = 0;
            Track.Add(ts);
            TrackLength += ActualLength;
        }

        // Waits that use up all of TrackTime leave no time for moving, so the track is emptied.
        if (TimeReserve <= 0) {
            Track = new List<TrackSegment>();
            return;
        }

        // now go through and calculate new time:
        float ActualTimeCounter = 0;
        for (int i = 0; i < Track.Count; i++) {
            ts = new TrackSegment();

            // Equal end points mark a wait, since zero-length moves were never added.
            if (Track[i].PointStart == Track[i].PointEnd) {

                ts.PointStart = Track[i].PointStart;
                ts.PointEnd = Track[i].PointEnd;

                ActualTimeCounter += Track[i].TimeStart;
                ts.TimeStart = ActualTimeCounter;

                ActualTimeCounter += Track[i].TimeEnd;
                ts.TimeEnd = ActualTimeCounter;

                Track[i] = ts;

            }

            else {

                ActualLength = GetSegmentLength(Track[i].PointEnd, Track[i].PointStart);
                float ActualStepTime = ActualLength / TrackLength * TimeReserve;

                ts.PointStart = Track[i].PointStart;
                ts.PointEnd = Track[i].PointEnd;

                ActualTimeCounter += Track[i].TimeStart;
                ts.TimeStart = ActualTimeCounter;

                ActualTimeCounter += ActualStepTime;
                ts.TimeEnd = ActualTimeCounter;

                Track[i] = ts;

            }

        }

    }

    void InitEnemy() {

        // Spawns the prefab only once, as a child. EnemyInstance survives disabling, so
        // re-enabling reuses it.
        if (Track.Count < 1)
            return;

        if (EnemyInstance == null) {

            if (EnemyPrefab != null) {

                EnemyInstance = Instantiate(EnemyPrefab, transform);

                RbToMove = EnemyInstance.GetComponent<Rigidbody2D>();

                if (RBFollower != null) {
                    RBFollower.ObjectToFollow = EnemyInstance;
                }

                // init counter in enemy if is enemy:
                DestructibleProp[] dArr = EnemyInstance.GetComponentsInChildren<DestructibleProp>();
                if (dArr.Length > 0) {
                    // Only the first DestructibleProp found in the enemy gets the counter.
                    dArr[0].EnemiesCounter = EnemiesCounter;
                }
            }

        }

    }

    private void OnEnable() {

        // At runtime, editor helpers and the PathMovementEditor component are removed before the
        // track is rebuilt.
        DestroyHelpers();
        Destroy(GetComponent<PathMovementEditor>());

        InitTrack();
        InitEnemy();

        // Time restarts from TimeShift on every enable.
        ActualTime = TimeShift;

        // An empty track leaves the object still.
        if (Track.Count < 1)
            return;

        ActualPosition = GetPointOnTrackInTime(ActualTime);
        if (EnemyInstance != null) {
            EnemyInstance.transform.position = ActualPosition;
        }
    }

    // Update is called once per frame
    void Update() {

        // Rigidbodies move in FixedUpdate through velocity; plain transforms move here.
        if (RbToMove == null) {
            MoveEnemy(false, Time.deltaTime);
        }

    }

    private void FixedUpdate() {
        if (RbToMove != null) {
            MoveEnemy(true, Time.fixedDeltaTime);
        }
    }

    //--------------------------------------
    //  Private.

    int GetActualSegment(float time) {
        // A linear scan that falls back to segment 0 when no segment holds the time. Because
        // TimeEnd is exclusive, this includes a time equal to the last TimeEnd.
        int ret = 0;
        for (int i = 0; i < Track.Count; i++) {
            if (Track[i].TimeStart <= time && time < Track[i].TimeEnd) {
                ret = i;
                break;
            }
        }
        return ret;
    }

    Vector2 Lerp(Vector2 a, Vector2 b, float time) {
        return a + (b - a) * time;
    }

    Vector2 QuadraticLerp(Vector2 a, Vector2 b, Vector2 c, float time) {
        Vector2 AB = Lerp(a, b, time);
        Vector2 BC = Lerp(b, c, time);

        return Lerp(AB, BC, time);
    }

    /// <summary>
    /// A quadratic Bézier from the midpoint of ab to the midpoint of bc with b as the control
    /// point, which rounds the corner at b.
    /// </summary>
    Vector2 CurveBend(Vector2 a, Vector2 b, Vector2 c, float time) {
        Vector2 AB = Lerp(a, b, 0.5f);
        Vector2 BC = Lerp(b, c, 0.5f);
        return QuadraticLerp(AB, b, BC, time);
    }

    public Vector3 GetPointOnTrackInTime(float time) {
        if (Track == null) {
            // Builds the track lazily when this is called before OnEnable.
            InitTrack();
        }

        Vector2 TrackPointPrev = Vector2.zero;
        Vector2 TrackPointStart = Vector2.zero;
        Vector2 TrackPointEnd = Vector2.zero;
        Vector2 ret = Vector2.zero;

        time = Mathf.Clamp(time, 0, TrackTime);

        int ActualSegment = GetActualSegment(time);

        // Fraction from 0 to 1 through the current segment.
        float ActualTime = (time - Track[ActualSegment].TimeStart) / (Track[ActualSegment].TimeEnd - Track[ActualSegment].TimeStart);

        // Bezier rounds each corner: the first half of a segment follows the curve from the
        // previous segment's midpoint, and the second half follows the curve to the next segment's
        // midpoint. Both give the segment's midpoint at 0.5, so the path stays continuous. Ends
        // without a neighbour on an unlooped track stay straight.
        if (Bezier) {

            if (ActualTime <= 0.5f) {
                TrackPointStart = Track[ActualSegment].PointStart;
                TrackPointEnd = Track[ActualSegment].PointEnd;
                if (ActualSegment > 0) {
                    TrackPointPrev = Track[ActualSegment - 1].PointStart;
                    ret = CurveBend(TrackPointPrev, TrackPointStart, TrackPointEnd, ActualTime + 0.5f);
                }
                else if (Looped) {
                    TrackPointPrev = Track[Track.Count - 1].PointStart;
                    ret = CurveBend(TrackPointPrev, TrackPointStart, TrackPointEnd, ActualTime + 0.5f);
                }
                else {
                    ret = Lerp(TrackPointStart, TrackPointEnd, ActualTime);
                }

            }

            else {
                TrackPointPrev = Track[ActualSegment].PointStart;
                TrackPointStart = Track[ActualSegment].PointEnd;
                if (ActualSegment < Track.Count - 1) {
                    TrackPointEnd = Track[ActualSegment + 1].PointEnd;
                    ret = CurveBend(TrackPointPrev, TrackPointStart, TrackPointEnd, ActualTime - 0.5f);
                }
                else if (Looped) {
                    TrackPointEnd = Track[0].PointEnd;
                    ret = CurveBend(TrackPointPrev, TrackPointStart, TrackPointEnd, ActualTime - 0.5f);
                }
                else {
                    ret = Lerp(TrackPointPrev, TrackPointStart, ActualTime);
                }
            }

        }

        else {
            ret = Lerp(Track[ActualSegment].PointStart, Track[ActualSegment].PointEnd, ActualTime);
        }

        return ret;
    }

    void RotateEnemy(Vector2 v1, Vector2 v2, float time) {
        Vector2 Diff = v2 - v1;
        // The direction is negated unless MirrorY is set. The rotation turns this object, which as
        // the enemy's parent turns the enemy with it.
        Quaternion rotRef = Helper.Get2DRotationFromVector(Diff.normalized * (MirrorY ? 1 : -1), 0);

        transform.rotation = Quaternion.Slerp(transform.rotation, rotRef, RotationSpeed * time);
    }

    void MoveEnemy(bool isRB, float timeDelta) {
        if (Track.Count < 1 || EnemyInstance == null) {
            return;
        }

        // TimeMultiplier scales the speed; PathTimeMultiplierController adjusts it.
        ActualTime += timeDelta * TimeMultiplier;
        ActualRelativeTime = ActualTime / TrackTime;
        
        if (CropActualTime) {
            ActualTime = Mathf.Clamp(ActualTime, CropTimeMinMax.x * TrackTime, CropTimeMinMax.y * TrackTime - 0.001f);
        }
        
        if (ActualTime > TrackTime) {
            if (OnlyOnce) {
                gameObject.SetActive(false);
                return;
            }
            // The overshoot carries into the next pass.
            ActualTime -= TrackTime;
            // A non-looped rigidbody platform drops any player parented to it and jumps back to
            // the start with zero velocity, skipping the rest of this step.
            if (isRB && !Looped) {
                if (Player.Get().transform.parent == RbToMove.transform) {
                    Player.Get().transform.parent = null;
                }
                ActualPosition = GetPointOnTrackInTime(ActualTime);
                RbToMove.velocity = Vector3.zero;
                RbToMove.transform.position = ActualPosition;
                return;
            }
            if (!Looped) {
                // Hides the enemy for the frame in which it jumps back to the start; the else
                // branch shows it again on the next frame.
                EnemyInstance.SetActive(false);
            }
        }
        else {
            if (!EnemyInstance.activeSelf) {
                EnemyInstance.SetActive(true);
            }
        }

        Vector3 targetPosition = GetPointOnTrackInTime(ActualTime);

        #region Sinus
        
        if (NumberOfSinWaves > 0) {
            // With NumberOfSinWaves 2 there are two full waves per pass. Up folds negative values
            // up, and Down folds positive values down.
            float sine = Mathf.Sin((ActualTime / TrackTime) * NumberOfSinWaves * 2 * Mathf.PI);
            switch (SinType) {
                case (SinTypes.Up):
                    sine = Mathf.Abs(sine);
                    break;
                case (SinTypes.Down):
                    sine = -Mathf.Abs(sine);
                    break;
                default:
                    // do nothing.
                    break;
            }

            if (SineCropFactor > 0) {
                sine *= 1 + SineCropFactor;
                sine -= SineCropFactor;
                sine = Mathf.Clamp(sine, 0, 1);
            }


            targetPosition += sine * SinusAmplitude;

        }

        #endregion

        if (RotateToTrack) {
            RotateEnemy(EnemyInstance.transform.position, targetPosition, timeDelta);
        }

        if (!isRB) {
            ActualPosition = targetPosition;
            EnemyInstance.transform.position = ActualPosition;
        }

        else {

            if (timeDelta > 0) {
                ActualPosition = RbToMove.position;
                // This velocity reaches the target in one physics step; speeds above 180 are cut
                // to 150 in the same direction.
                Vector2 tmpVel = (targetPosition - ActualPosition) / Time.fixedDeltaTime;
                if (tmpVel.magnitude > 180) {
                    tmpVel = tmpVel.normalized * 150;
                }
                RbToMove.velocity = tmpVel;
            }

        }

    }

    /// <summary>
    /// Phase from 0 to 1 within the current sub-wave when each sine wave is split into divide
    /// parts. With NumberOfSinWaves 2, divide 1 and relative time 0.3: 300 % 500 = 300, times 2 is
    /// 600, giving 0.6.
    /// </summary>
    public float GetSinPhase(int divide) {
        float sineValue = 0;        
        if (NumberOfSinWaves > 0) {
            sineValue = (ActualTime / TrackTime) * 1000;
            float divisor = 1000 / (NumberOfSinWaves * divide);
            sineValue = sineValue % (divisor);
            sineValue *= NumberOfSinWaves * divide;
        }
        else {
            sineValue = 0;
        }
        return sineValue * 0.001f;
    }

    //----------------------------------------------
    //  Utils.

    public Vector2 GetWorldCoor(Vector2 vector) {
        return new Vector2(vector.x * gridSize, vector.y * gridSize);
    }

    public Vector3 GetWorldCoor(IntPosition vector) {
        return new Vector3(vector.x * gridSize, vector.y * gridSize, 0);
    }

    /// <summary>
    /// Rounds to the nearest grid cell; the waits are left at 0.
    /// </summary>
    public IntPosition GetGridCoor(Vector3 vector) {
        return new IntPosition() {
            x = Mathf.RoundToInt(vector.x / gridSize),
            y = Mathf.RoundToInt(vector.y / gridSize)
        };
    }

}
