/*
 * Keeps an EdgeCollider2D and a LineRenderer in sync by snapping every edge point to the nearest
 * multiple of SnappingGrid and copying the snapped points into the line. Because of ExecuteAlways
 * it snaps every frame in the editor, but in play mode it snaps only in Awake unless
 * UpdateEveryFrame is set.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteAlways]
public class EdgeColliderToLineDependency : MonoBehaviour
{
    public Vector2 SnappingGrid = new Vector2(4, 4);
    public bool UpdateEveryFrame = false;
    public EdgeCollider2D Edge;
    public LineRenderer Line;

    private void Snap()
    {
        if(Edge == null || Line == null)
        {
            return;
        }
        if(Edge.points.Length != Line.positionCount)
        {
            Line.positionCount = Edge.points.Length;
        }

        Vector3[] NewPoints = new Vector3[Edge.points.Length];
        List<Vector2> NewEdgePoints = new List<Vector2>();
        Edge.GetPoints(NewEdgePoints);
        for (int i = 0; i < Edge.points.Length; i++)
        {
            // Example: with a 4 by 4 grid, the point (5, 7) becomes (4, 8).
            NewEdgePoints[i] = new Vector2(Mathf.RoundToInt(NewEdgePoints[i].x / SnappingGrid.x) * SnappingGrid.x, Mathf.RoundToInt(NewEdgePoints[i].y / SnappingGrid.y) * SnappingGrid.y);
            NewPoints[i] = NewEdgePoints[i];
        }

        Edge.SetPoints(NewEdgePoints);
        Line.SetPositions(NewPoints);
    }

    void Awake()
    {
        Snap();
    }

    // Update is called once per frame
    void Update()
    {
        if(UpdateEveryFrame || !Application.isPlaying)
        {
            Snap();
        }
    }
}
