/*
 * Schedules a series of moves on an InterpolatePositions component. In the editor, unless
 * ManualSetup is set, it keeps one TrackPosition per anchor. It splits TrackDuration among them in
 * proportion to the distance between neighbouring anchors, which gives each a start delay and a
 * move time. In play mode, OnEnable clears the launch flags and starts the clock at minus
 * InitialDelay. Update then calls SetNewPos once per entry when its delay is reached, and loops or
 * stops at TrackDuration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteAlways]
public class InterpolatePositionsSequence : MonoBehaviour
{
    public InterpolatePositions PositionsScript;

    public float TrackDuration = 1;
    public float InitialDelay = 0;
    public bool HideAfterPlayed = true;

    [HideInInspector]
    public float TrackLength = 0;
    public InterpolatePositions.Transitions Transition = InterpolatePositions.Transitions.Linear;

    public float ActualTime = 0;
    public bool ManualSetup;

    public bool Looped;

    [System.Serializable]
    public class TrackPosition
    {
        public float Delay;
        public float Length;
        public int ManualIndex;
        public float ManualTime;
        [HideInInspector]
        public bool Launched;
    }

    public List<TrackPosition> Positions;

    void OnEnable()
    {

        // In the editor this reset is skipped, and Update does the editor layout instead.
        if (!Application.isPlaying)
        {
            return;
        }

        if (Positions == null)
        {
            Helper.Log("Interpolate Positions Sequence has error!");
            return;
        }

        for (int i = 0; i < Positions.Count; i++)
        {
            Positions[i].Launched = false;
        }

        // Starting below zero holds back the first entry, whose delay is 0, for InitialDelay
        // seconds.
        ActualTime = -InitialDelay;
    }

    // Update is called once per frame
    void Update()
    {
        if (PositionsScript == null)
        {
            return;
        }

        if (Application.isPlaying)
        {
            PlayModeSetPositions();
        }
        else
        {
            EditorModeSetPositions();
        }
    }

    void EditorModeSetPositions()
    {
        if (ManualSetup) return;

        // The list is rebuilt only when its length no longer matches the anchors. Each entry's
        // ManualIndex is its own position i, and SetNewPos maps that to anchor slot i+1.
        if (Positions == null || Positions.Count != PositionsScript.Positions.Count)
        {
            Positions = new List<TrackPosition>();

            for (int i = 0; i < PositionsScript.Positions.Count; i++)
            {
                TrackPosition t = new TrackPosition();
                t.Delay = 0;
                t.Launched = false;
                t.ManualIndex = i;
                t.ManualTime = 0;
                Positions.Add(t);
            }
        }

        if (PositionsScript.Positions.Count < 2) return;

        // The first segment runs from this sequence object's own position to anchor 0.
        TrackLength = (PositionsScript.Positions[0].PosObj.transform.position - transform.position).magnitude;
        Positions[0].Length = TrackLength;
        for (int i = 1; i < PositionsScript.Positions.Count; i++)
        {
            Positions[i].Length = (PositionsScript.Positions[i].PosObj.transform.position - PositionsScript.Positions[i - 1].PosObj.transform.position).magnitude;
            TrackLength += Positions[i].Length;
        }

        // Delays add up segment by segment. Segments of 2, 6 and 2 over a 5-second track get times
        // 1, 3 and 1 and delays 0, 1 and 4. A zero-length segment leaves the delay unchanged and
        // keeps its earlier ManualTime.
        float delay = 0;
        for (int i = 0; i < Positions.Count; i++)
        {
            Positions[i].Delay = delay;
            if (Positions[i].Length != 0)
            {
                delay += (Positions[i].Length) / TrackLength * TrackDuration;
                Positions[i].ManualTime = (Positions[i].Length) / TrackLength * TrackDuration;
            }
        }
    }

    void ResetMovement()
    {
        for (int i = 0; i < Positions.Count; i++)
        {
            Positions[i].Launched = false;
        }
    }

    void PlayModeSetPositions()
    {
        ActualTime += Time.deltaTime;
        // Hiding the object stops Update until it is enabled again. A looped track still wraps
        // during this frame.
        if (ActualTime >= TrackDuration)
        {
            if (HideAfterPlayed)
            {
                gameObject.SetActive(false);
            }

            if (Looped)
            {
                // Subtracting instead of resetting to zero carries the overshoot into the next
                // pass. Clearing the flags lets every entry fire again.
                ActualTime -= TrackDuration;
                ResetMovement();
            }
            else
            {
                return;
            }

        }

        for (int i = 0; i < Positions.Count; i++)
        {
            // Each entry fires once per pass. Several entries can fire in the same frame in list
            // order, and the last one's SetNewPos wins.
            if ((ActualTime >= Positions[i].Delay) && !Positions[i].Launched)
            {
                Positions[i].Launched = true;
                PositionsScript.SetNewPos(Positions[i].ManualIndex, Transition, Positions[i].ManualTime);
            }
        }
    }
}
