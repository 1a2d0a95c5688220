/*
 * NearDoorState is set by player trigger contact or by SetDoorState, and each frame three steps
 * read it: input checking, the enter bubble, and door animations. Pushing up while entry is
 * allowed starts EnterDoor. That coroutine puts the player in cutscene mode, walks it to the door,
 * swaps it to the Energy form and hands this door to PlayerStates.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Door the robot can enter by pushing up while grounded, turning into the Energy form; drives door animations
/// from state changes.
/// </summary>
public class StorageRobot : MonoBehaviour
{
    /*
     * Private values
     */
    public Vector2 joypad; //Used for personal gamepad control
    public int NearDoorState; //0 - nothing, 1 - can enter
    public int OldDoorState;
    /// <summary>
    /// These values are the NearDoorState codes that ShowDoorAnimation compares, so changing them
    /// changes which animation plays.
    /// </summary>
    public enum DoorStatus { Closed = 0, FullOpen = 1, LightEffect = 3 }
    public Animator DoorAnimator;
    public GameObject BubbleToEnter;

    public void SetDoorState(DoorStatus state)
    {
        NearDoorState = (int)state;
    }

    void Start()
    {
        BubbleToEnter.SetActive(false);
        DoorAnimator.SetTrigger("Locked");
    }

    private void Update()
    {
        SetControlValues();
        ShowBubble();
        ShowDoorAnimation();
    }
     
    /// <summary>
    /// Fires one trigger per change of state; for example, 0 to 1 plays OpenIngame and 3 to 1 plays
    /// Open, while pairs not listed fire nothing.
    /// </summary>
    private void ShowDoorAnimation()
    {
        if(OldDoorState != NearDoorState)
        {
            if(NearDoorState == 1 && OldDoorState == 0)
            {
                DoorAnimator.SetTrigger("OpenIngame");
            }
            else if (NearDoorState == 0 && OldDoorState == 1)
            {
                DoorAnimator.SetTrigger("CloseIngame");
            }
            else if (NearDoorState == 0 && OldDoorState == 3)
            {
                DoorAnimator.SetTrigger("Locked");
            }
            else if(NearDoorState == 1 && OldDoorState == 3)
            {
                DoorAnimator.SetTrigger("Open");
            }
            else if(NearDoorState == 3 && OldDoorState == 0)
            {
                DoorAnimator.SetTrigger("ClosedActivated");
            }
            else if (NearDoorState == 3 && OldDoorState == 1)
            {
                DoorAnimator.SetTrigger("Close");
            }
        }
        // Updated every frame so each change fires its trigger only once.
        OldDoorState = NearDoorState;
    }

    private void ShowBubble()
    {
        // Shows the bubble under most of the conditions SetControlValues needs, without its pause
        // and run-or-idle checks.
        if(NearDoorState == 1 && Player.Get().GroundContact.InContact > 0 && PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot && !Player.Get().Cutscene)
        {
            BubbleToEnter.SetActive(true);
        }
        else
        {
            BubbleToEnter.SetActive(false);
        }
    }

    private void OnTriggerExit2D(Collider2D col)
    {
        if (col.gameObject.layer == (int)PhysicsLayer.PLAYER)
        {
            // During a cutscene, contact changes are ignored, so the state stays set while the
            // player is moved into the door.
            if(!Player.Get().Cutscene)
            {
                NearDoorState = 0;
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.layer == (int)PhysicsLayer.PLAYER)
        {
            if (!Player.Get().Cutscene)
            {
                NearDoorState = 1;
            }
        }
    }

    private IEnumerator EnterDoor()
    {
        Player.Get().Cutscene = true;
        BubbleToEnter.SetActive(false);
        Player.Get().SetGoToPosition(transform.position);
        Debug.Log("Entering door: " +gameObject.name);
        // Waits until the player's walk to the door position has finished before playing the
        // storage animation.
        yield return new WaitUntil(() => Player.Get().GoToPositionIsSet() == false);
        yield return new WaitForSeconds(0.2f);
        Player.Get().PlayerAnimator.SetTrigger("ToStorage");
        yield return new WaitForSeconds(0.4f);
        Player.Get().PlayerAnimator.gameObject.layer = 21;
        PlayerStates.Instance.ShowForm(PlayerStates.Type.Energy, transform.position + Vector3.up * 56f);
        PlayerStates.Instance.ShowDoorsState(this);
        yield return new WaitForSeconds(0.8f);
        Player.Get().Cutscene = false;
    }

    private void SetControlValues()
    {
        // Input is read only when the game is unpaused, the door allows entry, no cutscene runs,
        // and the player is grounded and in the Robot form.
        if (Main.Get().Pause || NearDoorState != 1 || Player.Get().Cutscene || Player.Get().GroundContact.InContact <= 0 || PlayerStates.Instance.ActualForm != PlayerStates.Type.Robot)
        {
            return;
        }
        if (Player.Get().AnimState != Player.AnimStates.Run && Player.Get().AnimState != Player.AnimStates.Idle)
        {
            return;
        }

        InControl.InputDevice device = InControl.InputManager.ActiveDevice;

        joypad = Vector2.zero;

        joypad.y = device.LeftStickY.Value;

        // The Up action stands in for the stick only when the stick reads exactly zero.
        if (joypad.magnitude == 0f)
        {
            joypad = Vector2.zero;
            if (Main.Get().InputAdapter.actions.Up.IsPressed)
            {
                joypad.y = 1f;
            }
        }

        // Needs the stick pushed almost fully up; the Cutscene flag set at the start of EnterDoor
        // stops this from starting it again on later frames.
        if (joypad.y > 0.95f)
        {
            StartCoroutine(EnterDoor());
        }
    }

}
