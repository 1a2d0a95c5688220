/*
 * Sets up one cell of the level select grid and starts its stage when pressed. InitButton takes
 * the stage number, a state code (0 empty, 1 locked, 2 playable, 3 under construction) and an
 * animation offset, picks the matching frame, and shows at most one trophy tier from the save.
 * StartLevel reads back the stored id and state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class Menu_LevelSelectButton : MonoBehaviour
{
    public GameObject LockedFrame;
    public GameObject EmptyFrame;
    public Button LevelButton;
    public TextMeshProUGUI TextLevel;
    public TextMeshProUGUI TextLevelLocked;
    public GameObject TimeGoal;
    public GameObject ScrewsGoal;
    public Animator Flawless;
    public GameObject FlawlessSilver;

    public Image Normal, Highlighted;
    public int LevelId = 0;
    
    public Sprite SpriteUnderConstruction;
    public Sprite SpriteUnderConstructionHighlighted;

    int State = 0;

    public void InitButton(int id, int state, float animShift)
    {
        State = state;
        LevelId = id;
        TextLevel.text = id.ToString();
        TextLevelLocked.text = id.ToString();

        // Under-construction cells stay selectable but switch to the construction sprites and take
        // the locked label color.
        if (state == 3)
        {
            LevelButton.gameObject.SetActive(true);
            LockedFrame.SetActive(false);
            EmptyFrame.SetActive(false);
            Normal.sprite = SpriteUnderConstruction;
            Highlighted.sprite = SpriteUnderConstructionHighlighted;
            TextLevel.color = TextLevelLocked.color;
        }
        else if (state == 2)
        {
            LevelButton.gameObject.SetActive(true);
            LockedFrame.SetActive(false);
            EmptyFrame.SetActive(false);
        }
        else if (state == 1)
        {
            LevelButton.gameObject.SetActive(false);
            LockedFrame.SetActive(true);
            EmptyFrame.SetActive(false);
        }
        else
        {
            LevelButton.gameObject.SetActive(false);
            LockedFrame.SetActive(false);
            EmptyFrame.SetActive(true);
        }

        //Show TimeDones, ScrewsDone
        TimeGoal.SetActive(false);
        ScrewsGoal.SetActive(false);
        Flawless.gameObject.SetActive(false);
        FlawlessSilver.SetActive(false);

        // Empty slots show no trophy markers.
        if (state == 0)
        {
            return;
        }

        // id indexes LevelNames directly, because the grid passes the cell index + 1.
        if (id < Main.Get().LevelNames.Count)
        {
            int Index = SaveManager.Instance.FinishedLevelSaveId(Main.Get().LevelNames[id]);

            if (Index >= 0)
            {
                // Markers are tiered. A flawless run shows only the animated Flawless marker,
                // started at animShift. Otherwise silver shows only FlawlessSilver. Otherwise time
                // and screw markers appear independently; for example, a time within the goal with
                // too few screws shows only TimeGoal.
                if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Index].FlawlessRun == true)
                {
                    Flawless.gameObject.SetActive(true);
                    Flawless.Play("Loop", -1, animShift);
                }
                else
                {
                    if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Index].FlawlessSilver == true)
                    {
                        FlawlessSilver.SetActive(true);
                    }
                    else
                    {
                        if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Index].FinishedTime <= Main.Get().TimeGoals[LevelId])
                        {
                            TimeGoal.SetActive(true);
                        }
                        if (SaveManager.Instance.State.Slots[SaveManager.Instance.ActualSaveSlot].LevelStates[Index].CollectedItems >= Main.Get().ScrewGoals[LevelId])
                        {
                            ScrewsGoal.SetActive(true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Under-construction cells do nothing. Other presses hide the hint bubble, clear the
    /// cutscene-played flag and set ActualLevelId to LevelId - 1 before calling StartNextLevel.
    /// </summary>
    public void StartLevel()
    {
        if (State == 3)
        {
            return;
        }

        Main.Get().BubbleManagerInstance.DisableButtonInfo();
        Main.Get().LevelCutsceneWasPlayed = false;
        Main.Get().ActualLevelId = LevelId - 1;
        Main.Get().StartNextLevel(Player.Get().transform);
    }
}
