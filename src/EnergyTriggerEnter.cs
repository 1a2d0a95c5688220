using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnergyTriggerEnter : MonoBehaviour
{
    public StorageRobot RobotStorageParent;
    public PlayerStates.Type NewForm;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    IEnumerator ChangeForm(PlayerEnergyForm energyForm)
    {
        Player.Get().Cutscene = true;

        // The player's side is chosen from whether the energy was moving right, and this is read
        // before the energy is moved.
        if (energyForm.PlayerRB.velocity.x > 0)
        {
            Player.Get().SwitchPosition(false);
        }
        else
        {
            Player.Get().SwitchPosition(true);
        }

        PlayerStates.Instance.ShowForm(NewForm, RobotStorageParent.transform.position);

        // Each move lasts 0.2 s. The second move starts as soon as the first wait ends and lifts
        // the energy 56 units above the storage parent.
        energyForm.MoveToPosition(transform.position, 0.2f);

        yield return new WaitForSeconds(0.2f);

        energyForm.MoveToPosition(RobotStorageParent.transform.position + Vector3.up * 56f, 0.2f);
        yield return new WaitForSeconds(0.05f);

        energyForm.PlayerAnimator.SetTrigger("ToStorage");

        yield return new WaitForSeconds(0.3f);

        PlayerStates.Instance.ShowDoorsState(RobotStorageParent);

        // The waits add up to 1.15 s before the form check, plus another 0.5 s for the robot form.
        yield return new WaitForSeconds(0.5f + 0.1f);

        if (NewForm == PlayerStates.Type.Robot)
        {
            Player.Get().PlayerAnimator.SetTrigger("FromStorage");
            yield return new WaitForSeconds(0.5f);
            // The animator object returns to the player layer only after the exit animation's wait
            // has passed.
            Player.Get().PlayerAnimator.gameObject.layer = (int)PhysicsLayer.PLAYER;
        }

        Destroy(energyForm.gameObject);

        Player.Get().Cutscene = false;
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.tag == "Energy")
        {
            Debug.Log("Entered Energy Trigger");
            StartCoroutine(ChangeForm(col.GetComponent<PlayerEnergyForm>()));
        }
    }
}
