/*
 * Runs an ability-upgrade station. It shows the matching tutorial animation, and when its
 * TriggerOutput reaches state 1 it plays a cutscene that walks the player in, hides them while the
 * device animates, then grants and saves the ability. The coroutine waits on AnimDone, set through
 * AnimationTriggerExit, and the same flag starts a timed button hint. Entered makes the cutscene
 * run once, and an ability already owned at Start skips straight to the finished state.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using TMPro;

public class UpgradingDevice : MonoBehaviour
{
    public Animator DeviceAnimator;
    public TriggerOutput TriggerToCheck;

    public enum UpgradeTypes{ DoubleJump, Dash, ExtraJump, WallSlide, Energy, Jump}
    public UpgradeTypes UpgradeType;

    public GameObject ScreenObject;
    public TextMeshPro TextAbility;

    public GameObject[] TutorialAnimations;

    bool Entered;
    bool AnimDone;

    float ActualHintTime;
    /// <summary>
    /// Seconds the button hint keeps being shown after AnimDone becomes true.
    /// </summary>
    float HintTime = 15f;
    bool DisableHint;
    /// <summary>
    /// True when the player already has this device's ability; Jump always counts as installed, so
    /// a Jump device starts finished.
    /// </summary>
    bool IsAbilityInstalled()
    {
        bool ret = false;
        if (Player.Get().AbilityDoubleJump && UpgradeType == UpgradeTypes.DoubleJump)
        {
            ret = true;
        }
        if (Player.Get().AbilityDash && UpgradeType == UpgradeTypes.Dash)
        {
            ret = true;
        }
        if (Player.Get().AbilityExtraJump && UpgradeType == UpgradeTypes.ExtraJump)
        {
            ret = true;
        }
        if (Player.Get().AbilityWallSlide && UpgradeType == UpgradeTypes.WallSlide)
        {
            ret = true;
        }
        if (Player.Get().AbilityEnergy && UpgradeType == UpgradeTypes.Energy)
        {
            ret = true;
        }
        if (UpgradeType == UpgradeTypes.Jump)
        {
            ret = true;
        }
        return ret;
    }

    /// <summary>
    /// WallSlide has no case, so a WallSlide device shows no hint.
    /// </summary>
    void ShowHint()
    {
        switch (UpgradeType)
        {
            case UpgradeTypes.DoubleJump:
                Main.Get().BubbleManagerInstance.EnableButtonInfoText(4, "hintButton_DoubleJump");
                break;
            case UpgradeTypes.Dash:
                Main.Get().BubbleManagerInstance.EnableButtonInfoText(7, "hintButton_Dash");
                break;
            case UpgradeTypes.ExtraJump:
                Main.Get().BubbleManagerInstance.EnableButtonInfoText(4, "hintButton_Multijump");
                break;
            case UpgradeTypes.Jump:
                Main.Get().BubbleManagerInstance.EnableButtonInfoText(4, "hintButton_Jump");
                break;
            case UpgradeTypes.Energy:
                Main.Get().BubbleManagerInstance.EnableButtonInfoText(2, "hintButton_Transfer");
                break;
        }
    }

    /// <summary>
    /// Jump and WallSlide have no case and leave TextAbility unchanged; this runs every frame from
    /// Update.
    /// </summary>
    void SetTexts()
    {
        switch (UpgradeType)
        {
            case UpgradeTypes.DoubleJump:
                TextAbility.text = Localization.Instance.GetText("ability_doublejump");
                break;
            case UpgradeTypes.Dash:
                TextAbility.text = Localization.Instance.GetText("ability_dash");
                break;
            case UpgradeTypes.ExtraJump:
                TextAbility.text = Localization.Instance.GetText("ability_extrajump");
                break;
            case UpgradeTypes.Energy:
                TextAbility.text = Localization.Instance.GetText("ability_energy");
                break;
        }
    }

    void Start()
    {
        ScreenObject.SetActive(true);

        // Jump has no case, so its tutorial animations keep their scene state.
        switch (UpgradeType)
        {
            case UpgradeTypes.DoubleJump:
                ShowTutorial(0);
                break;
            case UpgradeTypes.Dash:
                ShowTutorial(1);
                break;
            case UpgradeTypes.ExtraJump:
                ShowTutorial(2);
                break;
            case UpgradeTypes.WallSlide:
                ShowTutorial(3);
                break;
            case UpgradeTypes.Energy:
                ShowTutorial(4);
                break;
        }

        // An owned ability sets Entered so the cutscene never starts, and sets AnimDone so the
        // hint timer runs at once.
        if (IsAbilityInstalled())
        {
            Entered = true;
            DeviceAnimator.SetTrigger("Done");
            AnimDone = true;
        }
        else
        {
            Entered = false;
            AnimDone = false;
        }
    }


    /// <summary>
    /// Activates only the entry at index and deactivates the rest; an index past the end
    /// deactivates all.
    /// </summary>
    void ShowTutorial(int index)
    {
        for (int a = 0; a < TutorialAnimations.Length; a++)
        {
            if (a == index)
            {
                Helper.Log("Ability animation displayed: " + TutorialAnimations[a].gameObject.name);
                TutorialAnimations[a].SetActive(true);
            }
            else
            {
                TutorialAnimations[a].SetActive(false);
            }
        }
    }

    void Update()
    {
        SetTexts();

        // Setting Entered before starting the coroutine stops a TriggerState that stays at 1 from
        // starting it again.
        if (TriggerToCheck.TriggerState == 1 && Entered == false)
        {
            Entered = true;
            StartCoroutine(EnterDevice());
        }


        // The timer is capped at HintTime, and the hint is re-sent each frame until then, after
        // which it is disabled once. Both branches wait while a submenu is open, so the time can
        // run out behind a menu and the disable then happens after the menu closes.
        if (AnimDone) ActualHintTime += Time.deltaTime;
        if (ActualHintTime > HintTime) ActualHintTime = HintTime;
        if ( AnimDone && !Main.Get().IsInSubMenu && ActualHintTime < HintTime)
        {
            ShowHint();
        }
        else if (AnimDone && !Main.Get().IsInSubMenu && DisableHint == false)
        {
            DisableHint = true;
            Main.Get().BubbleManagerInstance.DisableButtonInfo();
        }
    }
    void SetAbility()
    {
        switch (UpgradeType)
        {
            case UpgradeTypes.DoubleJump:
                SaveManager.Instance.SetCustomFlag("AbilityDoubleJump", true);
                Player.Get().AbilityDoubleJump = true;
                break;
            case UpgradeTypes.Dash:
                SaveManager.Instance.SetCustomFlag("AbilityDash", true);
                Player.Get().AbilityDash = true;
                break;
            case UpgradeTypes.ExtraJump:
                SaveManager.Instance.SetCustomFlag("AbilityExtraJump", true);
                Player.Get().AbilityExtraJump = true;
                break;
            case UpgradeTypes.WallSlide:
                SaveManager.Instance.SetCustomFlag("AbilityWallSlide", true);
                Player.Get().AbilityWallSlide = true;
                break;
            case UpgradeTypes.Energy:
                SaveManager.Instance.SetCustomFlag("AbilityEnergy", true);
                Player.Get().AbilityEnergy = true;
                break;
        }

    }

    /// <summary>
    /// The upgrade animation starts only after the walk ends and the player has ground contact, and
    /// the ability is granted only after AnimDone is set.
    /// </summary>
    IEnumerator EnterDevice()
    {
        Player.Get().Cutscene = true;
        Player.Get().SetGoToPosition(transform.position);
        yield return new WaitUntil(() => Player.Get().GoToPositionIsSet() == false && Player.Get().GroundContact.InContact >= 1);
        yield return new WaitForSeconds(0.2f);
        Player.Get().ShowPlayer(false, true);
        DeviceAnimator.SetTrigger("Upgrade");

        yield return new WaitUntil(() => AnimDone == true);

        SetAbility();
        Player.Get().ShowPlayer(true, true);
        Player.Get().Cutscene = false;
        Player.Get().CanPressDashAgain = true;
    }


    /// <summary>
    /// Sets AnimDone, which releases EnterDevice's second wait and starts the hint timer.
    /// </summary>
    public void AnimationTriggerExit()
    {
        AnimDone = true;
    }
}
