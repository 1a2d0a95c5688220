/*
 * Writes the given button name into a TextMeshPro UI label.
 */
using TMPro;
using UnityEngine;

public class TutorialElementText : MonoBehaviour
{
    public TextMeshProUGUI TextQuestion;
    public void SetVisual(string buttonName)
    {
        TextQuestion.text = buttonName;
    }
}
