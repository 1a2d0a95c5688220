/*
 * Fills one leaderboard line with a rank, name, score and text colours, and shows a single icon
 * picked by index.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LeaderboardRow : MonoBehaviour
{
    public GameObject[] Icons;
    public TextMeshProUGUI Rank;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Score;

    /// <summary>
    /// Only the icon at the given index stays active. An out-of-range index hides all of them. The
    /// rank text is also set from the index: 0 becomes "01".
    /// </summary>
    public void SetIcon(int index)
    {
        for (int i = 0; i < Icons.Length; i++)
        {
            if (i == index)
            {
                Icons[i].SetActive(true);
            }
            else
            {
                Icons[i].SetActive(false);
            }
        }

        Rank.text = string.Format("{0:00}", index+1);
    }

    public void SetRow(int rank, string name, string score, bool showRank)
    {
        // When showRank is false, whatever rank text is already there stays.
        if (showRank)
        {
            Rank.text = string.Format("{0:00}", rank);
        }

        Score.text = score;

        Name.text = name;
        

    }

    public void SetRowColor(Color name, Color score)
    {
        Name.color = name;
        Score.color = score;
    }
}
