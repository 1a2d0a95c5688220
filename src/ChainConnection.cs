/*
 * Spawns NumberOfChains link objects as children and places them evenly on the straight line
 * between ObjectA and ObjectB, leaving out both ends. The positions are recomputed every frame, so
 * the links follow both objects as they move.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChainConnection : MonoBehaviour
{
    public GameObject ObjectA;
    public GameObject ObjectB;
    public int NumberOfChains;

    public GameObject ChainPrefab;

    List<GameObject> ChainInstances;
    void Start()
    {
        ChainInstances = new List<GameObject>();
        for (int i = 0; i < NumberOfChains; i++)
        {
            ChainInstances.Add(Instantiate(ChainPrefab, transform));
        }
        SetChainPositions();
    }

    private void SetChainPositions()
    {
        // Dividing by count + 1 leaves gaps at the ends: three links sit at 1/4, 1/2 and 3/4 of
        // the way.
        Vector3 linkSpacing = (ObjectB.transform.position - ObjectA.transform.position)/(NumberOfChains+1);
        for (int i = 0; i < NumberOfChains; i++)
        {
            ChainInstances[i].transform.position = ObjectA.transform.position + linkSpacing * (i + 1);
        }
    }

    void Update()
    {
        SetChainPositions();
    }
}
