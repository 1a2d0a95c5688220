using UnityEngine;

/// <summary>
/// Sits on a child of the level button so the select menu can map the focused object back to its
/// level number.
/// </summary>
public class Menu_LevelSelectButtonHighlight : MonoBehaviour
{
    Menu_LevelSelectButton parentScript;

    // Start is called before the first frame update
    void Start()
    {
        // The parent is read in Start; GetLevel before then throws a null reference.
        parentScript = transform.parent.GetComponent<Menu_LevelSelectButton>();
    }

    public int GetLevel()
    {
        return parentScript.LevelId;
    }
}
