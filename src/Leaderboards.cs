/*
 * Leaderboard component whose Init resets SystemInitialized to false; both update calls have empty
 * bodies.
 */
using UnityEngine;

public class Leaderboards : MonoBehaviour
{

    public bool SystemInitialized;

    public void UpdateLeaderboard()
    {
    }

    public void Init()
    {
        SystemInitialized = false;
    }

    public void UpdateScore(int score)
    {
    }
}
